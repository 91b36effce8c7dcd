/// <summary>
/// Called when the server info could not be fetched.
/// </summary>
public delegate void OnServerInfoFailedDelegate(string error);
