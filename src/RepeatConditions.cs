/// <summary>
/// When a repeating GameEventGroup stops. The names are written to world files and the values
/// are the editor's enum indices.
/// </summary>
public enum RepeatConditions
{
	UntilDestroy,
	Count,
	FixedTime,
	PlayerDistance_X_LessThan,
	PlayerTimeToPass_LessThan
}
