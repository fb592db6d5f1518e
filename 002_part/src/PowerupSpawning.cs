/*
 * Holds per-prefab powerup settings: frequency, minimum stage, required unlock and minimum
 * spacing.
 */
using System;
using UnityEngine;
using ObtaNo;

[System.Serializable]
public class PowerupPrefabInfo
{
    public GameObject Prefab;
    public int mFrequency;
    public int mMinStage;
    public ItemID mRequiredItemUnlock;
    public float mMinDistanceBetween;
}

public class PowerupSpawnStateInfo
{
}
