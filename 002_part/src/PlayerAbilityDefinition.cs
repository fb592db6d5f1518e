using System;
using UnityEngine;

/// <summary>
/// An ability the player can put in a slot once its Item is unlocked. Item Undefined marks an
/// ability this version does not have.
/// </summary>
[Serializable]
public class PlayerAbilityDefinition
{
	public Texture Icon;
	public ItemID Item;
	public string Description;
}
