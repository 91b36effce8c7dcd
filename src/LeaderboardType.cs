/// <summary>
/// Which leaderboard period to read.
/// </summary>
public enum LeaderboardType
{
	Daily,
	AllTime
}
