using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection
{
}

/// <summary>
/// A round of the basic world through the host's scene and loop: Play, the sun sets, game over, the save.
/// </summary>
[Collection("Game")]
public class RoundTests
{
	[Fact]
	public void RoundRunsToGameOverAndSavesTheScore()
	{
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "Game.sln")))
			root = Path.GetDirectoryName(root);
		Directory.SetCurrentDirectory(root);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Directory.CreateTempSubdirectory().FullName);

		Program.Start(false);
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Program.Run(300f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
		Assert.Equal(CurrentGameState.GS_GameOver, GameState.Instance().mCurrentState);
		long score = GameState.Instance().mPlayer.Score();
		Assert.True(score > 0);

		// The game-over sequence saves the round's stats.
		Program.Run(30f, () => SaveGame.GetLong("RoundsPlayed") == 1);
		Program.Run(Program.FRAME_TIME);
		byte[] file = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "save"));
		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(file));
		Assert.Equal(1L, save["RoundsPlayed"]);
		Assert.Equal(score, save["BasicHighscore"]);
	}
}
