/// <summary>
/// How a key is merged between the local and the cloud save: Never keeps the local value, Lesser
/// the minimum and Greater the maximum.
/// </summary>
public enum SaveUpdateType
{
	Never,
	Lesser,
	Greater
}
