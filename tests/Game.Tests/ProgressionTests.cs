// After a round: objectives and level up on the game-over screen; during a round: the basic world's events.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class ProgressionTests : GameTest
{
	[Fact]
	public void RoundsCompleteAnObjectiveAndRaiseTheLevelAndTriTotal()
	{
		StartGame(true);
		// The level-up and its tri reward are saved once the objectives have swapped.
		Program.Run(900f, () => SaveGame.GetInt(PlayerStats.STATNAME_LEVEL, 1) == 2);
		Program.Run(Program.FRAME_TIME);

		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(File.ReadAllBytes(Path.Combine(dir, "save"))));
		Assert.Equal(2, save[PlayerStats.STATNAME_LEVEL]);
		Assert.True(GameState.Instance().GetTriCount() >= GameState.Instance().mStatsLogic.mLevelDefs[0].triReward);
	}

	// The Options screen's level prompt plays the objectives through every level's data to the top level.
	[Fact]
	public void LevelPromptReachesTheTopLevel()
	{
		StartGame();
		foreach (string line in new[] { "click NGUIScreen_Launch.OnClickedOptionsButton", "hold L", "hold U", "type 24", "release L", "release U", "click OK" })
		{
			Program.Command(line);
		}
		Assert.Equal(PlayerStats.GetMaxLevel(), GameState.Instance().mStats.Level);
	}

	[Fact]
	public void BasicWorldEventMovesItsObjectDuringARound()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		int beacon = GameState.Instance().worldDef.GetSpawnObjectIndex("Beacon");
		SpawnObjectScriptBase spawned = null;
		Program.Run(120f, () => (spawned = Object.FindObjectsOfType<SpawnObjectScriptBase>().FirstOrDefault(s => s.classIdx == beacon && !s.recycled)) != null);
		Assert.NotNull(spawned);

		Vector3 start = spawned.transform.position;
		Program.Run(3f, () => spawned.transform.position != start);
		Assert.NotEqual(start, spawned.transform.position);
	}

	[Fact]
	public void ShockwaveHitsAShipStandingStill()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		// Once the sun has set the ship stays where it stopped.
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Program.Run(2f);
		Vector3 ship = GameState.Instance().mPlayer.transform.position;

		SpawnObjectScriptBase source = new GameObject("Blast").AddComponent<SpawnObjectScriptBase>();
		source.transform.position = ship + new Vector3(100, 0, 0);
		GE_Shockwave wave = new GE_Shockwave();
		wave.sourceObject.type = GameObjectType.EventSource;
		wave.endRadius = 1000;
		wave.hitPlayerEventID = "Rumble";
		Assert.False(ThinksquirrelSoftware.Utilities.CameraShake.isShaking);
		GameEventStateManager.Instance().ExecuteEvent(wave, source);
		Program.Run(2f, () => ThinksquirrelSoftware.Utilities.CameraShake.isShaking);
		Assert.Equal(ship, GameState.Instance().mPlayer.transform.position);
		Assert.True(ThinksquirrelSoftware.Utilities.CameraShake.isShaking);
	}

	[Fact]
	public void RepeatingEmptyEventGroupLetsTheFrameEnd()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		SpawnObjectScriptBase source = new GameObject("Idle").AddComponent<SpawnObjectScriptBase>();
		GameEventGroup group = new GameEventGroup("Idle");
		group.bRepeat = true;
		// Started on a thread, so a group that never yields fails the wait instead of hanging the run.
		Assert.True(Task.Run(() => GameEventStateManager.Instance().ExecuteEvent(group, source)).Wait(5000));
	}
}
