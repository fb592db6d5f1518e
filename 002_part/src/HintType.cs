/// <summary>
/// Kinds of gameplay hint: steering, jumping and avoiding clouds.
/// </summary>
public enum HintType
{
	Steer,
	Jump,
	AvoidClouds,
}
