// Runs the game in this process as the host does: from the repository root, with a fresh data folder.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// GAME_DATA_DIR and the game's statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "Game.sln")))
		{
			root = Path.GetDirectoryName(root);
		}
		Directory.SetCurrentDirectory(root);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
	}

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(dir))
		{
			Directory.Delete(dir, true);
		}
	}

	// Starts the game as a new process would: the inventory's loaded flag, the item lookup, the pickup pools and the in-app store cleared, then the host's start.
	protected static void StartGame(bool autoTest = false)
	{
		typeof(PurchaseInventorySave).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(PlayerStats).GetField("mItemLookup", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(Powerup_RandomSpawner).GetField("mPowerupPools", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(IAPManager).GetField("mStoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Program.Start(autoTest);
	}
}
