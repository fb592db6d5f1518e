using UnityEngine;

/// <summary>
/// A spawned building kept in a pool, with the class and style it was made from.
/// </summary>
public struct SpawnedBuildingPrefab
{
	public GameObject mBuildingInstance;
	public int sourceClassIdx;
	public int sourceStyleIdx;
}
