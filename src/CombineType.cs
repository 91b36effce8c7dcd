/// <summary>
/// Whether all of a list's conditions must hold, or any one of them.
/// </summary>
public enum CombineType
{
	All,
	Any
}
