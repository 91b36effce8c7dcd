/// <summary>
/// How touch steering is read; saved as an int.
/// </summary>
public enum IOSTouchMode
{
	TouchArea,
	ForceTouch
}
