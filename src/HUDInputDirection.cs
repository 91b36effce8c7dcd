/// <summary>
/// A navigation direction; the values index ButtonInfo.mTransitions.
/// </summary>
public enum HUDInputDirection
{
	Up,
	Down,
	Left,
	Right
}
