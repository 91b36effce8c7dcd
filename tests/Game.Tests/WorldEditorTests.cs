// The worlds screen and the world editor through the host's scene and loop: a new world with an object and a pattern,
// saved, listed, duplicated, the copy deleted, and played.
using System.IO;
using Xunit;

public class WorldEditorTests : GameTest
{
	[Fact]
	public void NewWorldIsEditedSavedListedDuplicatedAndPlayed()
	{
		StartGame();
		Program.Command("click editorModeButton");
		Program.Command("click New");
		Program.Command("type Canyon");
		Program.Command("click OK");
		Program.Command("click CANCEL");
		Assert.Equal(CurrentGameState.GS_EditMode, GameState.Instance().mCurrentState);

		Program.Command("click World Name");
		Program.Command("type Canyon Run");
		Program.Command("click Objects");
		Program.Command("click ADD");
		Program.Command("click Name:");
		Program.Command("type Tower");
		Program.Command("click Create");
		Program.Command("click <- BACK");
		Program.Command("click Patterns");
		Program.Command("click New");
		Program.Command("mouse 640 360");
		Program.Command("key Mouse0");
		Program.Command("click SAVE");

		string file = Path.Combine(GameState.USER_WORLD_DIR, "Canyon.xml");
		WorldDefinition saved;
		using (Stream stream = File.OpenRead(file))
		{
			saved = WorldSaveLoad.ParseXMLFromStream(stream).worldDef;
		}
		Assert.Equal("Canyon Run", saved.worldName);
		Assert.Equal("Tower", saved.ObjectDefinitions[0].id);
		Assert.Equal(2, saved.patterns.mPatterns.Count);
		Assert.Equal(0, saved.patterns.mPatterns[1].spawnObjects[0].classIdx);

		// Back in the list the new world is selected: its copy is made, listed and deleted.
		Program.Command("click BACK");
		Program.Command("click NO");
		WorldBrowser browser = NGUIManager.Instance().screen_Worlds.worldBrowser;
		Assert.Equal("Canyon", browser.selectedWorldInfo.localFile.name);
		Program.Command("click Duplicate");
		Program.Command("type Gorge");
		Program.Command("click OK");
		string copy = Path.Combine(GameState.USER_WORLD_DIR, "Gorge.xml");
		Assert.Equal(File.ReadAllText(file), File.ReadAllText(copy));
		Assert.Equal("Gorge", browser.selectedWorldInfo.localFile.name);
		Program.Command("click Delete");
		Program.Command("click OK");
		Assert.False(File.Exists(copy));
		Assert.NotEqual("Gorge", browser.selectedWorldInfo.localFile.name);

		// The user-worlds mode lists the main menu's worlds, then the folder's, and plays one.
		Program.Command("click NGUIScreen_Launch.OnClickedUserWorldsButton");
		Program.Command("key RightArrow");
		Program.Command("key RightArrow");
		Assert.Equal("Canyon", browser.selectedWorldInfo.localFile.name);
		Program.Command("click Play");
		Program.Run(10f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing);
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);
		Assert.Equal("Canyon Run", GameState.Instance().worldDef.worldName);
	}
}
