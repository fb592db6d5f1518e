/// <summary>
/// Top-level game screens and modes, from launch screen to edit mode.
/// </summary>
public enum CurrentGameState
{
	GS_LaunchScreen,
	GS_IntroScreen,
	GS_Playing,
	GS_GameOver,
	GS_EditMode,
}
