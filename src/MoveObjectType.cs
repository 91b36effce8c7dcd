/// <summary>
/// How a move or rotation event reaches its target: linear interpolation, eased interpolation or
/// acceleration. The names are written to world files and the values are the editor's enum
/// indices.
/// </summary>
public enum MoveObjectType
{
	Interpolate,
	Interpolate_Smooth,
	Interpolate_EaseIn,
	Ineterpolate_EaseInSteep,
	Accelerate
}
