// The worlds screen and the world editor through the host's scene and loop: a new world with an object and a pattern,
// saved, listed, duplicated, the copy deleted, and played.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class WorldEditorTests : GameTest
{
	[Fact]
	public void NewWorldIsEditedSavedListedDuplicatedAndPlayed()
	{
		StartGame();
		NewCanyonWorld();
		Assert.Equal(CurrentGameState.GS_EditMode, GameState.Instance().mCurrentState);

		Program.Command("click World Name");
		Program.Command("type Canyon Run");
		Program.Command("click Objects");
		AddObject("Tower");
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

	// A world that is not the last is deleted: the previews after it move up a slot, so the selected one stays in view.
	[Fact]
	public void DeletedWorldsPreviewSlotIsTakenByTheNext()
	{
		StartGame();
		NewCanyonWorld();
		Program.Command("click BACK");
		Program.Command("click NO");
		Program.Command("click Duplicate");
		Program.Command("type Gorge");
		Program.Command("click OK");
		Program.Command("key LeftArrow");
		WorldBrowser browser = NGUIManager.Instance().screen_Worlds.worldBrowser;
		Assert.Equal("Canyon", browser.selectedWorldInfo.localFile.name);
		Program.Command("click Delete");
		Program.Command("click OK");
		Assert.Equal("Gorge", browser.selectedWorldInfo.localFile.name);

		IList previews = (IList)typeof(WorldBrowser).GetField("previewObjs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browser);
		GameObject selected = ((WorldPreviewObject)previews[browser.SelectedWorldIndex]).previewGameObject;
		Assert.Equal(0f, selected.transform.parent.localPosition.x + selected.transform.localPosition.x, 1);
	}

	// The pattern editor: Right with no objects, a drag that places in each cell it crosses, both objects deleted while the
	// pattern holds them, and the exit with save that draws the first pattern for the world's preview.
	[Fact]
	public void PatternsKeepWorkingWhenTheirObjectsAreDeleted()
	{
		StartGame();
		NewCanyonWorld();
		Program.Command("click Patterns");
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		Program.Command("key RightArrow");
		Console.SetOut(console);
		Assert.DoesNotContain("Exception", log.ToString());

		Program.Command("click Objects");
		foreach (string name in new[] { "Tower", "Spire" })
		{
			AddObject(name);
			Program.Command("click <- BACK");
		}
		Program.Command("click Patterns");
		Program.Command("mouse 640 300");
		Program.Command("hold Mouse0");
		Program.Command("mouse 700 300");
		Program.Command("release Mouse0");
		Program.Command("key RightArrow");
		Program.Command("mouse 640 360");
		Program.Command("key Mouse0");
		Program.Command("click SAVE");
		string file = Path.Combine(GameState.USER_WORLD_DIR, "Canyon.xml");
		Assert.Equal(new[] { 0, 0, 1 }, SavedClasses(file));

		// The second deletion meets the first one's -1 entries; the pattern then shows its broken objects.
		Program.Command("click Objects");
		Program.Command("click Tower");
		Program.Command("click DELETE OBJECT");
		Program.Command("click Spire");
		Program.Command("click DELETE OBJECT");
		Program.Command("click Patterns");
		Assert.Contains("PATTERN: 1 / 1", Program.Describe());
		Program.Command("click SAVE");
		Assert.Equal(new[] { -1, -1, -1 }, SavedClasses(file));

		Program.Command("click BACK");
		Program.Command("click YES");
		Assert.Equal(CurrentGameState.GS_LaunchScreen, GameState.Instance().mCurrentState);
		// The pattern's buildings leave with the editor.
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), o => o.layer == GameState.LAYER_BUILDINGS && o.name.EndsWith("(Clone)"));
	}

	// An edited world is test-played: an object with an event (so it is not merged into the pattern's template) on the
	// first cell of a row spawns once, with its own row; a template's radius is its own size, not its distance from the origin.
	[Fact]
	public void PlayedPatternSpawnsEachObjectOnce()
	{
		StartGame();
		NewCanyonWorld();
		Program.Command("click Objects");
		AddObject("Tower");
		Program.Command("click Event:");
		Program.Command("type Glow");
		Program.Command("click <- BACK");
		Program.Command("click Patterns");
		Program.Command("mouse 640 300");
		Program.Command("key Mouse0");
		Program.Command("mouse 948 308");
		Program.Command("key Mouse0");
		Program.Command("click TEST");
		Program.Command("click Go!");
		Program.Run(10f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_Playing);
		Program.Command("wait 20");

		SpawnObjectScriptBase[] spawned = UnityEngine.Object.FindObjectsOfType<SpawnObjectScriptBase>().Where(o => o.spawnedChunkIdx >= 0 && o.gameObject.activeInHierarchy).ToArray();
		Assert.NotEmpty(spawned);
		Assert.Equal(spawned.Length, spawned.Select(o => o.transform.position).Distinct().Count());
		Assert.True(GameState.Instance().worldDef.ObjectDefinitions[0].prefab.GetComponent<SpawnObjectScriptBase>().radius < 10f);
	}

	// From the launch screen: a new world named Canyon, the editor's help dialog declined.
	static void NewCanyonWorld()
	{
		Program.Command("click editorModeButton");
		Program.Command("click New");
		Program.Command("type Canyon");
		Program.Command("click OK");
		Program.Command("click CANCEL");
	}

	// In the objects panel: a new object with the given name.
	static void AddObject(string name)
	{
		Program.Command("click ADD");
		Program.Command("click Name:");
		Program.Command("type " + name);
		Program.Command("click Create");
	}

	static int[] SavedClasses(string file)
	{
		using (Stream stream = File.OpenRead(file))
		{
			return WorldSaveLoad.ParseXMLFromStream(stream).worldDef.patterns.mPatterns[0].spawnObjects.Select(o => o.classIdx).ToArray();
		}
	}
}
