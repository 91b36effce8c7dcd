// Collisions in a round of the basic world, steered with the arrow keys as the host holds them: tris picked up and saved, a crash.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class CollisionTests : GameTest
{
	[Fact]
	public void SteeringIntoTrisCollectsThemAndSavesTheirTotal()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Player ship = GameState.Instance().mPlayer;
		Steer(() => NearestAhead(ship, Object.FindObjectsOfType<Powerup>().Where(p => p.mType == Powerup.PowerupType.PT_Coin).Select(p => p.transform.position)),
			() => ship.roundStats.trisCollected >= 3);
		Program.Run(150f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		int tris = ship.roundStats.trisCollected;
		Assert.True(tris >= 3);

		// The round's tris go to the inventory's total, and the game-over sequence saves the round's stats.
		Assert.Equal(tris, PurchaseInventorySave.GetInt("TriCount", 0));
		Program.Run(30f, () => SaveGame.GetLong("CoinsCollected") == tris);
		Program.Run(Program.FRAME_TIME);
		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(File.ReadAllBytes(Path.Combine(dir, "save"))));
		Assert.Equal((long)tris, save["CoinsCollected"]);
	}

	[Fact]
	public void FlyingIntoABuildingEndsTheRoundWithTheCrashText()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Player ship = GameState.Instance().mPlayer;
		Steer(() => BuildingLane(ship.transform.position), () => ship.Dead());
		Program.Run(30f, () => NGUIManager.Instance().screen_GameOver.gameObject.activeInHierarchy);

		Assert.Equal(CurrentGameState.GS_GameOver, GameState.Instance().mCurrentState);
		Assert.False(GameState.Instance().sunPivot.SunIsSet());
		Assert.Contains("Death: Inevitable, yet unexpected.", Program.Describe());
	}

	// Holds the arrow key toward the target's side (left is +z), frame by frame, until done or the round ends.
	internal static void Steer(Func<float?> targetZ, Func<bool> done)
	{
		Player ship = GameState.Instance().mPlayer;
		Program.Run(120f, () =>
		{
			float? z = targetZ();
			float side = z.HasValue ? z.Value - ship.transform.position.z : 0f;
			Input.SetKey(KeyCode.LeftArrow, side > 5f);
			Input.SetKey(KeyCode.RightArrow, side < -5f);
			return done() || GameState.Instance().mCurrentState != CurrentGameState.GS_Playing;
		});
		Input.SetKey(KeyCode.LeftArrow, false);
		Input.SetKey(KeyCode.RightArrow, false);
	}

	// The side of the nearest point ahead that the ship can still steer to.
	internal static float? NearestAhead(Player ship, IEnumerable<Vector3> points)
	{
		Vector3 s = ship.transform.position;
		return points.Where(p => p.x > s.x + 30f && Mathf.Abs(p.z - s.z) < (p.x - s.x) * 0.25f).OrderBy(p => p.x).Select(p => (float?)p.z).FirstOrDefault();
	}

	// The nearest side where a building lies ahead far enough to steer in front of it.
	static float? BuildingLane(Vector3 ship)
	{
		for (float side = 0f; side <= 150f; side += 5f)
		{
			foreach (float z in new[] { ship.z + side, ship.z - side })
			{
				RaycastHit hit;
				if (Physics.Raycast(new Vector3(ship.x, ship.y, z), Vector3.right, out hit, 2000f, 1 << GameState.LAYER_BUILDINGS) && hit.distance > side * 4f + 100f)
				{
					return z;
				}
			}
		}
		return null;
	}

	[Fact]
	public void ABuildingBetweenTheShipAndTheSunDimsTheSunlight()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Player ship = GameState.Instance().mPlayer;
		SunPivot sun = GameState.Instance().sunPivot;
		Steer(() => BuildingLane(ship.transform.position), () => sun.InShadow());
		Assert.True(sun.InShadow());
		Assert.Equal(GameState.Instance().worldDef.sunLightDefaultIntensity * 0.5f, sun.mSunLight.intensity);
	}
}
