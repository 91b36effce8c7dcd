/// <summary>
/// The steering option for the TV remote.
/// </summary>
public enum AppleTVControlsToggle
{
	TiltToSteer
}
