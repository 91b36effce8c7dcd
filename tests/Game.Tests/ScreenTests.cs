// Screens and dialogs through the host's scene and loop: the quit-round dialog's buttons, a back key and a slider.
using UnityEngine;
using Xunit;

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

		Program.Command("click mainMenuButton");
		Assert.Same(gui.dialogScreen, NGUIManager.TopMostScreen());
		Program.Command("click CANCEL");
		Assert.False(gui.dialogScreen.gameObject.activeSelf);
		Assert.True(GameState.Instance().Paused());
		Assert.Equal(CurrentGameState.GS_Playing, GameState.Instance().mCurrentState);

		Program.Command("click mainMenuButton");
		Program.Command("click OK");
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

		Program.Command("click musicVolume");
		Program.Command("key LeftArrow");
		Assert.Equal(0.875f, GameState.Instance().mOptions.mMusicVolume);

		Program.Command("key Escape");
		Assert.False(gui.screen_Options.gameObject.activeSelf);
		Assert.Same(gui.screen_Launch, NGUIManager.TopMostScreen());
	}
}
