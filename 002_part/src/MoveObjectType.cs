/// <summary>
/// Ways an object can be moved: interpolated or accelerated.
/// </summary>
public enum MoveObjectType
{
	Interpolate,
	Accelerate,
}
