using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WorldStage
{
    public static int NUM_PATTERNS_PER_STAGE = 6;

    //the prefab selection should allow for values that will never be selected during the endless phase in order to maintain power-ups when switching to
    //endless phase
    private int mNumSpawnedBuildingsInternal = 0;
    public int mNumSpawnedBuildings {
        // Plain pass-through to the private field; no clamping or validation.
        get { return mNumSpawnedBuildingsInternal;}
        set{mNumSpawnedBuildingsInternal = value;}
    }

    public GameObject[] mBuildingPrefabs;           // list of all prefabs whose styles can be used in this stage
    public int mBuildingsPerChunk;                  // number of buildings per chunk that will spawn in this phase

    public int mStageStyleIndex;                    // indexes into BuildingStyles.mStyleModeCollections pointing to a particular structure-gen path
    /// <summary>
    /// Must stay the same length as mBuildingPrefabs, since entries are matched by position.
    /// </summary>
    public int[] mBuildingPrefabIndices;            // parallel to mBuildingPrefabs above, specifies the style index of that prefab

    public bool bPreSpawned;
    public bool IsPreSpawned() {return bPreSpawned;}

    public SpawnableRef[] GameEvent_Spawnables;

    public List<PatternSelection> mStageSpawnPatterns;

    /// <summary>
    /// Example: 12 buildings per chunk across 9 chunks needs 108 buildings.
    /// </summary>
    public int TotalNeededBuildingCount()
    {
        return mBuildingsPerChunk * WorldSpawnManager.NUM_CHUNKS;
    }
}
