// The Ship screen's choice of ship and trail, the tri store and the in-app store, through the host's scene and loop.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShipAndStoreTests : GameTest
{
	/// <summary>
	/// The tests compare these label texts as whole arrays, so both which labels exist and their
	/// order matter.
	/// </summary>
	static string[] Labels(Component screen)
	{
		return screen.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
	}

	[Fact]
	public void ChosenShipAndTrailAreKeptAfterRestart()
	{
		StartGame();
		PurchaseInventorySave.PurchaseShip(1);
		PurchaseInventorySave.PurchaseTrail(2);
		Program.Command("click Ship");
		// One click on the ship button and two on the trail button should land on ship 1 and trail
		// 2, the items bought just above.
		Program.Command("click NGUIScreen_Player.OnChangeShipBtn");
		Program.Command("click NGUIScreen_Player.onChangeTrailBtn");
		Program.Command("click NGUIScreen_Player.onChangeTrailBtn");
		Program.Command("click BACK");

		// Starting the game again means the indices and the shown ship must come back from the
		// save, not from memory.
		StartGame();
		Assert.Equal(1, SaveGame.GetInt("ShipIndex"));
		Assert.Equal(2, SaveGame.GetInt("TrailIndex"));
		Program.Command("click Ship");
		Assert.Contains("Swift Ship", Labels(NGUIManager.Instance().screen_Player));
	}

	[Fact]
	public void TrailIsRefusedWithTooFewTrisAndBoughtWithEnough()
	{
		StartGame();
		NGUIManager gui = NGUIManager.Instance();
		// 100 tris is less than the trail's price, so the buy is refused and the count stays the
		// same.
		PurchaseInventorySave.SetInt("TriCount", 100);
		Program.Command("click Store");
		Program.Command("click Twin Trail");
		Program.Command("click buyButton");
		Assert.Equal("You don't have enough tri-emoticon for this item.", gui.dialogScreen.msg.text);
		Assert.True(gui.DialogIsActive());
		Assert.False(PurchaseInventorySave.PlayerOwnsTrail(1));
		Assert.Equal(100, GameState.Instance().GetTriCount());

		Program.Command("click OK");
		PurchaseInventorySave.SetInt("TriCount", 1000);
		Program.Command("click Twin Trail");
		Program.Command("click buyButton");
		// Child 4 of the store list is the Twin Trail entry, and its price label turns into
		// "Owned".
		Assert.Equal(new[] { "Twin Trail", "Owned" }, Labels(gui.screen_Store.m_StoreItems.transform.GetChild(4)));

		StartGame();
		Assert.True(PurchaseInventorySave.PlayerOwnsTrail(1));
		// The 1000 tris minus the trail's 300 leaves 700, which the restart reads back from the
		// save.
		Assert.Equal(700, GameState.Instance().GetTriCount());
		Assert.Equal(1, SaveGame.GetInt("TrailIndex"));
	}

	[Fact]
	public void InAppStoreListsPricesOnlineDeclinesPurchasesAndCannotLoadOffline()
	{
		StartGame();
		NGUIManager gui = NGUIManager.Instance();
		Program.Command("click Store");
		Program.Command("click NGUIScreen_Store.OnClickAddTri");
		Assert.False(gui.screen_IAPStore.gameObject.activeSelf);
		Assert.Equal("Store can not be loaded. Please check that you are connected to the internet.", gui.dialogScreen.msg.text);

		// With this variable set, the in-app store loads and lists its prices instead of showing
		// the offline dialog.
		Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", "http://127.0.0.1:9");
		try
		{
			StartGame();
			gui = NGUIManager.Instance();
			Program.Command("click Store");
			Program.Command("click NGUIScreen_Store.OnClickAddTri");
			Assert.False(gui.DialogIsActive());
			Assert.Equal(new[] { "Full Game", "$4.99", "Tri Doubler", "$2.99", "Tri Pack", "$0.99", "Free Tris", "Free" }, Labels(gui.screen_IAPStore.m_StoreItems));

			Program.Command("click Tri Pack");
			// A purchase does not go through here, so no tris are added and the doubler stays off.
			Assert.Equal(0, GameState.Instance().GetTriCount());
			Program.Command("click Tri Doubler");
			Assert.False(IAPManager.IsTriDoublerEnabled());
		}
		finally
		{
			// The variable is cleared in finally so later tests start offline even if an assert
			// fails.
			Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", null);
		}
	}
}
