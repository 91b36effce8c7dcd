/// <summary>
/// The game's top-level state.
/// </summary>
public enum CurrentGameState
{
	GS_Unititialized,
	GS_TitleScreen,
	GS_LaunchScreen,
	GS_MainMenu,
	GS_Playing,
	GS_GameOver,
	GS_EditMode
}
