// After a round: objectives and level up on the game-over screen; during a round: the basic world's events.
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressionTests : GameTest
{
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
