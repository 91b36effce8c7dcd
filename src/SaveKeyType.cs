/// <summary>
/// The value type of a save key.
/// </summary>
public enum SaveKeyType
{
	Int,
	Long,
	Float,
	String
}
