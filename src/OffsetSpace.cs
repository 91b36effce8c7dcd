/// <summary>
/// Whether a move target's offset is in world space or in the target object's local space.
/// </summary>
public enum OffsetSpace
{
	World,
	Local
}
