// The start: the host's scene and loop run the game's load sequence to its launch screen.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
	[Fact]
	public void LoadSequenceEndsOnLaunchScreenWithItsMenu()
	{
		StartGame();

		Assert.True(GameState.loadSequenceDone);
		Assert.Equal(CurrentGameState.GS_LaunchScreen, GameState.Instance().mCurrentState);
		NGUIManager gui = NGUIManager.Instance();
		Assert.Same(gui.screen_Launch, NGUIManager.TopMostScreen());
		string[] items = gui.screen_Launch.modeList.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
		Assert.Equal(new[] { "Play", "Ship", "Store", "Options", "Exit" }, items);
		Assert.True(File.Exists(Path.Combine(dir, "Inventory.bin")));

		Program.Command("click Exit");
		Assert.True(Engine.QuitRequested);
	}
}
