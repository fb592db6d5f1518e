/// <summary>
/// Directions for HUD button moves; invalid, the zero default, moves nowhere.
/// </summary>
public enum HUDInputDirection
{
	invalid,
	up,
	down,
	left,
	right,
}
