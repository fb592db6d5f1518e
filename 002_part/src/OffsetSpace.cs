/// <summary>
/// Whether an offset is measured in world or local space.
/// </summary>
public enum OffsetSpace
{
	World,
	Local,
}
