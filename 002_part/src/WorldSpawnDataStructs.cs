using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


[Serializable]
public class ChunkSpawnPattern
{
    /// <summary>
    /// Each chunk pattern is a 64 x 64 grid, giving 4096 slots per array.
    /// </summary>
    public static int SPAWNPATTERN_WIDTH = 64;
    public static int SPAWNPATTERN_COUNT = SPAWNPATTERN_WIDTH * SPAWNPATTERN_WIDTH;

    /// <summary>
    /// Both slot arrays are sized from SPAWNPATTERN_COUNT at construction, so changing the width
    /// changes the serialized layout.
    /// </summary>
    public byte[] mSpawnBits = new byte[SPAWNPATTERN_COUNT];               // this data is per-chunk, and refers to which building classes can spawn at which slots
	public byte[] mSpawnFootprint = new byte[SPAWNPATTERN_COUNT];          // This data is per-chunk, and refers to the footprint that this pattern of buildings takes up
	/// <summary>
	/// Left null until assigned; its length follows the number of building classes.
	/// </summary>
	public byte[] mClassCounts;                                            // this data is per-chunk, and refers to number of occurences of each building class

    public int mMinStage;
    public float mDifficulty;
}

/// <summary>
/// Not marked Serializable, so the binary formatter cannot write it directly.
/// </summary>
public class SpawnPatternCollection
{
    public ChunkSpawnPattern[] mPatterns;
}

public class PatternSelection
{
    /// <summary>
    /// Index into a pattern list, paired with a selection weight.
    /// </summary>
    public int patternIdx;
    public float patternWeight;

    public PatternSelection(int idx, float weight)
    {
        patternIdx = idx;
        patternWeight = weight;
    }
}


public class SpawnedChunk
{
    public Vector2 gridPos;
    public GameObject obj;

    public BuildingPool[] mBuildingPools;

    public int mSourceStage;
    public int mPatternIdx;

    /// <summary>
    /// Per-slot record for this chunk instance, matched to the pattern's slot layout.
    /// </summary>
    public byte[] chunkSpawnedBits;
}


public class BuildingPool
{
    public Stack<GameObject> mPool = new Stack<GameObject>();
}
