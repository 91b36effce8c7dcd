// A round of the basic world through the host's scene and loop: Play, the sun sets, game over, the save.
using System.Collections.Generic;
using System.IO;
using Xunit;

public class RoundTests : GameTest
{
	[Fact]
	public void RoundRunsToGameOverSavesTheScoreAndRetriesOrGoesHome()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Assert.Equal(CurrentGameState.GS_GameOver, GameState.Instance().mCurrentState);
		long score = GameState.Instance().mPlayer.Score();
		Assert.True(score > 0);

		// The game-over sequence saves the round's stats.
		Program.Run(30f, () => SaveGame.GetLong("RoundsPlayed") == 1);
		Program.Run(Program.FRAME_TIME);
		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(File.ReadAllBytes(Path.Combine(dir, "save"))));
		Assert.Equal(1L, save["RoundsPlayed"]);
		Assert.Equal(score, save["BasicHighscore"]);

		Program.Run(10f);
		Program.Command("click PlayAgainBtn");
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Program.Run(10f);
		Program.Command("click NGUIManager.OnClickHintOK");
		Program.Command("click HomeBtn");
		Assert.Equal(CurrentGameState.GS_LaunchScreen, GameState.Instance().mCurrentState);
	}

	[Fact]
	public void PauseStopsTheRoundAndSteeringMovesTheShipSideways()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Program.Run(5f);
		Player ship = GameState.Instance().mPlayer;
		float side = ship.transform.position.z;
		Program.Command("hold LeftArrow");
		Program.Command("release LeftArrow");
		Assert.NotEqual(side, ship.transform.position.z);

		Program.Command("click NGUIScreen_GameHud.OnClickPause");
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
		StartGame(true);
		Program.Run(400f, () => SaveGame.GetLong("RoundsPlayed") >= 2);
		Assert.True(SaveGame.GetLong("RoundsPlayed") >= 2);
	}
}
