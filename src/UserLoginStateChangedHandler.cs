/// <summary>
/// Raised when a user's login state changes.
/// </summary>
public delegate void UserLoginStateChangedHandler(FlippflyUser sender);
