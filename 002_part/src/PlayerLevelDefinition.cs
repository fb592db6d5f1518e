using System;

/// <summary>
/// What a level asks for: completing all of its objectives moves the player to the next level and
/// unlocks mItemUnlock (ITEM_NONE: nothing).
/// </summary>
[Serializable]
public class PlayerLevelDefinition
{
	public PlayerObjective[] mObjectives;
	public ItemID mItemUnlock;
}
