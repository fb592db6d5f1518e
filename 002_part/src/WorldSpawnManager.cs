using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WorldSpawnManager : MonoBehaviour {

	public float 	mGridSize;
	public int 		mPostStageBuffer;	// number of chunks that should linger after a stage is complete
	public float 	mBuildingSpawnDistance;	// distance away from camera buildings should spawn
	public int 		mStartBuildingsPerChunk;
	public int 		mMaxBuildingsPerChunk = 75;
	public float	mStartDifficulty;
	public float	mMaxDifficultySpread = 25;
	public float 	mDifficultyIncreasePerStage;
	
	SpawnPatternCollection mSpawnPatterns = new SpawnPatternCollection();
	float mTotalPatterns;
	float mPatternStartDifficulty = 0.8f;
	float mDifficultyIncreasePerPattern = 0.1f;
	
	public GameObject mFootprintDebugPrefab;
	public bool bDrawDebugBuildingFootprints = false;
	
	Queue<GameObject> mFootprintObjs = new Queue<GameObject>();
	
	BuildingPool[,] mBuildingPoolBuckets;
	

	public static int mChunkSubgridSubdivisions = 64;
	
	// ordered array of subgrid points. Grid subdivisions == 5 means this array will have 25 elements, in a raster pattern:
	//
	//  -----------------  
	//  | 0| 1| 2| 3| 4|
	//  -----------------  
	//  | 5| 6| 7| 8| 9|
	//  -----------------
	//  |10|11|12|13|14|
	//  -----------------
	//  |15|16|17|18|19|
	//  -----------------  
	//  |20|21|22|23|24|
	//  -----------------  
	//
	
	int subGridSubdiv;
	float subGridWidth;
	int mChunkRows;
	int mChunkCols;
	
	/*----------Building Class Code----------*/
	//this array should be declared in order of increasing Difficulty Need, it should be populated
	//via the project window in unity
	
	static int mNumBuildingClasses;
	
	/*----------End Building Class Code----------*/	
	
	/*----------Powerup Spawn Code----------*/
	
	public float 			mPowerupSpawnDistance;
	public float 			mPowerupDistanceFrequency;
	float DistanceSincePowerupSpawn;
	int ShaderModel;
	Queue mSpawnedPowerups;
	Dictionary<GameObject, float> mPerPowerupTypeDistanceSpawned = new Dictionary<GameObject, float>();
	int[] PowerupPrefabIndices;
	
	public GridPoint[] mPowerupSpawnFootprint = 
	{new GridPoint(0, 0),
	 new GridPoint(1,0),new GridPoint(2,0),new GridPoint(3,0),new GridPoint(4,0),new GridPoint(5,0),new GridPoint(6,0),new GridPoint(7,0),
	 new GridPoint(-1, 0),new GridPoint(-2,0),new GridPoint(-3,0),new GridPoint(-4,0),new GridPoint(-5,0),new GridPoint(-6,0), new GridPoint(-7,0)};
	
	
	/*----------End Powerup Spawn Code----------*/
	
	/*----------Cloud Code----------*/
	
	public GameObject[] 	mCloudPrefabs;
	
	public Material 		mCloudBlendInMat;
	public Material 		mCloudMaterial;
	Color 					mCloudColor;
	
	float 					DistanceSinceCloudSpawn;
	
	bool 					mSpawnCloudsThisRound;
	
	Queue 					mClouds;
	
	GameObject mShadowPlaneObj;
	
	/*----------End Cloud Code----------*/
	
	
	public PowerupPrefabInfo[] mPowerupPrefabs;
	public GameObject mWhooshSoundPrefabObj;
	public Material 	mDebugMaterial, mDebugMaterial2;
	
	public BuildingStyleCollection[] 	BuildingClasses;
	
	public GameObject mGroundPrefab;
	Vector2 mPlayerGridPos = new Vector2(-100f, -100f);
	public Player mPlayerPrefab;

	Player mPlayer;
	public Player player {
		get {
			return mPlayer;
		}
		set {
			mPlayer = value;
		}
	}
	
	public SunPivot SunPivotPrefab;
	SunPivot mSunPivot;
	public SunPivot sunPivot {
		get {
			return mSunPivot;
		}
		set {
			mSunPivot = value;
		}
	}

	public float mDefaultTimeBetweenStages;
	public float mDefaultStageTime;
	
	static Vector3 RECYCLE_LOC = new Vector3(-10000, 0, -10000);

	public static int NUM_CHUNKS = 3 * 3;
	SpawnedChunk[] mChunks;
	bool spawningChunks = false;
	
	int currentStage = -1;
	int currentStageNumBlocks;
	int currentStageGridRemaining;

	//begin biome selection variables
	
	// ground collision rect size. Lets us automatically disable colliders beyond the player.
	// maximum available building size when placed ( sqrt(100^2 + 100^2) )
	float MAX_BUILDING_SIZE = 100;
	
	// 2D rect. In the X, Z plane. This is the length of the area where potential collisions will occur.
	Rect mPotentialCollisionRect;
	
	int[] chosenBuildingStyles;
	int numBuildingStyles;
	
	// we have previous, current, next variations so that we can have
	// nice transitions instead of harsh pop ins
	WorldStage[] stageCaches;
	int stageCacheIndex = 0;

	///end biome vars
	
	
	public static string defaultWorldFilePath = "Basic";
	
	public static int GetSpaceIndex(int row, int col)
	{
		int arrWidth = WorldSpawnManager.mChunkSubgridSubdivisions;
		return row * arrWidth + col;
	}
	
	public void UpdateBuildingState(byte classIdx, int row, int col, ChunkSpawnPattern pattern, bool delete)
	{
		int arrWidth = WorldSpawnManager.mChunkSubgridSubdivisions;
		int index = GetSpaceIndex(row, col);
		
		byte placementBit = (byte)(delete ? 0 : 1);
		GridPoint[] spacesToPlace = BuildingClasses[classIdx].BuildingStyles[0].mSpacesToOccupy;
		PlaceBuildingFootprint(pattern.mSpawnFootprint, row, col, spacesToPlace, placementBit);
		
		// Same class + 1 encoding as in GenerateRandomSpawnPattern, with 0 for removed buildings.
		byte chunkBit = (byte)(delete ? 0 : (classIdx + 1));
		pattern.mSpawnBits[index] = chunkBit;
	}
	
	public SpawnPatternCollection LoadWorldDef(string filename)
	{
		WorldSaveData data = WorldSaveLoad.Load(filename);
		if(data != null)
		{
			SpawnPatternCollection	ret = new SpawnPatternCollection();
			
			int numPatterns = data.mPatterns.Length;
			ret.mPatterns = new ChunkSpawnPattern[numPatterns];
			for(int i = 0; i < numPatterns; ++i) {
				
				ChunkSpawnPattern newPattern = GetNewSpawnPattern();
				
				foreach(BuildingPlacementInfo info in data.mPatterns[i].buildingPlacement) {
					byte classIdx = info.classIdx;
					
					// Unknown class indices from the file are clamped to the last class so loading
					// can continue.
					if(classIdx >= BuildingClasses.Length) {
						classIdx = (byte)(BuildingClasses.Length - 1);
						Debug.LogError("Bad building class index for pattern " + i + " when loading " + filename);
					}
					
					UpdateBuildingState(classIdx, info.point.row, info.point.col, newPattern, false);
				}
				
				newPattern.mDifficulty = data.mPatterns[i].mDifficulty;
				newPattern.mMinStage = data.mPatterns[i].mMinStage;
				ret.mPatterns[i] = newPattern;
			}
			
			return ret;
		}
		
		Debug.LogError("Could not find world def:" + filename);
		return null;
	}

	public int CurrentStage() {
		return currentStage;
	}
	
	public void OverrideStage(int num) {
		currentStage = num;
	}
	
	public int GetStageGridProgress() {
		return currentStageNumBlocks - currentStageGridRemaining;
	}
	
	public int GetStageGridRemaining() {
		return currentStageGridRemaining;
	}
	
	public float GetGridSubdivSize() {
		return subGridWidth;
	}
	
	public void Init() {
		ShaderModel = SystemInfo.graphicsShaderLevel;
		
		// this could be initialized once.
		subGridWidth = mGridSize / WorldSpawnManager.mChunkSubgridSubdivisions;
		mChunkRows = WorldSpawnManager.mChunkSubgridSubdivisions;
		mChunkCols = WorldSpawnManager.mChunkSubgridSubdivisions;

		mChunks = new SpawnedChunk[NUM_CHUNKS];
		mClouds = new Queue();
		mSpawnedPowerups = new Queue();
		mNumBuildingClasses = BuildingClasses.Length;
		
		// generate a list of building classes to use this game
		PickBuildingClasses();

		mBuildingPoolBuckets = new BuildingPool[mNumBuildingClasses, numBuildingStyles];
		for (int i = 0; i < mNumBuildingClasses; i++) {
			for (int j = 0; j < numBuildingStyles; j++) {
				mBuildingPoolBuckets[i, j] = new BuildingPool();
			}
		}
		
		// cache cloud color for fade-in later
		if(mCloudPrefabs.Length > 0)
			mCloudColor = mCloudPrefabs[0].renderer.sharedMaterial.color;

		int nChunkElements = mChunkRows * mChunkCols;
		for (var i = 0; i < NUM_CHUNKS; i++) {
			var chunk = new SpawnedChunk();
			
			chunk.gridPos.x = -100f;
			chunk.chunkSpawnedBits = new Byte[nChunkElements];
			chunk.mBuildingPools = new BuildingPool[mNumBuildingClasses];
			
			// one building pool per type of building we're spawning
			for(int b = 0; b < mNumBuildingClasses; b++) {
				chunk.mBuildingPools[b] = new BuildingPool();
				chunk.mBuildingPools[b].mPool = new Stack<GameObject>();
			}
				
			mChunks[i] = chunk;
		}
		
		mShadowPlaneObj = new GameObject();
		
		stageCaches = new WorldStage[1];
		for (int i = 0; i < 1; i++) {
			var stage = new WorldStage();
			stageCaches[i] = stage;
		}
		stageCacheIndex = 0;
		
		// fills in the spaces needed for each base building class - gridpoints offset from the root
		SetupBuildingFootprints();
		
		// pick a default world def to load.
		if( (mSpawnPatterns = LoadWorldDef(defaultWorldFilePath)) == null)
		{
			mSpawnPatterns = new SpawnPatternCollection();
		    GenerateRandomSpawnPatterns(mSpawnPatterns, 20);
		}
		
		int numElements = 0;
		foreach(PowerupPrefabInfo powerupPrefabInfo in mPowerupPrefabs) {
			numElements += powerupPrefabInfo.mFrequency;
		}
		
		PowerupPrefabIndices = new int[numElements];
		int idx = 0;
		for(int i = 0; i < mPowerupPrefabs.Length; ++i)
		{
			PowerupPrefabInfo info = mPowerupPrefabs[i];
			for(int j = 0; j < info.mFrequency; ++j)
			{
				PowerupPrefabIndices[idx] = (i);
				++idx;
			}
		}
		
		mSunPivot = (GameObject.Instantiate(SunPivotPrefab.gameObject, Vector3.zero, SunPivotPrefab.transform.rotation) as GameObject).GetComponent<SunPivot>();
		mSunPivot.Init();
		
		mPlayer = (GameObject.Instantiate(mPlayerPrefab.gameObject, GameState.Instance().mPlayerStartPoint.transform.position, Quaternion.identity) as GameObject).GetComponent<Player>();
		mPlayer.Init();

		mSunPivot.SetPlayer(mPlayer);
	}

	// Set the userDefined variables to a value based on the loaded object's dimensions
	private void SetupBuildingFootprints()
	{
		foreach(BuildingStyleCollection collection in BuildingClasses) {
			foreach(BuildingPrefabInfo info in collection.BuildingStyles) {
				// if the user hasn't defined footprints, build default ones from the collider bounds
				if(info.mSpacesToOccupy.Length == 0) {
					// A temporary instance is needed to read the collider bounds; it is destroyed
					// right after measuring.
					GameObject tempInstance = GameObject.Instantiate(info.Prefab, Vector3.zero, info.Prefab.transform.rotation) as GameObject;
					Bounds bounds = tempInstance.collider.bounds;
					
					// round up without incurring a float error, generates a conservative bounding box
					int intWidth = (int)(Mathf.Ceil((0.5f*(bounds.max.x - bounds.min.x))/ subGridWidth));
					int intHeight = (int)(Mathf.Ceil((bounds.max.z - bounds.min.z)/ subGridWidth));				
					
					GameObject.Destroy(tempInstance);
					
					int numGridPtsNeeded = intWidth * intHeight;
					info.mSpacesToOccupy = new GridPoint[numGridPtsNeeded];
					
					// our footprint should have an even number of rows
					int startCol = 0 - intHeight/2;
					int startRow = 0 - intWidth/2;
					
					int currentIndex = 0;
					for(int i = 0; i < intWidth; ++i) {
						startCol = 0 - intHeight/2;
						for(int j = 0; j < intHeight; ++j) {
							info.mSpacesToOccupy[currentIndex] = new GridPoint(startRow, startCol);
							++startCol;
							++currentIndex;
						}
					
						++startRow;
					}
				}
			}
		}
	}
	
	// Building stuff
	private void PickBuildingClasses()
	{
		// we want to:
		// pick a random number of styles, no greater than x
		// pick a random style from the spawn array styles 1......N for each
		// that's it?

		// get the maximum number of styles we can require from each type
		numBuildingStyles = 0;
		for(int i = 0; i < BuildingClasses.Length; ++i) {
			numBuildingStyles = Mathf.Max(numBuildingStyles, BuildingClasses[i].BuildingStyles.Length);
		}

		ArrayList pickArray = new ArrayList(numBuildingStyles);
		for (int i = 0; i < numBuildingStyles; ++i) {
			pickArray.Add(i);
		}
		
		int numPickedStyles = 3; // should be 3 style per stage
		chosenBuildingStyles = new int[3];
		for(int i = 0; i < numPickedStyles; ++i) {
			int index = UnityEngine.Random.Range (0, pickArray.Count);
			chosenBuildingStyles[i] = (int)pickArray[index];
			pickArray.RemoveAt(index);
		}
	}
	
	void FixedUpdate() {
		
		if(currentStage > -1) {
			PostPlayerUpdate();
		}
	}
	
	public void PostPlayerUpdate() {
		if(GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
			return;
		
		mShadowPlaneObj.transform.position = new Vector3(mPlayer.transform.position.x, 0f, mPlayer.transform.position.z);
		
		if(mPlayer && !spawningChunks)
			UpdatePlayerSquare();
		
		Vector3 nowPosition = mPlayer.transform.position;
		Vector3 futurePosition = nowPosition + mPlayer.mDesiredVelocity * 0.1f;
		
		// calculate lead on the x
		float rectWidth = (futurePosition.x - nowPosition.x) + 2 * MAX_BUILDING_SIZE;
	
		// Rect is built in (z, x) order: x-min from z, y-min from x. ManageObjectCollision tests
		// it with a Vector2 of (pos.z, pos.x), so both sides must keep the same swapped order.
		mPotentialCollisionRect = new Rect(Mathf.Min(nowPosition.z, futurePosition.z) - MAX_BUILDING_SIZE, nowPosition.x - MAX_BUILDING_SIZE, Mathf.Abs(futurePosition.z - nowPosition.z) + 2 * MAX_BUILDING_SIZE, rectWidth);
		
		DistanceSinceCloudSpawn += mPlayer.LastFrameDist();
		DistanceSincePowerupSpawn += mPlayer.LastFrameDist();

		UpdateClouds();
		UpdatePowerupSpawn();
	}
	
	public void ToggleEditMode(bool editMode) {
		if(editMode) {
			CleanupAllStages();
		}
	}
	
	public void ResetGame() {
		CleanupAllStages();

		currentStage = -1;
		UnityEngine.Random.seed = GameState.GetDateSeed();
		
		// hack
		SetupBuildingPrefabList(stageCaches[stageCacheIndex], 0);
		PreSpawnBuildingsForStage(0, false);

		AdvanceStage();
		
		// One extra block offsets the first decrement when the player grid position changes from
		// the reset value.
		currentStageGridRemaining = currentStageNumBlocks + 1;
		// A position unlikely to match the camera's, so the following UpdatePlayerSquare sees a
		// change and spawns the first chunks.
		mPlayerGridPos = new Vector2(-30, 0);
		UpdatePlayerSquare();
		
		DistanceSinceCloudSpawn = 0f;
		DistanceSincePowerupSpawn = 0f;
		
		while(mClouds.Count > 0) {
			UnityEngine.Object.Destroy((GameObject)mClouds.Dequeue());
		}
		
		while(mSpawnedPowerups.Count > 0) {
			UnityEngine.Object.Destroy((GameObject)mSpawnedPowerups.Dequeue());
		}
	}
	
	int CalcBlocksForMinTime(float minTime) {
		// find blocks per second
		float distPerSecond = mPlayer.CurrentStageSpeed();
		// Example: speed 200 per second with grid size 400 gives 0.5 blocks per second; 30 seconds
		// rounds up to 15 blocks.
		float blocksPerSecond = distPerSecond * (1 / mGridSize);
		int blocks = (int)Mathf.Ceil(blocksPerSecond * minTime);
		return blocks;
	}
	
	// returns whether or not there is a chunk for the specified grid position
	public bool GetPositionGridPointAndChunk(Vector3 pos, out Vector2 outGridPos, out int outChunkIdx) {
		outGridPos.x = (int)(Mathf.Floor(pos.x / mGridSize));
		outGridPos.y = (int)(Mathf.Floor(pos.z / mGridSize));
		
		for(int i = 0; i < mChunks.Length; ++i) {
			if((mChunks[i].gridPos) == outGridPos) {
				outChunkIdx = i;
				return true;
			}
		}
		
		outChunkIdx = -1;
		return false;
	}
	
	// Returns the nearest gridpoint within the chunk to the input position vector, which should be a position in world space.
	public bool GetNearestSubgridIndexWithinChunk(int chunkIndex, Vector3 position, out GridPoint outPoint) {
		Vector2 chunkBasePos = new Vector2(mChunks[chunkIndex].gridPos.x * mGridSize, mChunks[chunkIndex].gridPos.y * mGridSize);
		
		outPoint = new GridPoint((int)((position.x - chunkBasePos.x)/subGridWidth), (int)((position.z - chunkBasePos.y)/subGridWidth));

		return true;
	}

	void UpdatePlayerSquare()
	{
		Vector3 cameraPosition = Camera.main.transform.position;
		Vector2 prevGridPos = mPlayerGridPos;

		var currentGridX = (int)Mathf.Floor(cameraPosition.x / mGridSize);
		var currentGridZ = (int)Mathf.Floor(cameraPosition.z / mGridSize);
		
		// Clamped at zero so grid columns behind the world origin never count as progress.
		currentGridX = Mathf.Max(currentGridX, 0);
		mPlayerGridPos.x = currentGridX;
		mPlayerGridPos.y = currentGridZ;

		// Work runs only when the camera crosses a grid boundary, so cleanup, stage counting and
		// spawning happen once per step.
		if(mPlayerGridPos != prevGridPos) {

			CleanupChunks();

			// note: kinda hacky. We check if mPlayerGridPos != prevGridPos because we could,
			// during the inital frame of loading a new level -- via quit and re-load --
			// have a state of GS_Playing but the grid position could be wrong -- for example,
			// swap out a chunk that we just spawned because it's the first frame and the
			// camera hasn't moved yet.
			if(mPlayerGridPos.x != prevGridPos.x && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing) {
				currentStageGridRemaining--;
				
				// The stage advances only after the remaining count goes mPostStageBuffer below
				// zero, letting that many chunks linger after a stage ends.
				if(currentStageGridRemaining == -(mPostStageBuffer)) {
					AdvanceStage();
				}
			}
	
			SpawnChunks();
		}
	}
	
	void SetupBuildingPrefabList(WorldStage stage, int stageIdx) {
		// choose a random style
		int styleIndex = chosenBuildingStyles[UnityEngine.Random.Range(0, chosenBuildingStyles.Length)];
		
		// assign style to our stage cache for use by generated chunks
		stage.mStageStyleIndex = styleIndex;
	}
	void AdvanceStage() {
		mSunPivot.FinishedStage(currentStage);
		
		int previousStage = currentStage;
		currentStage++;

		if(previousStage >= 0) {
			CleanupStage(stageCaches[stageCacheIndex]);
		}
		
		// Reseeding per stage from the date seed makes stage content repeat for everyone on the
		// same day.
		UnityEngine.Random.seed = GameState.GetDateSeed() + currentStage;
		// after the first stages, randomly choose to spawn clouds or not.
		if(currentStage > 1)
			mSpawnCloudsThisRound = UnityEngine.Random.Range(0.0f, 1.0f) > .5;
		else
			mSpawnCloudsThisRound = false;
	
		WorldStage nextStage = stageCaches[stageCacheIndex];
	
		if(!nextStage.IsPreSpawned() ) {
			PreSpawnBuildingsForStage(currentStage, true);
		}
	
		if(mPlayer) {
			mPlayer.AdvanceToStage(currentStage);
		}
		
		currentStageNumBlocks = CalcBlocksForMinTime(mDefaultStageTime);
		// The remaining count covers both the stage blocks and the gap before the next stage.
		currentStageGridRemaining = currentStageNumBlocks + CalcBlocksForMinTime(mDefaultTimeBetweenStages);
	}
	
	// clean up chunks and recycle their buildings to pools
	void CleanupChunks() {
		
		if(mChunks == null) {
			Debug.LogError("Chunks was NULL in cleanupChunks");
			return;
		}
		
		for(int i = 0; i < NUM_CHUNKS; ++i) {

			Vector2 relPos = mPlayerGridPos - mChunks[i].gridPos;
			GameObject obj = mChunks[i].obj;
			SpawnedChunk chunk = mChunks[i];
			
			if(obj != null) {
				
				// A chunk is dropped when it is not ahead of the player column or is more than one
				// column sideways.
				if(relPos.x > 0  || relPos.x > 2 || UnityEngine.Mathf.Abs(relPos.y) > 1)
				{
					for(int bucket = 0; bucket < chunk.mBuildingPools.Length; ++bucket)
					{
						BuildingPool pool = chunk.mBuildingPools[bucket];
						while(pool.mPool.Count > 0) {
							GameObject building = pool.mPool.Pop();
							// Buildings go back to the bucket for the stage's current style; the
							// class index equals the chunk pool index.
							RecylceBuildingIntoBucket(building, bucket, stageCaches[stageCacheIndex].mStageStyleIndex);
						}
					}
					
					UnityEngine.Object.Destroy(obj);
					mChunks[i].obj = null;
				}
			}

		}
	}
	
	// clean up all allocated chunk and stage buildings
	void CleanupAllStages() {
		foreach(SpawnedChunk chunk in mChunks) {
			foreach(BuildingPool bucket in chunk.mBuildingPools) {
				while(bucket.mPool.Count > 0) {
					UnityEngine.Object.Destroy(bucket.mPool.Pop());
				}
			}
			chunk.mSourceStage = -1;
			chunk.gridPos.Set(-1000, -1000);
			
			if(chunk.obj) // intentionally use fake null this time so we always clean out GameObjects
				UnityEngine.Object.Destroy(chunk.obj);
		}
		
		CleanupStage(stageCaches[stageCacheIndex]);
	}
	
	// clean up buildings put aside as category pools for building of stage
	void CleanupStage(WorldStage stage) {
		for(int classIdx = 0; classIdx < mNumBuildingClasses; ++classIdx) {
			
			for(int j = 0; j < numBuildingStyles; ++j) {
				BuildingPool bucket = mBuildingPoolBuckets[classIdx, j];
				
				while(bucket.mPool.Count > 0) {
					GameObject building = bucket.mPool.Pop();
					UnityEngine.Object.Destroy(building);
				}	
			}
		}
		
        stage.mNumSpawnedBuildings = 0;
		
		stage.mBuildingPrefabIndices = null;
		
		stage.bPreSpawned = false;
	}
	
	void SpawnChunks() {
		if(mChunks == null) {
			Debug.LogError("SpawnChunks encounter null mChunks");
			return;
		}

		
		spawningChunks = true;
		
		// cache if we're past the last chunk.
		int currentProgress = currentStageNumBlocks - currentStageGridRemaining;
		
		// Progress turns non-negative once the stage's own blocks are used up; the third chunk
		// then does not clear spawningChunks, leaving it to the last one.
		bool lastStage = currentProgress > -1;
		
		// spawn chunks in an order that differs from creation order, so
		// load balance is accomplished.
		SpawnChunk(mPlayerGridPos.x + 1, mPlayerGridPos.y, currentStage);
		StartCoroutine(SpawnChunkDelayed(2, mPlayerGridPos.x + 1, mPlayerGridPos.y - 1, currentStage));
		StartCoroutine(SpawnChunkDelayed(4, mPlayerGridPos.x + 1, mPlayerGridPos.y + 1, currentStage, !lastStage));
		StartCoroutine(SpawnChunkDelayed(10, mPlayerGridPos.x + 2, mPlayerGridPos.y, currentStage));
		StartCoroutine(SpawnChunkDelayed(12, mPlayerGridPos.x + 2, mPlayerGridPos.y - 1, currentStage));
		// The last delayed chunk clears spawningChunks so the player square is updated again only
		// after this batch is done.
		StartCoroutine(SpawnChunkDelayed(14, mPlayerGridPos.x + 2, mPlayerGridPos.y + 1, currentStage, true));
	}
	
	IEnumerator SpawnChunkDelayed(int nFrameDelay, float nGridPosX, float nGridPosY, int stage, bool lastChunk = false)
	{
		for(int i = 0; i < nFrameDelay; ++i) {
			yield return new WaitForEndOfFrame();
		}
		
		SpawnChunk(nGridPosX, nGridPosY, stage);
		
		if(lastChunk) {
			spawningChunks = false;
		}
	}
	
	void PreSpawnBuildingsForStage(int stageIdx, bool delayed) {
        
		WorldStage stage = stageCaches[stageCacheIndex];
		
				
		// Example: 20 start buildings, increase 0.1 per stage, stage 5 gives 20 * 1.5 = 30, capped
		// at mMaxBuildingsPerChunk.
		int numBuildings = Mathf.Min(mMaxBuildingsPerChunk, (int)(mStartBuildingsPerChunk * (1.0f + stageIdx * mDifficultyIncreasePerStage)));

		
		// reduce building count if we're spawning clouds, for a more dramatic effect
		if(mSpawnCloudsThisRound)
			numBuildings = (int)(numBuildings * 0.75f);

		stage.mBuildingsPerChunk = numBuildings;
		
		if(!stage.IsPreSpawned()) {
			
			// pick a small subset of patterns to use this stage
			ChooseSpawnPatternsForStage_Old(stageIdx);
			
			// pick a building style to use for this stage
			int styleIndex = chosenBuildingStyles[UnityEngine.Random.Range(0, chosenBuildingStyles.Length)];
			
			// assign style to our stage cache for use by generated chunks
			stage.mStageStyleIndex = styleIndex;
			
			// so that we can spread this over time.
			StartCoroutine(PreSpawnBuildingBuckets(delayed));
		}
	}
	
	int CalculateSpawnPatternStartIdxForDifficulty(float desiredDifficulty) {
		
		// calculate the height the line is at the point of desiredDifficulty
		// stick that in the equation for the desired difficulty and solve for x ( index )
		
		// y = mx + b
		// b = mPatternStartDifficulty
		// m = mPatternStartDifficulty
		
		// chosen pattern will be the start index of our set of patterns.
		
		// (difficulty - mPatternStartDifficulty)/difficultyIncreasePerStage = x
		int desiredPatternIdx = (int)((desiredDifficulty/mPatternStartDifficulty - 1)/mDifficultyIncreasePerPattern);
		
		// move the index back by half the number pf patterns we want to spawn per stage, so that our index is near the
		// middle of the range we're interested in.
		int pivotOffset = (int)(WorldStage.NUM_PATTERNS_PER_STAGE/2);
		
		return Mathf.Max(0, desiredPatternIdx - pivotOffset);
	}
	
	// given a difficulty pivot, pick numPatternsPerStage patterns to spawn near it.
	void ChooseSpawnPatternsForStage_Old(int stageIdx) {

		float desiredDifficulty = 1f * (1.0f + stageIdx * mDifficultyIncreasePerStage);
		
		if(mSpawnCloudsThisRound)
			desiredDifficulty *= 0.75f;

		int maxPatternIdx = mSpawnPatterns.mPatterns.Length - 1;
		
		int patternStartIdx = CalculateSpawnPatternStartIdxForDifficulty(desiredDifficulty);
		// Keeps the window of NUM_PATTERNS_PER_STAGE patterns inside the array; fewer patterns
		// than that would make the start negative.
		patternStartIdx = Mathf.Min(patternStartIdx, maxPatternIdx - WorldStage.NUM_PATTERNS_PER_STAGE);
		int patternEndIdx = patternStartIdx + WorldStage.NUM_PATTERNS_PER_STAGE;

		// build our selection weights per pattern. This just applies equal weight for all patterns that will appear
		// in this stage
		int patternIndex = patternStartIdx;
		int totalPatterns = patternEndIdx - patternStartIdx;
		
		stageCaches[stageCacheIndex].mStageSpawnPatterns = new List<PatternSelection>();
		
		for(int i = patternStartIdx; i < patternEndIdx; ++i) {
			stageCaches[stageCacheIndex].mStageSpawnPatterns.Add(new PatternSelection(i, 1.0f / totalPatterns));
			++patternIndex;
		}
	}
	
	bool CheckPatternValidity(ChunkSpawnPattern p, float pivotDifficulty, bool pickLessThan) {
		return (p.mDifficulty < pivotDifficulty) == pickLessThan &&
			Mathf.Abs(p.mDifficulty - pivotDifficulty) <= mMaxDifficultySpread;
	}
		
	int PickRandomPatternIndex(List<int> availablePatternIndices, float pivotDifficulty, bool pickLessThan) {
		
		int numPatterns = availablePatternIndices.Count;
		int index = UnityEngine.Random.Range(0, numPatterns);
		int numIterations = 0;
		
		// Scans forward with wraparound from a random start, visiting each index once; returns -1
		// when none fits.
		while(numIterations < numPatterns && !CheckPatternValidity(mSpawnPatterns.mPatterns[availablePatternIndices[index]], pivotDifficulty, pickLessThan)) {
			index = (index + 1) % numPatterns;
			++numIterations;
		}
		
		if(numIterations == numPatterns)
			return -1;
		
		return index;
	}
	
	void ChooseSpawnPatterns_New(int stageIdx) {

		int numPatterns = WorldStage.NUM_PATTERNS_PER_STAGE;
		float pivotDifficulty = mStartDifficulty + stageIdx * mDifficultyIncreasePerStage;

		if(mSpawnCloudsThisRound)
			pivotDifficulty *= 0.75f;
		
		// initialize a set of all available indices
		List<int> availablePatterns = new List<int>(mSpawnPatterns.mPatterns.Length);
		for(int i = 0; i < mSpawnPatterns.mPatterns.Length; ++i)
			availablePatterns.Add(i);
		
		List<PatternSelection> patternList = new List<PatternSelection>(numPatterns);
		List<PatternSelection> difficultyLowPatterns = new List<PatternSelection>();
		List<PatternSelection> difficultyHighPatterns = new List<PatternSelection>();
		
		int numPatternsFound = 0;

		float highestDifficultyFound = 0f;
		float lowestDifficultyFound = 100f; //should be higher than the highest 
		while(numPatternsFound < numPatterns && availablePatterns.Count > 0) {
			
			bool bErrorPicking = true;
			int pickedHighIndiceIndex = PickRandomPatternIndex(availablePatterns, pivotDifficulty, false); // pattern is > difficulty
			if(pickedHighIndiceIndex >= 0) {
				int patternIndex = availablePatterns[pickedHighIndiceIndex];
				availablePatterns.RemoveAt(pickedHighIndiceIndex);
				PatternSelection sel = new PatternSelection(patternIndex, 0f);
				patternList.Add (sel);
				difficultyHighPatterns.Add(sel);
				++numPatternsFound;
				highestDifficultyFound = Mathf.Max(highestDifficultyFound, mSpawnPatterns.mPatterns[patternIndex].mDifficulty);
			} else
				bErrorPicking = false;

			int pickedLowPatternIndex = PickRandomPatternIndex(availablePatterns, pivotDifficulty, true); // pattern is < difficulty
			if(pickedLowPatternIndex >= 0) {
				int patternIndex = availablePatterns[pickedLowPatternIndex];
				availablePatterns.RemoveAt(pickedLowPatternIndex);
				PatternSelection sel = new PatternSelection(patternIndex, 0f);
				patternList.Add (sel);
				difficultyLowPatterns.Add(sel);
				++numPatternsFound;
				lowestDifficultyFound = Mathf.Min(lowestDifficultyFound, mSpawnPatterns.mPatterns[patternIndex].mDifficulty);
			} else 
				if(!bErrorPicking){
					Debug.Log("Bailing early from choosing spawn patterns with " + numPatternsFound + " patterns found!");
					break;
				}
		}
		
		
		// if we have -some- high and low patterns, weight the values to reflect that, or
		// if we have all high or all low, just assign an even weight.
		if(highestDifficultyFound > pivotDifficulty && lowestDifficultyFound < pivotDifficulty){
			// calculate average for high and low
			float averageLowDifficulty = GetPatternSetMeanDifficulty(difficultyHighPatterns);
			float averageHighDifficulty = GetPatternSetMeanDifficulty(difficultyLowPatterns);
			
			// Places the pivot between the two group averages; the two shares add up to 1 and each
			// group's share is split equally among its patterns.
			float weightedAverageHighPercent = (averageLowDifficulty - pivotDifficulty)/(averageLowDifficulty - averageHighDifficulty);
			float weightedAverageLowPercent = (pivotDifficulty - averageHighDifficulty)/(averageLowDifficulty - averageHighDifficulty);
			
			// assign the weights based on where the pivot difficulty falls between the high and low averages
			AssignWeightsToPatternSet(difficultyLowPatterns, weightedAverageHighPercent/difficultyLowPatterns.Count);
			AssignWeightsToPatternSet(difficultyHighPatterns, weightedAverageLowPercent/difficultyHighPatterns.Count);
			
			float averageWeightedDifficulty = GetPatternSetMeanDifficulty(patternList, true);
			Debug.Log ("average weighted difficulty for chosen patterns: " + averageWeightedDifficulty);
		} else {
			// don't weight them differently.
			AssignWeightsToPatternSet(patternList, 1.0f/patternList.Count);
			Debug.Log ("assigning equal weight to all patterns");
		}
		
		Debug.Log("chosen indices and weights:");
		for(int i = 0; i < patternList.Count; ++i) {
			Debug.Log("Index: + " + patternList[i].patternIdx + ", (Difficulty: " + mSpawnPatterns.mPatterns[patternList[i].patternIdx].mDifficulty + "), weight: " + patternList[i].patternWeight);
		}
		stageCaches[stageCacheIndex].mStageSpawnPatterns = patternList;
	}
	
	void AssignWeightsToPatternSet(List<PatternSelection> theSet, float weight) {
		for(int i = 0; i < theSet.Count; ++i) {
			theSet[i].patternWeight = weight;
		}
	}
	
	float GetPatternSetMeanDifficulty(List<PatternSelection> theSet, bool useWeights = false) {
		
		if(theSet.Count == 0)
			return 0;
		
		float ret = 0;
		for(int i = 0; i < theSet.Count; ++i) {
			float patDifficulty = mSpawnPatterns.mPatterns[theSet[i].patternIdx].mDifficulty;
			
			if(useWeights)
				ret += patDifficulty * theSet[i].patternWeight;
			else
				ret += patDifficulty;
		}
		
		if(useWeights)
			return ret;
		
		return ret/theSet.Count;
	}
	
	void RecylceBuildingIntoPool(Stack pool, ref SpawnedBuildingPrefab spawnedBuilding) {
		pool.Push(spawnedBuilding);
	
		// sad, had a perf hit in the profiler on this line
		spawnedBuilding.mBuildingInstance.collider.enabled = false;
	}
	
	bool GetBuildingFromPool(Stack pool, out SpawnedBuildingPrefab outPrefab) {
		if(pool.Count > 0) {
			outPrefab = (SpawnedBuildingPrefab)pool.Pop();
			return true;
		}
		
		Debug.LogError("Tried to get a building from an empty pool!");
		var info = new SpawnedBuildingPrefab();
		info.mBuildingInstance = null;
		info.sourceClassIdx = 0;
		info.sourceStyleIdx = 0;
		
		outPrefab = info;
		return false;
	}
	
	private bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum) {
		// ensure the prefab associated with this info is OK
		if(info.Prefab == null) {
			Debug.LogError("Prefab info for powerup is null");
			return false;
		}
		
		// ensure if we have a min distance between powerups of this type, we're past that distance
		float lastDistSpawned = 0;
		
		if(mPerPowerupTypeDistanceSpawned.ContainsKey(info.Prefab)) {
			lastDistSpawned = mPlayer.Distance() - mPerPowerupTypeDistanceSpawned[info.Prefab];
		}

		// lastDistSpawned stays 0 for a type never spawned, so the minimum distance check applies
		// only after its first spawn.
		if(lastDistSpawned > 0 && lastDistSpawned < info.mMinDistanceBetween)
			return false;
		
		Powerup pwrUp = info.Prefab.GetComponent<Powerup>();
		
		// ensure we don't have a rotation speed boost spawning without a rotation
		if(pwrUp != null && pwrUp.mType == Powerup.PowerupType.PT_RotationBoostBonus && GameState.Instance().GetRotationPct() < 0.15f)
			return false;
		
		// ensure item is unlocked for powerup type
		if(info.mRequiredItemUnlock != ItemID.ITEM_NONE && !mPlayer.mStatsTemplate.IsItemUnlocked(mPlayer.Stats (), info.mRequiredItemUnlock) )
			return false;	
	
		return info.mMinStage <= stageNum;
	}
	
	GameObject GetRandomPowerup(int stageNum, out int prefabIndex) {
		// pick a random powerup from our static list
		int powerupIndex = UnityEngine.Random.Range(0, PowerupPrefabIndices.Length);
		
		// Cycles through the table until one passes; when none passes, no powerup is made.
		int tries = 0;
		while(!ValidatePrefabSpawnChoice(mPowerupPrefabs[PowerupPrefabIndices[powerupIndex]], stageNum)) {
			powerupIndex = (powerupIndex + 1) % PowerupPrefabIndices.Length;
			if(++tries == PowerupPrefabIndices.Length) {
				prefabIndex = -1;
				return null;
			}
		}
		
		prefabIndex = powerupIndex;
		
		GameObject prefab = mPowerupPrefabs[PowerupPrefabIndices[powerupIndex]].Prefab;
		// spawn powerup
		GameObject powerup = (GameObject.Instantiate(prefab, new Vector3(-1000, -1000, 0), prefab.transform.rotation) as GameObject);
		
		if(mPlayer.mStatsTemplate.IsAbilityActive(mPlayer.Stats (), ItemID.Ability_Magnet)) {
			CapsuleCollider[] colliders = powerup.GetComponentsInChildren<CapsuleCollider>();
			foreach(CapsuleCollider collider in colliders)
				collider.radius *= 2;
		}

		return powerup;
	}
	
	void PlacePowerupInChunk(GameObject powerup, int chunkIndex, GridPoint point) {

		// the origin of spawn footprints is a subgrid in the center of the footprint, but we want the bottom-left corner of the footprint to be centered on the
		// position vector, so we shift the row down by 1 since we free aim within 2x2 boxes:
		// 0 ------- 1  
		// |    |    |
		// |    |    |
		// 2 ------- 3
		
		// in addition, we need to scale the row offset by 2, since powerups free aim in 2x2 boxes.
		
		int offsetRow = point.row/2; // shift down a row.
		int offsetCol = point.col;

		var scaledRow = offsetRow * 2;
		float chunkX = mChunks[chunkIndex].gridPos.x;
		float chunkZ = mChunks[chunkIndex].gridPos.y;
			
		powerup.transform.position = new Vector3(chunkX * mGridSize + scaledRow * subGridWidth, 0, chunkZ * mGridSize + offsetCol * subGridWidth);

		if(Debug.isDebugBuild && bDrawDebugBuildingFootprints) {
			// an offset that shifts our footprint indicator off CPU intensive grid lines
			var subGridHalfWidth = subGridWidth * 0.5f;
			for(int i = 0; i < mPowerupSpawnFootprint.Length; ++i) {
				// chunk origin + offsetted + subgrid index
				// offset the input powerup spawn footprint so that we don't build a debug mesh right on grid lines ( CPU Intensive! )
				float drawXPos = (chunkX * mGridSize) + ((scaledRow + mPowerupSpawnFootprint[i].row) * subGridWidth) - subGridHalfWidth;
				float drawZPos = (chunkZ * mGridSize) + ((offsetCol + mPowerupSpawnFootprint[i].col) * subGridWidth) - subGridHalfWidth;					
				PlaceBuildingDebugFootprint(-1, -1, new Vector3(drawXPos, 2, drawZPos));
			}
		}
	}	
	
	public bool CheckBuildingFootprintForSpace(byte[] existingFootprint, int rootRow, int rootCol, GridPoint[] spacesToCheck) {

		int numSpacesToCheck = spacesToCheck.Length;
		for(int i = 0; i < numSpacesToCheck; ++i) {
			
			int checkRow = spacesToCheck[i].row + rootRow;
			int checkCol = spacesToCheck[i].col + rootCol;
			
			// A footprint that runs off the chunk counts as blocked rather than clipped.
			if(checkRow < 0 || checkRow >= mChunkRows || checkCol < 0 || checkCol >= mChunkCols)
				return false; // off the footprint, absolutely no space for us
	
			int index = checkRow * mChunkCols + checkCol;
			
			if(existingFootprint[index] != 0) {
				return false; // theres already a building there, we should abort
			}
		}
		
		return true; // no building in any of the spaces to check.
	}
	
	public static void PlaceBuildingFootprint(byte[] footprintSpaces, int rootRow, int rootCol, GridPoint[] spacesToPlace, byte valueToSet = 1) {
		
		int numSpacesToPlace = spacesToPlace.Length;
		
		for(int i = 0; i < numSpacesToPlace; ++i) {
			
			int placeRow = spacesToPlace[i].row + rootRow;
			int placeCol = spacesToPlace[i].col + rootCol;
			
			// No bounds check; callers must check space first with CheckBuildingFootprintForSpace
			// or pass points known to fit.
			int index = placeRow * WorldSpawnManager.mChunkSubgridSubdivisions + placeCol;
			
			footprintSpaces[index] = valueToSet;
		}
	}
	
	public void SpawnRow(float gridX, float gridY, int row, WorldStage stage, int chunkIndex) {		
		SpawnRowFromPattern(gridX, gridY, row, stage, chunkIndex);
	}
	
	IEnumerator ManageObjectCollision(GameObject building) {
		
		float maxPlayerSpeed = mPlayer.AbsoluteMaxSpeed();
		Vector3 buildingPos = building.transform.position;
		// Stored as (z, x) to match the swapped axes of mPotentialCollisionRect.
		Vector2 BuildingPos2D = new Vector2(buildingPos.z, buildingPos.x);
		
		while(building) {
			
			float playerX = mPlayer.transform.position.x;
			
			// calculate time to collide with player
			float timeToPlayer = Mathf.Max(0, (buildingPos.x - playerX - MAX_BUILDING_SIZE)/maxPlayerSpeed - 0.1f);
			
			if(timeToPlayer > 0) {
				yield return new WaitForSeconds(timeToPlayer);
			} else
				yield return new WaitForFixedUpdate();

			// The building may have been destroyed by stage cleanup while this coroutine waited.
			if(!building)
				break;
			
			// grab new player x position (in frames where theres a time delay
			playerX = mPlayer.transform.position.x;	
			
			
			// Once the player is more than MAX_BUILDING_SIZE past the building it can no longer be
			// hit, so the collider is turned off and the coroutine ends.
			if (playerX - buildingPos.x > MAX_BUILDING_SIZE) {
				// on collision, turn off collider
				building.collider.enabled = false;
				break;
			}
			
			// buildings can never spawn before the player, so if the buildings colliderbox is inside our square aura
			// switch it on if it isn't ready
			if (!building.collider.enabled && mPotentialCollisionRect.Contains(BuildingPos2D)) {
				building.collider.enabled = true;

				// The speed check above 1 keeps the division below away from zero and negative
				// speeds.
				if(mWhooshSoundPrefabObj && mPlayer.mDesiredVelocity.x > 1) {
					// Time until the player reaches the building at the current forward speed,
					// used to time the whoosh so it plays about 0.1 s before the pass.
					timeToPlayer = Mathf.Max(0, buildingPos.x - mPlayer.transform.position.x)/mPlayer.mDesiredVelocity.x;

					var woosh = GameObject.Instantiate(mWhooshSoundPrefabObj, building.transform.position, Quaternion.identity) as GameObject;
					StartCoroutine(DoWhizby(woosh, timeToPlayer));
				}
					
				// check back in a little bit since this turns off again once it passes the player + the building
				// size.
				// this could be more efficient if we just looped while its beyond the player.
				yield return new WaitForSeconds(0.5f);
			}
		}
	}
	
	IEnumerator DoWhizby(GameObject whizbyObj, float timeToPass) {
		float whizByLeadIn = 0.1f;
		yield return new WaitForSeconds(Mathf.Max(0, timeToPass - whizByLeadIn));
		
		whizbyObj.audio.Play();
		yield return new WaitForSeconds(0.75f);
		
		GameObject.Destroy(whizbyObj);
	}
	
	IEnumerator DeleteWhenPlayerPasses(GameObject obj, float passDistance) {
		while(mPlayer.transform.position.x - obj.transform.position.x < passDistance) {
			yield return new WaitForSeconds(0.1f);
		}

		GameObject.Destroy(obj);
	}
	
	int GetRandomPatternIndex() {
		float desiredPatternValue = UnityEngine.Random.Range(0.0f, 1.0f);
		float currentWeight = 0.0f;
		int patternIndex = 0;
		foreach(PatternSelection patt in stageCaches[stageCacheIndex].mStageSpawnPatterns) {
			currentWeight += patt.patternWeight;
			// Cumulative weight walk: with weights 0.25 each and a roll of 0.6, the running sum
			// passes 0.6 at the third entry, so index 2 is returned. If the weights sum to 1 or
			// less and the roll is not reached, the index ends at Count, which SpawnChunk rejects
			// as out of range.
			if(currentWeight > desiredPatternValue)
				break;
			++patternIndex;
		}
		
		return patternIndex;
	}
	
	IEnumerator SpawnChunkRowsOverTime(float gridX, float gridY, WorldStage stage, int chunkIndex) {

		int numRows = WorldSpawnManager.mChunkSubgridSubdivisions;
		
		// two rows at a time
		for(int i = 0; i < numRows; i += 2) {
			float rowStartX = gridX * mGridSize + i * (subGridWidth);
			
			// don't spawn rows too close to the camera.
			while(rowStartX - Camera.main.transform.position.x > mBuildingSpawnDistance)
				yield return new WaitForEndOfFrame();
			
			SpawnRow(gridX, gridY, i, stage, chunkIndex);
			SpawnRow(gridX, gridY, i + 1, stage, chunkIndex);
		}
	}
	
	public GameObject SpawnChunk(float gridX, float gridY, int stageNum) 
	{
		// cache this for less func calls, seems like a good thing to do
		int currentPlayerGridX = (int)mPlayerGridPos.x;
		int openSpaceToSpawn = -1;
		
		for(int i = 0; i < NUM_CHUNKS; ++i) {
			// The last free slot found wins; a slot is free when its ground object has been
			// destroyed by CleanupChunks.
			if(mChunks[i].obj == null)
				openSpaceToSpawn = i;
			
			// A chunk already present at this grid position means nothing is spawned; returning
			// null here stops duplicates when SpawnChunks runs again for the same cell.
			if(mChunks[i].obj && mChunks[i].gridPos.x == gridX && mChunks[i].gridPos.y == gridY) {
				return null;
			}
		}
		
		if(mGroundPrefab && openSpaceToSpawn != -1){
			
			// clears the building footprint of the chunk
			for(int i = 0, len = mChunks[openSpaceToSpawn].chunkSpawnedBits.Length; i < len; ++i) {
				mChunks[openSpaceToSpawn].chunkSpawnedBits[i] = 0;
			}
						
			GameObject obj = (GameObject)GameObject.Instantiate(mGroundPrefab, new Vector3(gridX * mGridSize, 0, gridY * mGridSize), Quaternion.identity);

			SpawnedChunk chunk = mChunks[openSpaceToSpawn];
			chunk.obj = obj;
			// bad because floating point inaccuracy
			chunk.gridPos.Set(gridX, gridY);

			chunk.mSourceStage = stageNum;
			
			WorldStage stage = stageCaches[stageCacheIndex];
	
			int patternIndex = GetRandomPatternIndex();
			
			if(patternIndex < 0 || patternIndex >= stage.mStageSpawnPatterns.Count) {
				Debug.LogError("Random chosen pattern was out of range! " + patternIndex);
				return null;
			}
			
			chunk.mPatternIdx = stage.mStageSpawnPatterns[patternIndex].patternIdx;
			
			// check to see if this is a grid space towards the near edge of our gridspawner.
			int currentProgress = GetStageGridProgress();
			int gridDiffToPlayer = (int)(gridX - currentPlayerGridX);
		
			bool spawnBuildings = false;

			// Buildings are only spawned while more than two grid steps remain in the stage and
			// the chunk lies at or beyond the stage's starting progress, so the gap between stages
			// stays empty.
			if(currentStageGridRemaining > 2 && (currentProgress + gridDiffToPlayer >= 0)) {
				spawnBuildings = true;
			}
						
			if(spawnBuildings) {
				
				// what if... in the some point of this spawn of 10 blocks,
				// we have to share the stage with the next?
				// we have to prevent the excess stage from deleting the blocks,
				// since this needs them... urgh.
				// the number of blocks we want to spawn should proabbly also
				// be part of the stage caching..
				
				stage = stageCaches[stageCacheIndex];
				
				// Chunks can request buildings before the delayed pre-spawn coroutine finished;
				// this falls back to a non-delayed pre-spawn so the pool has buildings.
				if(!stage.IsPreSpawned()) {
					Debug.LogError("AdvanceStage called before spawning finished" );
					
					int totalBuildings = stage.TotalNeededBuildingCount();
					Debug.Log("Building prespawn still needed " + (totalBuildings - stage.mNumSpawnedBuildings) + " Buildings out of " + totalBuildings);
					
					PreSpawnBuildingsForStage(currentStage, false);
				}
				
				// Fun fact: In development builds, this is where the game will choke whilst initialization code catches up. It'll always
				// catch up, but its frustrating waiting on it for 20-30 seconds whilst building stuff up. Fun!
				StartCoroutine(SpawnChunkRowsOverTime(gridX, gridY, stage, openSpaceToSpawn));
			}
			
			return obj;
		}
		
		return null;
	}
	
	// cloud things
	
	// given a plane shadow, set the camera and plane transform
	public void SetupShadowComponent(PlaneShadow sh, Renderer mesh = null) {
		// Plane shadows are enabled only at shader level 30 and above; below that the component is
		// turned off.
		if(ShaderModel >= 30) {
			sh.cam = Camera.main;
			sh.theLight = mSunPivot.mSunLight;
			sh.plane = mShadowPlaneObj.transform;
			if(mesh)
				sh.objToProjectRenderer = mesh;
		} else {
			sh.enabled = false;
		}
	}
	
	IEnumerator BlendInCloud(GameObject cloud) {
		cloud.renderer.material = mCloudBlendInMat;
		float blendTime = 2.0f;
		float blendLeft = blendTime;
		Color startColor = RenderSettings.fogColor * 0.95f;
		
		// we need a copy of the shared material we're blending, otherwise both fade
		// together.
		cloud.renderer.material = UnityEngine.Object.Instantiate(cloud.renderer.material) as Material;
		Material mat = cloud.renderer.material;
		
		while(blendLeft > 0) {
			blendLeft = Mathf.Max(0, blendLeft - Time.deltaTime);
			mat.color = Color.Lerp(startColor, mCloudColor, ((blendTime - blendLeft)/blendTime));
			yield return new WaitForEndOfFrame();
		}
		
		// since our blend material was copied, switch it back to the non copy
		// after lerping it to this colour.
		if(cloud) {
			// After the fade the cloud returns to the shared material, so the copy is only used
			// while blending.
			cloud.renderer.material = mCloudMaterial;
		}
		Destroy(mat);
	}
	
	byte[] GetChunkSpawnFootprint(int chunkIndex) {
		return mSpawnPatterns.mPatterns[mChunks[chunkIndex].mPatternIdx].mSpawnFootprint;
	}
	
	void UpdatePowerupSpawn() {

		if(mChunks == null)
			return;

		if(GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
			return;
		
		if(DistanceSincePowerupSpawn > mPowerupDistanceFrequency) {
			DistanceSincePowerupSpawn = 0f;

			int prefabIndex;
			GameObject powerup = GetRandomPowerup(mPlayer.Stage(), out prefabIndex);

			if(powerup) {
				Vector3 potentialPowerupPos = new Vector3(mPlayer.transform.position.x + mPowerupSpawnDistance, 0, mPlayer.transform.position.z + UnityEngine.Random.Range(-mPowerupSpawnDistance*0.25f, mPowerupSpawnDistance*0.25f));
				
				// find chunk and grid position on chunk of that chunk, where mPotentialPosition falls				
				bool bSpawnedPowerup = false;
				
				Vector2 potentialGridCell;
				int potentialChunkIdx;
				if(GetPositionGridPointAndChunk(potentialPowerupPos, out potentialGridCell, out potentialChunkIdx)) {
					GridPoint targetPoint = new GridPoint(0, 0);
					
					// use the chunk index to get the position within its subgrid origin
					if(GetNearestSubgridIndexWithinChunk(potentialChunkIdx, potentialPowerupPos, out targetPoint)) {
						Vector3 playPosFromSubgrid = new Vector3(mChunks[potentialChunkIdx].gridPos.x *mGridSize + targetPoint.row * subGridWidth,
																0,
																mChunks[potentialChunkIdx].gridPos.y *mGridSize + targetPoint.col *subGridWidth);
		
						Powerup pwrUp = powerup.GetComponent<Powerup>();

						// special boosts like rotation boosts dont use the picking spawn algo below.
						if(pwrUp != null && pwrUp.DoSpecialSpawn(playPosFromSubgrid)) {
							bSpawnedPowerup = true;
						} else {
							// try to place where I want
							while(!bSpawnedPowerup && targetPoint.row < WorldSpawnManager.mChunkSubgridSubdivisions) {
								int columnSwaps = 0;
								bSpawnedPowerup = true;
								
								// move along the root point of our footprint check
								while(columnSwaps < WorldSpawnManager.mChunkSubgridSubdivisions && !CheckBuildingFootprintForSpace(GetChunkSpawnFootprint(potentialChunkIdx), targetPoint.row, targetPoint.col, mPowerupSpawnFootprint) ) {
									columnSwaps++;
									targetPoint.col = (targetPoint.col + 1)%mChunkCols;
									bSpawnedPowerup = false;
								}
								
								targetPoint.row++;
							}
							
							if(bSpawnedPowerup) {
								PlacePowerupInChunk(powerup, potentialChunkIdx, targetPoint);
								// Records where this type was last spawned for its
								// minimum-distance check.
								mPerPowerupTypeDistanceSpawned[mPowerupPrefabs[PowerupPrefabIndices[prefabIndex]].Prefab] = mPlayer.Distance();
							}
						}
					}
				}
				
                if(powerup && bSpawnedPowerup) {
					mSpawnedPowerups.Enqueue(powerup);

                } else if(!bSpawnedPowerup) {
					// didn't spawn, destroy powerup
					UnityEngine.Object.Destroy(powerup);
				}
			}
			
			
			// delete powerups beyond the player
			if(mSpawnedPowerups.Count > 0) {
				// cast queue peek to our object type
				GameObject peek = (GameObject)mSpawnedPowerups.Peek();
				
				if(peek != null) {
					// Only the oldest powerup is checked each time, so at most one is removed per
					// spawn.
					if(peek.transform.position.x < mPlayer.transform.position.x - 200) {	
						// delete
						mSpawnedPowerups.Dequeue();
						UnityEngine.Object.Destroy(peek);
					}
				}
			}
		}
	}
	
	void UpdateClouds () {
		
		float cloudSpawnDistance = 400;
		float curRotationPct = GameState.Instance().GetRotationPct();
		
		if(DistanceSinceCloudSpawn > cloudSpawnDistance && mSpawnCloudsThisRound && curRotationPct < .6) {
			
			DistanceSinceCloudSpawn = 0f;
			
			float height = UnityEngine.Random.Range(250, 1000);
			float scale = UnityEngine.Random.Range(3f, 5f);
			
			GameObject prefab = mCloudPrefabs[UnityEngine.Random.Range(0, mCloudPrefabs.Length)];
			
			float cloudXPos = mPlayer.transform.position.x + 16000;
			float cloudZPos = mPlayer.transform.position.z + UnityEngine.Random.Range(-16000, 16000);
			
			Vector3 pos = new Vector3(cloudXPos, height, cloudZPos);
			GameObject cloudObj = (GameObject)GameObject.Instantiate(prefab, pos, prefab.transform.rotation);
			
			cloudObj.transform.localScale = new Vector3(scale, scale, scale);
			
			mClouds.Enqueue(cloudObj);
			PlaneShadow sh = cloudObj.GetComponent<PlaneShadow>();
			if(sh && sh.enabled) { 
				SetupShadowComponent(sh);
			}
			
			StartCoroutine(BlendInCloud(cloudObj));
			
			GameObject peek = (GameObject)mClouds.Peek();
			
			// Only the oldest cloud is checked, and only when a new one is spawned.
			if(peek.transform.position.x < mPlayer.transform.position.x) {	
				mClouds.Dequeue();
				UnityEngine.Object.Destroy(peek);
			}
		}
	}
	
	// Buildings
	
	// this is the only building spawn method that should call the Object.Instantiate function
	// all other code should call the RecylceBuildingS functions.
	GameObject SpawnNewBuilding(int classIdx, int styleIdx) {
		float randRotation;
		int numRotationChoices = BuildingClasses[classIdx].BuildingStyles[styleIdx].mAllowedRotations.Length;
		if(numRotationChoices > 0) {
			randRotation = BuildingClasses[classIdx].BuildingStyles[styleIdx].mAllowedRotations[UnityEngine.Random.Range(0, numRotationChoices)];
		} else {
			randRotation = UnityEngine.Random.Range(0, 360); // random y rotation since there isn't a specified set of rotations
		}
		
		GameObject prefab = BuildingClasses[classIdx].BuildingStyles[styleIdx].Prefab;
		GameObject building = (GameObject)(GameObject.Instantiate(prefab, RECYCLE_LOC, prefab.transform.rotation * Quaternion.Euler(0, 0, randRotation)) as GameObject);
		// defer until ready to play, since our game state is setting mSpawnInEditor to false for game loops
		building.collider.enabled = false;
		return building;
	}	
	
	void RecylceBuildingIntoBucket(GameObject building, int classIdx, int styleIdx) {
		building.collider.enabled = false;
		building.renderer.enabled = false;
		// Buildings parked in a bucket have collider and renderer off; GetBuildingFromBucket only
		// re-enables the renderer, leaving the collider to ManageObjectCollision.
		mBuildingPoolBuckets[classIdx, styleIdx].mPool.Push(building);
	}
	
	public GameObject GetBuildingFromBucket(int classIdx, int styleIdx) {
		
		// no cached 
		if(mBuildingPoolBuckets[classIdx, styleIdx].mPool.Count == 0) {
			return SpawnNewBuilding(classIdx, styleIdx);
		}

		GameObject building = mBuildingPoolBuckets[classIdx, styleIdx].mPool.Pop();
		// Pooled buildings are stored with renderer disabled, so re-enabling here is what makes a
		// recycled building visible again; the collider stays off until ManageObjectCollision
		// turns it on near the player.
		building.renderer.enabled = true;
		return building;
	}
	
	void PlaceBuildingDebugFootprint(int classIdx, int styleIdx, Vector3 pos) {
		GameObject spawnedObj;
		int maxNumBuildings = NUM_CHUNKS * mMaxBuildingsPerChunk;
		
		// Once the cap is reached the oldest debug marker is moved instead of creating a new one.
		if(mFootprintObjs.Count >= maxNumBuildings) {
			spawnedObj = (GameObject)mFootprintObjs.Dequeue();
		} else {
			spawnedObj = GameObject.Instantiate(mFootprintDebugPrefab) as GameObject;
		}
		
		mFootprintObjs.Enqueue(spawnedObj);
		
		spawnedObj.transform.position = pos;
	}

		
	public static ChunkSpawnPattern GetNewSpawnPattern() {
		return new ChunkSpawnPattern() { mSpawnBits = new Byte[ChunkSpawnPattern.SPAWNPATTERN_COUNT],
								  mClassCounts = new byte[mNumBuildingClasses]
		};
	}

	void GenerateRandomSpawnPattern(SpawnPatternCollection patterns, int numBuildings, int patternIndex, int[] allowedClasses, float difficulty) {
		// create with building info
		var pattern = GetNewSpawnPattern();
		pattern.mSpawnBits = new Byte[ChunkSpawnPattern.SPAWNPATTERN_COUNT];
		pattern.mClassCounts = new byte[mNumBuildingClasses];
		
		// Building spawning bits should be byte[WIDTH * HEIGHT], where a 1 at index (x,y) = row * WIDTH + col, represents a spawned building.
		// any positive occurrence greater than 1 represents a footprint. the footprint building that doesn't equal 1 will span the footprint
		// area covered by a 1.
				
		var chunkSpawnBits = pattern.mSpawnBits;
	
		// spawn numbuildings buildings. Need to add up randomness... alg:
		// pick a random index for x,y that's positive
		// pick a random building to place, add it to a list of choices to rando for next time
		// check if there are any buildings in the block... expand footprint size?
		// spawn building
		
		// total number of allowed buildings. This prevents skew which could occur if two types of different frequencies
		// are allowed visibility ( e.g. 20 frequency vs 1 frequency, the 20 frequency piece will spawn way more often)
		int numClassesAsSpawnedEntries = 0;
		for(int i = 0; i < allowedClasses.Length; ++i) {
			// Indexed by position in allowedClasses, which GenerateRandomSpawnPatterns fills with
			// 0..n, so position and class index agree.
			numClassesAsSpawnedEntries += BuildingClasses[i].Frequency;
		}
		
		int[] classChoices = new int[numClassesAsSpawnedEntries];
		int classChoiceIndex = 0;

		// classes with a higher frequency show multiple times in our list of potentially occupied types.
		for(int i = 0; i < allowedClasses.Length; ++i) {
			int classFreq = BuildingClasses[i].Frequency;
			
			for(int j = 0; j < classFreq; ++j) {
				classChoices[classChoiceIndex++] = i;
			}
		}
		
		for (int n = 0; n < numBuildings; ++n) {
			
			// we need n classes entires to prevent skew
			byte classChoice = (byte)(classChoices[UnityEngine.Random.Range(0, classChoices.Length)]);
			
			pattern.mClassCounts[classChoice]++;
		
			int checkCol = UnityEngine.Random.Range(0, mChunkCols);
			int checkRow = UnityEngine.Random.Range(0, mChunkRows);

			// all styles share the base style spaces to check
			GridPoint[] spaceToCheck = BuildingClasses[classChoice].BuildingStyles[0].mSpacesToOccupy;
			
			// try to find a space that's free for this footprint, moving right along bounds.
			int moveCount = 0;
			// Shifts right with wraparound along one row; after mChunkCols tries with no free
			// space the building is skipped.
			while(!CheckBuildingFootprintForSpace(pattern.mSpawnFootprint, checkRow, checkCol, spaceToCheck) && moveCount < mChunkCols) {
				checkCol = (checkCol + 1) % mChunkCols;
				++moveCount;
			}
			
			// found a spot where we can spawn this
			if(moveCount < mChunkCols) {
				
            
                int checkIdx = checkRow*mChunkCols + checkCol;
				
				// increment by 1 so that a 0 byte value can represent no building spawned, and a 1 can mean
				// a 0 value building spawned.
				chunkSpawnBits[checkIdx] = (Byte)(classChoice + 1);
				PlaceBuildingFootprint(pattern.mSpawnFootprint, checkRow, checkCol, spaceToCheck);
			}
		}
		
		pattern.mDifficulty = difficulty;
		
		patterns.mPatterns[patternIndex] = pattern;
	}

    public void SetSpawnPattern(ChunkSpawnPattern p, int index) {
        mSpawnPatterns.mPatterns[index] = p;
    }

    public void SetSpawnPatternCollection(SpawnPatternCollection collection) {
        mSpawnPatterns = collection;
    }
    public SpawnPatternCollection GetSpawnPatternCollection() {
        return mSpawnPatterns;
    }

    public ChunkSpawnPattern GetSpawnPattern(int index) {
        return mSpawnPatterns.mPatterns[index];
    }

	// fallback when no world def can be loaded
	public void GenerateRandomSpawnPatterns(SpawnPatternCollection patterns, int numPatterns) {
		int numSpawnPatterns = numPatterns;
		int numBuildingsAtStart = mStartBuildingsPerChunk;
		patterns.mPatterns = new ChunkSpawnPattern[numSpawnPatterns];
		
		//pick a random index, then get a buildling type for it, such that the min building difficulty for that type is > the threshold
		for(int i = 0; i < numSpawnPatterns; ++i) {
			// Example: start 0.8 and step 0.1 give pattern 5 a difficulty of 0.8 * 1.5 = 1.2.
			float patternDifficulty = mPatternStartDifficulty * (1 + i * mDifficultyIncreasePerPattern);
			// determine which building types we should include at this difficulty
			int maxBuildingClassType = -1;
			for(int l = 0; l < mNumBuildingClasses; ++l) {
				// Relies on BuildingClasses being ordered by rising MinDifficulty, stopping at the
				// first class that is too hard.
				if(BuildingClasses[l].MinDifficulty > patternDifficulty)
					break;

				maxBuildingClassType = l;
			}
			
			int[] pickedClasses = new int[maxBuildingClassType + 1];
			// just copy in indices, since this only changes per stage
			for(int k = 0; k <= maxBuildingClassType; ++k) {
				pickedClasses[k] = k;
			}
			
			int numBuildings = Mathf.Min(mMaxBuildingsPerChunk, (int)(numBuildingsAtStart * patternDifficulty));
			GenerateRandomSpawnPattern(patterns, numBuildings, i, pickedClasses, patternDifficulty);
		}
	}	

	IEnumerator PreSpawnBuildingBuckets(bool delayed = true) {
		
		
		WorldStage stage = stageCaches[stageCacheIndex];
		int numClasses = BuildingClasses.Length;
		int styleIdx = stage.mStageStyleIndex;

		byte[] maxClassCounts = new byte[numClasses];
		foreach(var pattern in mSpawnPatterns.mPatterns) {
			for(int i = 0; i < pattern.mClassCounts.Length; ++i) {
				if(pattern.mClassCounts[i] > maxClassCounts[i])
					maxClassCounts[i] = pattern.mClassCounts[i];
			}
		}
		
		for(int classIdx = 0; classIdx < numClasses; ++classIdx) {
			
			// Each bucket holds enough buildings for the largest per-class count in any pattern,
			// times the chunk count, so no chunk runs short.
			int numToSpawn = maxClassCounts[classIdx] * WorldSpawnManager.NUM_CHUNKS;
			
			BuildingPool bucket = mBuildingPoolBuckets[classIdx, styleIdx];
			
			while(bucket.mPool.Count < numToSpawn) {
				
				// find min between number needed and 5, so we can space out spawn load
				// save us on that 100ms frame duration caused by 25 buildings spawning at once (LOL)
				
				for(int i = 0; i < 5 && bucket.mPool.Count < numToSpawn; ++i) { // spawn up to 5
					
					GameObject building = SpawnNewBuilding(classIdx, styleIdx);
					RecylceBuildingIntoBucket(building, classIdx, styleIdx);
				}
				
				if(delayed)
					yield return new WaitForEndOfFrame();
			}
		}
		
		// Set only after all buckets are full; SpawnChunk checks it before drawing buildings.
		stage.bPreSpawned = true;
		
		yield return null;
	}
	
	public void SpawnRowFromPattern(float gridX, float gridY, int row, WorldStage stage, int chunkIndex) {
		
		var widthOfSubGridInt = mChunkSubgridSubdivisions;
		int elementIdxRowStart = widthOfSubGridInt * row;
		int lastRowElementIdx = elementIdxRowStart + widthOfSubGridInt;
		
		// whats the chunk we're using, average with shoot straignt out if theres a nonzero index greater than 1.
		ChunkSpawnPattern pattern = mSpawnPatterns.mPatterns[mChunks[chunkIndex].mPatternIdx];
		
		var patternBits = pattern.mSpawnBits;
		
		var styleIndex = stage.mStageStyleIndex;
		
		for(int i = elementIdxRowStart; i < lastRowElementIdx; ++i) {
			// chunk pattern value is a byte
			int patternValue = patternBits[i] - 1;
			
			if(patternValue >= 0) {
				GameObject building = GetBuildingFromBucket(patternValue, styleIndex);
				
				// each row ticks up the i index
				int colVal = i - elementIdxRowStart;		
				
				float buildingXPos = gridX * mGridSize + row * subGridWidth;
				float buildingZPos = gridY * mGridSize + colVal * subGridWidth;
			
				// debug mesh
				if(Debug.isDebugBuild && bDrawDebugBuildingFootprints) {
					// draw footprint at not offset location


					PlaceBuildingDebugFootprint(patternValue, styleIndex, new Vector3(buildingXPos - subGridWidth * 0.5f, 0, buildingZPos - subGridWidth * 0.5f));
				}
				building.transform.position = new Vector3(buildingXPos, 0, buildingZPos);
				
				StartCoroutine(ManageObjectCollision(building));

				// Buildings are recorded per chunk and per class so CleanupChunks can return them
				// to the shared buckets when the chunk is dropped.
				mChunks[chunkIndex].mBuildingPools[patternValue].mPool.Push(building);
			}
		}
	}	
}
