/*
 * Groups building prefab styles under a minimum difficulty and frequency, and holds two indices
 * picking one.
 */
using UnityEngine;


[System.Serializable]
public class BuildingStyleCollection
{
    public BuildingPrefabInfo[] BuildingStyles;
    public float MinDifficulty;
    public int Frequency;
}


public class BuildingPrefabSelection
{
    public int BuildingClassIndex;
    public int BuildingStyleIndex;
}
