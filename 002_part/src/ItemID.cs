/// <summary>
/// Items unlocked by levelling up. ITEM_NONE means nothing is needed or given; Undefined marks an
/// ability slot that the demo does not define.
/// </summary>
public enum ItemID
{
	ITEM_NONE = 0,
	Undefined,
	Ability_JumpMaster,
	Ability_Magnet,
}
