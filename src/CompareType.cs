/// <summary>
/// How a GameEventCondition compares its game variable with its value. The values are the
/// editor's enum indices.
/// </summary>
public enum CompareType
{
	Equal,
	NotEqual,
	Less,
	LessOrEqual,
	Greater,
	GreaterOrEqual
}
