// After a round: objectives and level up on the game-over screen; during a round: the basic world's events.
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
}
