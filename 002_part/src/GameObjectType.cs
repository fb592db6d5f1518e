/// <summary>
/// What a GameObjectLink points at. The game event editor highlights the entries by their place
/// in the name list, so the values run 0, 1, 2... in this order.
/// </summary>
public enum GameObjectType
{
	None = 0,
	MainCamera,
	Player,
	NamedObject,
}
