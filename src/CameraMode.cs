/// <summary>
/// The in-game camera view.
/// </summary>
public enum CameraMode
{
	Default,
	FirstPerson
}
