using System;

/// <summary>
/// What an in-world score marker shows, and what happens when the player passes it.
/// </summary>
public class FloatingScoreData
{
	public string displayText;
	public long score;
	public bool isLocalUser;
	public bool daily;
	public Action onPass;
}
