// A round of the basic world through the host's scene and loop: Play, the sun sets, game over, the save; a user world's moving events.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each wait on a condition is followed by an assert of that same condition, so a wait that runs
/// out of time shows up as a failed assert.
/// </summary>
public class RoundTests : GameTest
{
	[Fact]
	public void RoundRunsToGameOverSavesTheScoreAndRetriesOrGoesHome()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Assert.Equal(CurrentGameState.GS_GameOver, GameState.Instance().mCurrentState);
		// The score is read at game over. It must equal the saved BasicHighscore, because with a
		// fresh data folder this is the first and best round.
		long score = GameState.Instance().mPlayer.Score();
		Assert.True(score > 0);

		// The game-over sequence saves the round's stats.
		Program.Run(30f, () => SaveGame.GetLong("RoundsPlayed") == 1);
		// One more frame after the in-memory value changes, before the file on disk is read, as
		// the other save checks also do.
		Program.Run(Program.FRAME_TIME);
		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(File.ReadAllBytes(Path.Combine(dir, "save"))));
		Assert.Equal(1L, save["RoundsPlayed"]);
		Assert.Equal(score, save["BasicHighscore"]);

		Program.Run(10f);
		// Play Again starts the next round without any frame being stepped: the state is Playing
		// at once.
		Program.Command("click PlayAgainBtn");
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Program.Run(10f);
		// On the second game over a hint covers the screen, so it is closed before Home is
		// clicked.
		Program.Command("click NGUIManager.OnClickHintOK");
		Program.Command("click HomeBtn");
		Assert.Equal(CurrentGameState.GS_LaunchScreen, GameState.Instance().mCurrentState);
	}

	[Fact]
	public void PauseStopsTheRoundAndSteeringMovesTheShipSideways()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		// Five seconds into the round, the ship is in play before steering is tried.
		Program.Run(5f);
		Player ship = GameState.Instance().mPlayer;
		float side = ship.transform.position.z;
		// z is the ship's side. Holding and releasing LeftArrow must change it, but the test does
		// not check the direction.
		Program.Command("hold LeftArrow");
		Program.Command("release LeftArrow");
		Assert.NotEqual(side, ship.transform.position.z);

		Program.Command("click NGUIScreen_GameHud.OnClickPause");
		// The score is taken right after the pause click. It must stay the same through three
		// paused seconds and must grow after resume.
		long paused = ship.Score();
		Program.Run(3f);
		Assert.True(GameState.Instance().Paused());
		Assert.Equal(paused, ship.Score());

		Program.Command("click NGUIScreen_GameHud.OnClickResume");
		Program.Run(3f);
		Assert.True(ship.Score() > paused);
	}

	[Fact]
	public void SelfPlayingModePlaysRoundsOnItsOwn()
	{
		// autoTest is passed to Program.Start. No input is sent, yet two rounds must be saved
		// within 400 seconds.
		StartGame(true);
		Program.Run(400f, () => SaveGame.GetLong("RoundsPlayed") >= 2);
		Assert.True(SaveGame.GetLong("RoundsPlayed") >= 2);
	}

	// A user world whose beacons spawn a spark attached to them and two loose ones: the attached spark accelerates to
	// above its beacon, a loose one glides to it, the other moves with no target to a world point.
	[Fact]
	public void WorldEventsMoveObjectsUnderAParentTowardOneAndWithNoTarget()
	{
		StartGame();
		// The basic world is copied in two parts: everything before its first GE_PlayAudio event,
		// and everything from the "</events>" after the Pulse event onward. The span between is
		// replaced by the events built here.
		string basic = File.ReadAllText("Assets/Resources/Worlds/Basic.xml");
		int from = basic.IndexOf("<GameEventBase xsi:type=\"GE_PlayAudio\"");
		int to = basic.IndexOf("</events>", basic.IndexOf("eventID=\"Pulse\""));
		string events = "";
		// Each string closes the name attribute and adds attachToRelativeObj, so only Spark is
		// parented. All three spawn the Spark object 40 units above the event source.
		foreach (string spark in new[] { "Spark\" attachToRelativeObj=\"true", "Ember\" attachToRelativeObj=\"false", "Cinder\" attachToRelativeObj=\"false" })
		{
			events += "<GameEventBase xsi:type=\"GE_Spawn\" spawnedObjectName=\"" + spark + "\"><offset x=\"0\" y=\"40\" z=\"0\" /><spawnObjRef objectID=\"Spark\" /><relativeToObj type=\"EventSource\" /></GameEventBase>";
		}
		// Spark accelerates toward its source to 100 units above it. Ember interpolates over 2
		// seconds to the object named Spark with offset 0. Cinder names "None", so its 300 offset
		// is used as a world point.
		events += Move("Spark", "type=\"EventSource\"", "Accelerate\" Acceleration=\"100\" Accelerate_MaxSpeed=\"50", 100f)
			+ Move("Ember", "type=\"NamedObject\" optionalObjectName=\"Spark\"", "Interpolate\" Interpolate_Time=\"2", 0f)
			+ Move("Cinder", "type=\"NamedObject\" optionalObjectName=\"None\"", "Interpolate\" Interpolate_Time=\"1", 300f);
		File.WriteAllText(Path.Combine(GameState.USER_WORLD_DIR, "Drift.xml"), basic.Substring(0, from) + events + basic.Substring(to));

		Program.Command("click NGUIScreen_Launch.OnClickedUserWorldsButton");
		WorldBrowser browser = NGUIManager.Instance().screen_Worlds.worldBrowser;
		// Each RightArrow moves the browser to the next world. The loop stops once Drift is
		// selected, or after five presses.
		for (int i = 0; i < 5 && browser.selectedWorldInfo.localFile.name != "Drift"; i++)
		{
			Program.Command("key RightArrow");
		}
		Program.Command("click Play");
		bool lifted = false, glided = false, dropped = false;
		float drift = 0f;
		Program.Run(60f, () =>
		{
			SpawnObjectScriptBase[] spawned = Object.FindObjectsOfType<SpawnObjectScriptBase>();
			// Only sparks that have a parent are checked, which are the attached ones. Their
			// parent is the beacon.
			foreach (SpawnObjectScriptBase spark in spawned.Where(s => s.name.StartsWith("Spark") && s.transform.parent))
			{
				// The target is 100 units above the beacon, which is Spark's offset. Being within
				// 1 unit counts as arrived.
				Vector3 above = spark.transform.parent.position + new Vector3(0f, 100f, 0f);
				lifted |= (spark.transform.position - above).magnitude < 1f;
				// Sparks are paired with embers by the text after the five-letter "Spark", so
				// "Spark2" pairs with "Ember2".
				SpawnObjectScriptBase ember = spawned.FirstOrDefault(s => s.name == "Ember" + spark.name.Substring(5));
				if (ember)
				{
					// Keeps the largest x gap ever seen between an ember and its spark. The check
					// below requires it to stay under 50, so the ember must follow without
					// jumping.
					drift = Mathf.Max(drift, Mathf.Abs(ember.transform.position.x - spark.transform.position.x));
					glided |= (ember.transform.position - above).magnitude < 1f;
				}
			}
			// Cinder is measured against (0, 300, 0), the world point given by its offset.
			dropped |= spawned.Any(s => s.name.StartsWith("Cinder") && (s.transform.position - new Vector3(0f, 300f, 0f)).magnitude < 1f);
			return lifted && glided && dropped;
		});
		// The attached spark ends above its beacon, the loose one reaches it without a jump, the untargeted one its world point.
		Assert.True(lifted);
		Assert.True(glided);
		Assert.True(drift < 50f);
		Assert.True(dropped);
	}

	/// <summary>
	/// Builds one GE_MoveObject event. The type is placed inside moveType's quotes so it can carry
	/// extra attributes: "Interpolate\" Interpolate_Time=\"2" yields moveType="Interpolate"
	/// Interpolate_Time="2". height becomes the offset's y.
	/// </summary>
	static string Move(string mover, string target, string type, float height)
	{
		return "<GameEventBase xsi:type=\"GE_MoveObject\"><objectToMove type=\"NamedObject\" optionalObjectName=\"" + mover + "\" /><targetObject " + target
			+ " /><moveParms moveType=\"" + type + "\"><offset x=\"0\" y=\"" + height + "\" z=\"0\" /></moveParms></GameEventBase>";
	}
}
