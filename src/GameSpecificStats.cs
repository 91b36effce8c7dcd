/// <summary>
/// Empty abstract base for stats objects passed to CylelinAnalytics.SetGameSpecificStats.
/// </summary>
public abstract class GameSpecificStats
{
}
