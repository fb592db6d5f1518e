using System;
using UnityEngine;

/// <summary>
/// How an unlockable item is shown: its name, description and picture.
/// </summary>
[Serializable]
public class ItemUnlock
{
	public ItemID mItem;
	public string mItemName;
	public string mItemDesc;
	public Texture mItemTexture;
}
