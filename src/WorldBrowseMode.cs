/// <summary>
/// Which worlds the world browser lists. Default keeps the current mode.
/// </summary>
public enum WorldBrowseMode
{
	BuiltIn,
	Default,
	LevelEditor,
	UserWorlds
}
