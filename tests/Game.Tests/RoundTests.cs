// A round of the basic world through the host's scene and loop: Play, the sun sets, game over, the save.
using System.Collections.Generic;
using System.IO;
using Xunit;

public class RoundTests : GameTest
{
	[Fact]
	public void RoundRunsToGameOverAndSavesTheScore()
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
	}
}
