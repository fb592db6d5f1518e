/*
 * An in-scene editor for chunk spawn patterns. Start puts the spawn manager into edit mode, places
 * a ground copy and a camera 10000 units along -x, and loads the pattern collection from the
 * default world file or from the manager. It gives every zero-difficulty pattern a density-based
 * default, then shows pattern 0. Update raycasts the mouse onto the grid to move a preview
 * building and set currentPoint, and DrawEditorGui draws the toolbar and toggles buildings on
 * click or drag. In mSpawnBits, 0 marks an empty cell and any other value is a class index plus
 * one. Cleanup tears the scene down and writes every pattern through WorldSaveLoad.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;

/// <summary>
/// Byte row and column keep saved placements compact; Cleanup logs an error for coordinates above
/// 127.
/// </summary>
[System.Serializable]
public class GridPointMicro
{
    public GridPointMicro(byte Row, byte Col)
    {
        row = Row;
        col = Col;
    }

	public byte row;
	public byte col;
}

[System.Serializable]
public class BuildingPlacementInfo
{
    /// <summary>
    /// classIdx is zero-based, being the stored spawn bit minus one.
    /// </summary>
    public BuildingPlacementInfo(GridPointMicro P, byte ClassIdx)
    {
        point = P;
        classIdx = ClassIdx;
    }

    public GridPointMicro point;
	public byte classIdx;
}

[System.Serializable]
public class PatternSaveInfo
{
	public BuildingPlacementInfo[] buildingPlacement;

	public float mDifficulty;
	public int mMinStage;
}

/// <summary>
/// The constructor and GetObjectData must use the same two keys, "num_patterns" and
/// "spawn_patterns", or loading loses data.
/// </summary>
[System.Serializable]
public class WorldSaveData : ISerializable
{
	public WorldSaveData()
	{
	}
	public WorldSaveData( SerializationInfo info, StreamingContext ctxt )
	{
		mNumPatterns = (int)info.GetValue( "num_patterns", typeof( int ) );
		mPatterns = (PatternSaveInfo[])info.GetValue( "spawn_patterns", typeof( PatternSaveInfo [] ) );
	}
	
	public void GetObjectData( SerializationInfo info, StreamingContext ctxt )
	{
		info.AddValue( "num_patterns", mNumPatterns );
		info.AddValue( "spawn_patterns", mPatterns );
	}
	
	public int mNumPatterns;
	public PatternSaveInfo[] mPatterns;
}

public class WorldEditor : MonoBehaviour
{
	ChunkSpawnPattern currentPattern;
	SpawnPatternCollection patternCollection;
	GameObject groundReference;
	GameObject selectionBox;
	/// <summary>
	/// Indexed by the same space index as mSpawnBits, holding the scene instance for each occupied
	/// cell.
	/// </summary>
	GameObject[] mSpawnedBuildings;
	WorldSpawnManager sm;

	Vector3 lastMousePos = Vector3.zero;
	
	byte currentStyleIdx = 0;
	byte currentClassIdx = 0;
	int currentPatternIndex = 0;
	/// <summary>
	/// Incremented by GetNewBuilding, decremented on removal, and reset by DeleteBuildings; it
	/// gates new placements against mMaxBuildingsPerChunk.
	/// </summary>
	int currentPatternBuildingCount = 0;
	
	int currentPatternDefaultDifficulty = 0;

	/// <summary>
	/// Holds the cell from the previous GUI call, so a held drag toggles a cell only on entering
	/// it.
	/// </summary>
	GridPoint lastGridPoint = new GridPoint(-1, -1);
	GridPoint currentPoint = new GridPoint(-1, -1);
	
	RaceTheSunHUD theHud;

	/// <summary>
	/// Mouse positions left of this x are over the toolbar and skip grid picking.
	/// </summary>
	float toolbarWidth = 300;

	GameObject GetCurrentBuildingPrebab()
	{
		return sm.BuildingClasses[currentClassIdx].BuildingStyles[currentStyleIdx].Prefab;
	}
	
	void Start()
	{				
		sm = GameState.Instance().SpawnManager();

		// set the spawn manager to edit mode and create instances of necessary transient data
		float gridWorldSize = sm.mGridSize;
		sm.ToggleEditMode(true);
		
		groundReference = (GameObject) Instantiate( sm.mGroundPrefab );
		theHud = sm.player.GetComponent<RaceTheSunHUD>();
		
		// The ground copy and the camera are both placed relative to this offset.
		Vector3 camOffset = new Vector3( -10000.0f, 0.0f, 0.0f );
		
		groundReference.transform.position = Vector3.zero + camOffset;
		
		selectionBox = (GameObject) Instantiate( GetCurrentBuildingPrebab() );

		float gridCenter = gridWorldSize / 2.0f;	
		Camera.main.transform.position = new Vector3( -100f, 900f, gridCenter ) + camOffset;

		Camera.main.transform.LookAt( camOffset + new Vector3( gridWorldSize * 0.35f, 0, gridCenter ) );

		RenderSettings.fog = false;
		
		mSpawnedBuildings = new GameObject[WorldSpawnManager.mChunkSubgridSubdivisions * WorldSpawnManager.mChunkSubgridSubdivisions];

		SpawnPatternCollection collection = sm.LoadWorldDef(WorldSpawnManager.defaultWorldFilePath);
		if (collection != null)
			patternCollection = collection;
		else
			patternCollection = sm.GetSpawnPatternCollection();

		foreach (ChunkSpawnPattern pat in patternCollection.mPatterns)
		{
			// A stored difficulty of 0 is treated as unset and replaced with the density default.
			if (pat.mDifficulty == 0)
				pat.mDifficulty = CalcPatternDefaultDifficulty(pat);
		}

		SelectSpawnPattern(0);
	}
	
	void CreateNewPattern()
	{
	}

	void GetGridCoords(int spaceIndex, out int row, out int col)
	{
		int subGridSize = WorldSpawnManager.mChunkSubgridSubdivisions;
		// Example: with 10 subdivisions, index 23 gives row 2 and col 3.
		row = spaceIndex / subGridSize;
		col = spaceIndex % subGridSize;
	}

	Vector3 GetWorldPosition( int buildingIdx )
	{
		float gridSquareSize = sm.GetGridSubdivSize();

		int row, col;
		this.GetGridCoords(buildingIdx, out row, out col);

		// Half a cell centres the building in its square; row maps to world x and col to world z.
		Vector3 offset = new Vector3(sm.GetGridSubdivSize() / 2.0f, 0, sm.GetGridSubdivSize() / 2.0f);

		float gridX = row * gridSquareSize;
		float gridZ = col * gridSquareSize;

		Vector3 worldPos = groundReference.transform.position + new Vector3(gridX, 0, gridZ) + offset;
		
		return worldPos;
	}
		
	void ToggleBuildingSpace(GridPoint point, Vector3 subDivOrigin)
	{
		int spaceIndex = WorldSpawnManager.GetSpaceIndex(point.row, point.col);

		if (currentPattern.mSpawnBits[spaceIndex] != 0)
		{
			// clear
			byte buildingClass = (byte)(currentPattern.mSpawnBits[spaceIndex] - 1);

			sm.UpdateBuildingState(buildingClass, point.row, point.col, this.currentPattern, true);
			
			// The count only drops when an instance exists for this cell.
			if (mSpawnedBuildings[spaceIndex])
			{
				Destroy(mSpawnedBuildings[spaceIndex]);
				currentPatternBuildingCount--;
			}
		}
		else
		{
			// The footprint check uses style 0 of the current class whatever style is selected.
			GridPoint[] new_og_spaces = sm.BuildingClasses[currentClassIdx].BuildingStyles[0].mSpacesToOccupy;

			// Placement needs room under the building cap and a free footprint; otherwise the
			// click changes nothing.
			if (currentPatternBuildingCount < sm.mMaxBuildingsPerChunk &&
				sm.CheckBuildingFootprintForSpace(currentPattern.mSpawnFootprint, point.row, point.col, new_og_spaces))
			{
				sm.UpdateBuildingState(currentClassIdx, point.row, point.col, this.currentPattern, false);
				GameObject newBuilding = GetNewBuilding(currentStyleIdx, currentClassIdx);
				mSpawnedBuildings[spaceIndex] = newBuilding;
				newBuilding.transform.position = subDivOrigin;
			}
		}

		currentPatternDefaultDifficulty = CalcPatternDefaultDifficulty(currentPattern);
	}

	GameObject GetNewBuilding( int styleIdx, int classIdx )
	{
		currentPatternBuildingCount++;

		GameObject prefab = sm.BuildingClasses[ classIdx ].BuildingStyles[ styleIdx ].Prefab;
		
		return (GameObject) Instantiate( prefab );
	}

	void Update()
	{
		if(!sm)
			return;

		float gridSquareSize = sm.GetGridSubdivSize();

		Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
		RaycastHit hit;

		Vector3 groundPos = groundReference.transform.position;

		if (theHud.mousePosGUI.x > toolbarWidth && Physics.Raycast( ray, out hit, 10000.0f))
		{
			Vector3 relVec = hit.point - groundPos;

			// The cast truncates toward zero, so a hit slightly before the ground origin, such as
			// -0.5 of a cell, still maps to 0.
			int rayHitGridRow = (int)(relVec.x / gridSquareSize);
			int rayHitGridCol = (int)(relVec.z / gridSquareSize);
			
			float x = rayHitGridRow * gridSquareSize + gridSquareSize / 2.0f;
			float z = rayHitGridCol * gridSquareSize + gridSquareSize / 2.0f;			

			selectionBox.transform.position = groundPos + new Vector3( x, 0, z );

			currentPoint.row = rayHitGridRow;
			currentPoint.col = rayHitGridCol;
		}
		else
		{
			// A row of -1 stops DrawEditorGui from toggling anything.
			currentPoint = new GridPoint(-1, -1);
			selectionBox.transform.position = Vector3.zero;
		}

		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			currentClassIdx = 0;
			UpdateSelectionObject();
		}

		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			currentClassIdx = 1;
			UpdateSelectionObject();
		}

		if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			currentClassIdx = 2;
			UpdateSelectionObject();
		}

		if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			currentClassIdx = 3;
			UpdateSelectionObject();
		}
		
		// panning camera
		if (Input.GetMouseButton(2))
		{
			// Pans by the raw pixel movement since the last frame, with screen y mapped to world
			// -x and screen x to world +z.
			var vec2 = (Vector2) (Input.mousePosition - lastMousePos);
			var newPos = new Vector3(-vec2.y, 0, +vec2.x);
			Camera.main.transform.position += newPos;
		}
		
		// zooming
		float mouseScrollVal = Input.GetAxis( "MouseZoom" ) * 10.0f;
		if( mouseScrollVal != 0.0f )
		{
			Vector3 zoomDelta = Camera.main.transform.forward * mouseScrollVal;
			Camera.main.transform.position += zoomDelta;
		}

		
		lastMousePos = Input.mousePosition;
	}

	/// <summary>
	/// Swaps the preview for the prefab of the newly chosen class and style.
	/// </summary>
	void UpdateSelectionObject()
	{
		Destroy(selectionBox);
		selectionBox = (GameObject) Instantiate( GetCurrentBuildingPrebab() );
	}
	
	void DeleteBuildings()
	{		
		foreach (GameObject bld in mSpawnedBuildings)
		{
			if (bld)
			{
				Destroy(bld);
			}
		}
		currentPatternBuildingCount = 0;

		// Only scene instances are destroyed; the pattern's bits stay, so the difficulty is still
		// computed from them.
		currentPatternDefaultDifficulty = CalcPatternDefaultDifficulty(currentPattern);
	}
	
	/// <summary>
	/// Unlike DeleteBuildings, this also zeroes the pattern's bits and footprint.
	/// </summary>
	void ClearPattern()
	{
		DeleteBuildings();

		for (int i = 0; i < currentPattern.mSpawnBits.Length; i++)
		{
			currentPattern.mSpawnBits[i] = 0x0;
		}
		
		for (int i = 0; i < currentPattern.mSpawnFootprint.Length; i++)
		{
			currentPattern.mSpawnFootprint[i] = 0x0;
		}
	}

	void UpdatePatternSpawn(ChunkSpawnPattern p)
	{
		DeleteBuildings();
		
		for (int i = 0; i < p.mSpawnBits.Length; i++)
		{
			if (p.mSpawnBits[i] != 0x0)
			{
				// Every building is spawned with currentStyleIdx, whatever style it was placed
				// with.
				int buildingClass = p.mSpawnBits[i] - 1;
				GameObject newBuilding = GetNewBuilding( currentStyleIdx, buildingClass );
				newBuilding.transform.position = GetWorldPosition(i);
				mSpawnedBuildings[i] = newBuilding;
			}
		}

		currentPatternDefaultDifficulty = CalcPatternDefaultDifficulty(currentPattern);
	}
	
	int CalcPatternDefaultDifficulty(ChunkSpawnPattern p)
	{
		int buildingsOccupied = 0;
		for (int i = 0; i < p.mSpawnBits.Length; i++)
		{
			if (p.mSpawnBits[i] != 0x0)
				buildingsOccupied++;
		}

		float densityOfEasiest = 30.0f;

		
		// At 30 or fewer buildings the result clamps to 1; with a cap of 80, 55 buildings give 100
		// × 25 / 50 = 50.
		int defDifficulty = (int)Mathf.Clamp(100 * ((buildingsOccupied - densityOfEasiest) / (sm.mMaxBuildingsPerChunk - densityOfEasiest)),
		                                     1, 100);

		return defDifficulty;
	}
	
	public void Cleanup()
	{
		Destroy(groundReference);
		Destroy(selectionBox);
		DeleteBuildings();
		RenderSettings.fog = true;
		
		WorldSpawnManager manager = GameState.Instance().SpawnManager();
		manager.ToggleEditMode(false);

		// write out the world def
		WorldSaveData worldData = new WorldSaveData();

		int numPatterns = patternCollection.mPatterns.Length;
		int spawnMapSize = WorldSpawnManager.mChunkSubgridSubdivisions * WorldSpawnManager.mChunkSubgridSubdivisions;

		worldData.mPatterns = new PatternSaveInfo[numPatterns];
		
		for (int i = 0; i < numPatterns; i++)
		{
			ChunkSpawnPattern spawnPattern = patternCollection.mPatterns[i];

			PatternSaveInfo pattern = new PatternSaveInfo();

			worldData.mPatterns[i] = pattern;
			
			int numBuildingsOnPattern = 0;
			// This first pass counts buildings so the placement array can be sized before the fill
			// pass.
			for (int j = 0; j < spawnMapSize; j++)
			{
				if (spawnPattern.mSpawnBits[j] != 0)
				{
					numBuildingsOnPattern++;
				}
			}

			pattern.mDifficulty = spawnPattern.mDifficulty;
			pattern.mMinStage = spawnPattern.mMinStage;
			
			pattern.buildingPlacement = new BuildingPlacementInfo[numBuildingsOnPattern];
			int cnt = 0;
			for(int j = 0; j < spawnMapSize; j++)
			{
				if(spawnPattern.mSpawnBits[j] != 0)
				{
					int row, col;
					this.GetGridCoords(j, out row, out col);

					// The placement is still cast to bytes and saved after logging.
					if (row > 127 || col > 127)
					{
						Debug.LogError("Uh oh, grid coordinates out of bounds!");
					}

                    pattern.buildingPlacement[cnt] = new BuildingPlacementInfo(new GridPointMicro((byte)row, (byte)col),
                                                                                (byte)(spawnPattern.mSpawnBits[j] - 1));
					cnt++;
				}
			}
		}
		
		Debug.Log("Saving World Editor state...");
		// ".bytes" is appended to the default world path for the written file.
		WorldSaveLoad.Save( WorldSpawnManager.defaultWorldFilePath + ".bytes", worldData );
	}

	// [GUI Stuff from here...]
	public void DrawEditorGui(float w, float h)
	{
		float top = h - 75.0f;
		float buttonW = 150.0f;
		float buttonH = 50.0f;
		float centerW = w / 2.0f;

		// Set when a pattern switch happened in this call, so the same click is not also taken as
		// a grid toggle.
		bool movedMouseFromResize = false;

		Rect r = new Rect(0, 0, toolbarWidth, h);

		GUI.Box(r, "");

		GUILayout.BeginArea(r);
			GUILayout.Label("Pattern: " + (currentPatternIndex + 1) + " / " + patternCollection.mPatterns.Length);
			
			GUILayout.BeginHorizontal();
				if (GUILayout.Button("Previous", "MenuButtonSmall", GUILayout.MinWidth(130)))
				{
					SelectSpawnPattern(currentPatternIndex - 1);
					movedMouseFromResize = true;
				}
				
				GUILayout.FlexibleSpace();
				
				if (GUILayout.Button("Next", "MenuButtonSmall", GUILayout.MinWidth(130)))
				{
					SelectSpawnPattern(currentPatternIndex + 1);
					movedMouseFromResize = true;
				}
			GUILayout.EndHorizontal();
		
			if (currentPatternBuildingCount == sm.mMaxBuildingsPerChunk)
				GUI.color = Color.red;
			GUILayout.Label("Building Count: " + currentPatternBuildingCount + "/" + sm.mMaxBuildingsPerChunk, "GuiTextTiny");
			GUI.color = Color.white;
			GUILayout.Label("Difficulty Rating: (" + currentPattern.mDifficulty + ")", "GuiTextTiny");
			// The slider writes its value back every GUI call, truncated to an int.
			currentPattern.mDifficulty = (int)GUILayout.HorizontalSlider(currentPattern.mDifficulty, 1, 100, GUILayout.ExpandWidth(true));
			
			if (currentPattern.mDifficulty != currentPatternDefaultDifficulty)
			{
				if (GUILayout.Button("(Reset To: " + currentPatternDefaultDifficulty + " ?)", "MenuButtonSmall", GUILayout.ExpandWidth(true)))
				{
					currentPattern.mDifficulty = currentPatternDefaultDifficulty;
				}
			}
			else
			{
				// When no reset button is shown, it reserves the same space so the layout below
				// does not shift.
				GUILayoutUtility.GetRect(new GUIContent("Reset To bla bl"), "MenuButtonSmall", GUILayout.ExpandWidth(true));
			}
			
		GUILayout.EndArea();
		
		GUI.color = Color.white;

		if (!movedMouseFromResize && currentPoint.row >= 0)
		{
			// Toggles on a fresh left press, or while the button is held once the cursor reaches a
			// new cell, so dragging paints or erases each cell once.
			bool performedToggle = 
				(Event.current.type == EventType.MouseDown && Input.GetMouseButtonDown(0)) ||
				(Input.GetMouseButton(0) && !GridPointsAreEqual(lastGridPoint, currentPoint));

			if (performedToggle)
				ToggleBuildingSpace(currentPoint, selectionBox.transform.position);

		}

		// Fields are copied rather than the reference, because Update edits currentPoint's fields
		// in place and a shared object would always compare equal.
		CopyGridPoint(currentPoint, lastGridPoint);
	}

	bool GridPointsAreEqual(GridPoint a, GridPoint b)
	{
		return a.col == b.col && a.row == b.row;
	}
	
	void CopyGridPoint(GridPoint source, GridPoint dest)
	{
		dest.col = source.col;
		dest.row = source.row;
	}

	void SelectSpawnPattern(int index)
	{
		// Clamping keeps Previous on the first pattern and Next on the last one in place.
		index = Mathf.Clamp(index, 0, patternCollection.mPatterns.Length - 1);

		this.currentPatternIndex = index;
		this.currentPattern = patternCollection.mPatterns[this.currentPatternIndex];
		this.UpdatePatternSpawn(this.currentPattern);
	}
}
