/// <summary>
/// Whose scores a leaderboard download lists.
/// </summary>
public enum LeaderboardFilter
{
	World,
	Friends
}
