/// <summary>
/// Called with the server info that the platform fetched.
/// </summary>
public delegate void OnServerInfoFetched(CurrentServerInfo info);
