using System;
using UnityEngine;

/// <summary>
/// This class holds all the information about a Prefab.
/// </summary>
[System.Serializable]
public class BuildingPrefabInfo 
{
    public GameObject Prefab;

    //holds the amount of squares on the grid the prefab occupies (measured in Rows x Columns, with [0, 0] as the root)
    public GridPoint[] mSpacesToOccupy = new GridPoint[] {
        new GridPoint(0, 0) 
    };

    public int[] mAllowedRotations;
}

[System.Serializable]
public class GridPoint{
    /// <summary>
    /// Rows and columns are offsets from the prefab's root cell.
    /// </summary>
    public int row;
    public int col;

    public GridPoint(int Row, int Col){
        this.row = Row;
        this.col = Col;
    }
}
