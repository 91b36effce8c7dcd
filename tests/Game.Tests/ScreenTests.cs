// Screens and dialogs through the host's scene and loop: the quit-round dialog's buttons, a back key and a slider,
// an input dialog's validation, the game-over screen's round tri counter.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Screen and dialog checks; TopMostScreen tells which screen holds input after each click.
/// </summary>
public class ScreenTests : GameTest
{
	[Fact]
	public void QuitRoundDialogCancelKeepsThePauseAndOkReturnsToLaunchScreen()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		Program.Run(3f);
		Program.Command("click NGUIScreen_GameHud.OnClickPause");
		NGUIManager gui = NGUIManager.Instance();

		// The pause menu's main-menu button opens the confirm dialog as the topmost screen.
		Program.Command("click mainMenuButton");
		Assert.Same(gui.dialogScreen, NGUIManager.TopMostScreen());
		// Cancel hides the dialog only: the round stays paused and in Playing.
		Program.Command("click CANCEL");
		Assert.False(gui.dialogScreen.gameObject.activeSelf);
		Assert.True(GameState.Instance().Paused());
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);

		Program.Command("click mainMenuButton");
		Program.Command("click OK");
		// OK's return to the launch screen takes frames, so the test waits for it before
		// asserting.
		Program.Run(10f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_LaunchScreen);
		Assert.Equal(CurrentGameState.GS_LaunchScreen, GameState.Instance().mCurrentState);
		Assert.Same(gui.screen_Launch, NGUIManager.TopMostScreen());
	}

	[Fact]
	public void OptionsVolumeMovesByArrowKeysAndEscapeClosesTheScreen()
	{
		StartGame();
		NGUIManager gui = NGUIManager.Instance();
		Program.Command("click Options");
		Assert.Same(gui.screen_Options, NGUIManager.TopMostScreen());

		// Clicking selects the slider so the arrow key goes to it. One LeftArrow must land exactly
		// on 0.875.
		Program.Command("click musicVolume");
		Program.Command("key LeftArrow");
		Assert.Equal(0.875f, GameState.Instance().mOptions.mMusicVolume);

		// Escape acts as back: Options closes and the launch screen is topmost again.
		Program.Command("key Escape");
		Assert.False(gui.screen_Options.gameObject.activeSelf);
		Assert.Same(gui.screen_Launch, NGUIManager.TopMostScreen());
	}

	[Fact]
	public void InputDialogShowsItsValidationErrorAndTakesTheCorrectedName()
	{
		StartGame();
		NGUIManager gui = NGUIManager.Instance();
		Program.Command("click editorModeButton");
		Program.Command("click New");
		// "bad.name" fails validation, so the dialog stays open and shows the error in its prompt.
		Program.Command("type bad.name");
		Program.Command("click OK");
		Assert.True(gui.dialogScreen.gameObject.activeSelf);
		Assert.Equal("Invalid Characters!", gui.dialogScreen.inputPrompt.text);

		// The corrected name goes into the same open dialog, and accepting it enters edit mode.
		Program.Command("type good");
		Program.Command("click OK");
		Assert.Equal(CurrentGameState.GS_EditMode, GameState.Instance().mCurrentState);
	}

	[Fact]
	public void SecondGameOverCountsTheRoundTrisUpFromZero()
	{
		StartGame();
		// The same label serves both rounds, so the second game over must count up from 0 again
		// rather than continue from the first total.
		UILabel counter = NGUIManager.Instance().screen_GameOver.m_RoundTrisCounter;
		int tris = 0;
		for (int round = 0; round < 2; round++)
		{
			Program.Command(round == 0 ? "click NGUIScreen_Launch.OnClickedPlayButton" : "click PlayAgainBtn");
			Player ship = GameState.Instance().mPlayer;
			CollisionTests.Steer(() => CollisionTests.NearestAhead(ship, Object.FindObjectsOfType<Powerup>().Where(p => p.mType == Powerup.PowerupType.PT_Coin).Select(p => p.transform.position)),
				() => ship.roundStats.trisCollected >= tris + 2);
			Program.Run(150f, () => GameState.Instance().mCurrentState == CurrentGameState.GS_GameOver);
			tris = ship.roundStats.trisCollected;
			Assert.True(tris > 0);
			// The counter's texts frame by frame; the hint over the second game over is closed first.
			List<string> shown = new List<string>();
			// Waits up to 3 seconds for a hint and closes it only if one is shown, since the first
			// game over may show none.
			Program.Run(3f, () => NGUIManager.isShowingHighlight);
			if (NGUIManager.isShowingHighlight)
			{
				Program.Command("click NGUIManager.OnClickHintOK");
			}
			// Records the label every frame. Returning false keeps the run going for the full 30
			// seconds.
			Program.Run(30f, () =>
			{
				shown.Add(counter.text);
				return false;
			});
			// The texts must include tri-emoticon0 and end on the round's total, for example
			// tri-emoticon5 after five tris.
			Assert.Contains("tri-emoticon0", shown);
			Assert.Equal("tri-emoticon" + tris, shown.Last());
		}
	}
}
