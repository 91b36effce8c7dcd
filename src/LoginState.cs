/// <summary>
/// The user's sign-in state.
/// </summary>
public enum LoginState
{
	LoggedOut,
	WaitingResponse,
	LoggedIn
}
