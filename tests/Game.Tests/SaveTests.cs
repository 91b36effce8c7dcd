// The save file and Inventory.bin, written and read back through the game's own load sequence (the host's start).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	[Fact]
	public void SavedValuesComeBackAfterRestart()
	{
		StartGame();
		// Saves an int, a long and a string. 5000000000 is above int.MaxValue (2147483647), so the
		// long must come back without being cut down.
		SaveGame.SetInt("death_tip_index", 7);
		SaveGame.SetLong("BasicHighscore", 5000000000L);
		SaveGame.SetString("DailyScoreDataTime", "saved");
		SaveGame.Save(true);
		// The frame step lets the save finish before the restart reads it back.
		Engine.Step(Program.FRAME_TIME);

		StartGame();
		Assert.Equal(7, SaveGame.GetInt("death_tip_index", 0));
		Assert.Equal(5000000000L, SaveGame.GetLong("BasicHighscore", 0));
		Assert.Equal("saved", SaveGame.GetString("DailyScoreDataTime", null));
	}

	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("<ArrayOfSaveKeyValue><SaveKeyValue><Key>death_tip")]
	public void MissingEmptyOrCorruptSaveGivesFreshData(string content)
	{
		StartGame();
		string path = Path.Combine(dir, "save");
		// Deleting the file first gives the missing-file case for null. The other cases write an
		// empty file, or XML that stops partway through an element.
		File.Delete(path);
		if (content != null)
		{
			File.WriteAllText(path, content);
		}
		SaveGame.SaveKeyValue[] loaded = null;
		bool called = false;
		// DoLoadLocal runs as a coroutine on GameState, and one frame step must be enough for its
		// callback to run.
		GameState.Instance().StartCoroutine(Platform.DoLoadLocal(keys => { loaded = keys; called = true; }));
		Engine.Step(Program.FRAME_TIME);

		Assert.True(called);
		Assert.NotNull(loaded);
		// The loaded keys must match the read-only keys' defaults in order, so nothing from the
		// bad file may get through.
		Assert.Equal(SaveGame.ReadOnlySaveKeys.Select(k => (k.key, k.GetDefault())), loaded.Select(k => (k.Key, k.Value)));
	}

	[Fact]
	public void FreshInventoryGrantsFirstShipAndTrail()
	{
		StartGame();
		Assert.True(PurchaseInventorySave.PlayerOwnsShip(0));
		Assert.True(PurchaseInventorySave.PlayerOwnsTrail(0));
		Assert.False(PurchaseInventorySave.PlayerOwnsShip(1));
		Assert.Equal(1, PurchaseInventorySave.GetInt("gameversion", 0));
	}

	[Fact]
	public void InventoryValuesComeBackAfterRestart()
	{
		StartGame();
		PurchaseInventorySave.SetInt("TriCount", 1234);
		PurchaseInventorySave.SetString("PlayerName", "Ann");
		// The purchase is kept along with the two values, so after the restart all three must read
		// back.
		PurchaseInventorySave.PurchaseShip(2);

		StartGame();
		Assert.Equal(1234, PurchaseInventorySave.GetInt("TriCount", 0));
		Assert.Equal("Ann", PurchaseInventorySave.GetString("PlayerName"));
		Assert.True(PurchaseInventorySave.PlayerOwnsShip(2));
		Assert.Equal(1, PurchaseInventorySave.GetInt("gameversion", 0));
	}

	[Fact]
	public void LocalSaveReportsCompletion()
	{
		StartGame();
		bool called = false;
		// LocalSaveData supplies the current values, and the callback must run within one frame.
		GameState.Instance().StartCoroutine(Platform.DoSaveLocal(SaveGame.LocalSaveData(), () => called = true));
		Engine.Step(Program.FRAME_TIME);
		Assert.True(called);
	}

	// The in-app store's ad row shows the hours left of the saved ad watch's cooldown, counted across days.
	[Theory]
	[InlineData(-25, "Free")]
	[InlineData(-1, "1 hr")]
	public void SavedAdWatchCooldownCountsWholeDates(int hoursAgo, string shown)
	{
		// Store network calls go to a loopback address while this test runs. It is cleared in
		// finally because the variable is process-wide.
		Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", "http://127.0.0.1:9");
		try
		{
			StartGame();
			// The last ad watch is stored as DateTime ticks: -25 hours falls on an earlier date
			// and reads Free, while -1 hour reads "1 hr".
			SaveGame.SetLong("lastAdForTri", DateTime.Now.AddHours(hoursAgo).Ticks);
			Program.Command("click Store");
			Program.Command("click NGUIScreen_Store.OnClickAddTri");
			// Child 3 of the store list is the ad row, and its two labels are the title and the
			// cooldown.
			Assert.Equal(new[] { "Free Tris", shown }, NGUIManager.Instance().screen_IAPStore.m_StoreItems.transform.GetChild(3).GetComponentsInChildren<UILabel>().Select(l => l.text));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", null);
		}
	}
}
