/// <summary>
/// What a GameObjectLink points at; the names are written to world files.
/// </summary>
public enum GameObjectType
{
	MainCamera,
	Player,
	NamedObject,
	EventSource
}
