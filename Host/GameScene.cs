// Stands in for the game's scene and prefabs as Unity would load them: no scene file is read, the objects
// the scripts reference are made here in code, with their inspector fields, blank placeholder textures and
// clips, and a skin holding the styles the HUD names. BuildEventEditor plays the Unity editor's part for
// GameEventEditor: it creates it, runs OnEnable, calls OnDrawGUI every frame and offers New, Load and Save.
using System.Collections.Generic;
using UnityEngine;

public static class GameScene
{
	/// <summary>
	/// Side length of one world chunk. It sets the spawn manager's grid and the ground chunk's
	/// size, and dividing it by the chunk subdivision count gives the footprint cell size.
	/// </summary>
	const float GridSize = 1280f;

	/// <summary>
	/// Builds the playing scene in this order: sky, light, horizon, physics, ground, camera, start
	/// point, the ObtaNo object, then GameState, whose spawn manager prefab carries the player,
	/// sun, pickups, buildings, clouds and ground chunks.
	/// </summary>
	public static void Build()
	{
		// sky and sun
		RenderSettings.skybox = Mat("Skybox", Color.white);
		RenderSettings.fog = true;

		GameObject sunlight = new GameObject("Sunlight");
		sunlight.tag = "sunlight";
		sunlight.AddComponent<Light>().intensity = 1f;
		// Pitched 50 degrees down and yawed 90 degrees, so the light shines down and along +x, the
		// way the craft faces at the start point.
		sunlight.transform.rotation = Quaternion.Euler(50f, 90f, 0f);

		GameObject horizonRoot = new GameObject("HorizonObjRoot");
		// The horizon stands 8000 units out along +x, ahead of a craft that starts facing +x. Its
		// two planes are children of this root, so moving the root moves both.
		horizonRoot.transform.position = new Vector3(8000f, 0f, 0f);
		// A thin wall 600 tall and 20000 wide along z, centred 300 up so its lower edge meets y 0.
		GameObject horizon = Child(horizonRoot, "Horizon", new Vector3(0f, 300f, 0f), new Vector3(1f, 600f, 20000f));
		horizon.AddComponent<MeshRenderer>().material = Mat("Horizon", Color.white);
		// Same size as the horizon but 10 units nearer the start along x, so from the craft the
		// glow stands in front of it.
		GameObject sunsetGlow = Child(horizonRoot, "SunsetGlow", new Vector3(-10f, 300f, 0f), new Vector3(1f, 600f, 20000f));
		sunsetGlow.AddComponent<MeshRenderer>().material = Mat("SunsetGlow", Color.white);

		// the project's physics setting: a jump (Player.mPowerupJumpImpulse 100) lasts two seconds
		Physics.gravity = new Vector3(0f, -100f, 0f);

		// the ground the craft rests on before any chunk is spawned (it stops short of the world
		// editor's grid at x = -10000); deep, so that a landing craft is pushed back up
		GameObject ground = new GameObject("Ground");
		// Scaled a million wide and centred at x 498000, the ground spans x from -2000 to 998000.
		// It is 1000 deep and centred at -500, so its top lies at y 0.
		ground.transform.position = new Vector3(498000f, -500f, 0f);
		ground.transform.localScale = new Vector3(1000000f, 1000f, 1000000f);
		ground.AddComponent<Collider>();

		// main camera
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		cam.AddComponent<_CameraShake>();
		// Before the craft exists, the camera looks at the start point from 30 units out along +x,
		// 6 up and 15 back in z, aimed just above the spawn height.
		cam.transform.position = new Vector3(30f, 6f, -15f);
		cam.transform.LookAt(new Vector3(0f, 1f, 0f));

		GameObject startPoint = new GameObject("PlayerStartPoint");
		// Half a unit above the ground top, and yawed 90 degrees so local forward points along +x.
		startPoint.transform.position = new Vector3(0f, 0.5f, 0f);
		startPoint.transform.rotation = Quaternion.Euler(0f, 90f, 0f);

		BuildObtaNo();

		// The shared builder makes GameState and its asset library. The game's fields are set here
		// on the returned component, while the event editor path disables the same component
		// instead.
		GameState gameState = BuildGameState();
		gameState.mPlayerStartPoint = startPoint.transform;
		gameState.mMinSunAngle = 60f;
		gameState.mMaxSunAngle = 90f;
		gameState.mAudio_GameOver = Clip("mAudio_GameOver", 30f);
		// Handed over as an inactive prefab, so it does nothing until copied.
		gameState.mSpawnManagerPrefab = SpawnManagerPrefab();
	}

	// The editor edits with the scene open but not playing: GameState (disabled, so none of it runs)
	// is there for the editor's lookups in GameState.Instance().mAssetLibrary.
	public static void BuildEventEditor()
	{
		// Same builder as the game path, so the editor sees the same asset library; only the
		// enabled flag differs.
		BuildGameState().enabled = false;

		// CreateInstance runs the editor's OnEnable
		GameEventEditor editor = ScriptableObject.CreateInstance<GameEventEditor>();
		GameObject host = new GameObject("GameEventEditorHost");
		// The host keeps the editor reference and drives it from its OnGUI each frame.
		host.AddComponent<GameEventEditorHost>().editor = editor;
	}

	// the GameState object and the event asset library it refers to
	static GameState BuildGameState()
	{
		GameObject libraryObj = new GameObject("GameEventAssetLibrary");
		GameEventAssetLibrary library = libraryObj.AddComponent<GameEventAssetLibrary>();
		// GE_Shockwave's debug sphere
		GameObject unitSphere = Prefab("UnitSphere");
		unitSphere.AddComponent<MeshRenderer>().material = Mat("UnitSphere", Color.white);
		// A single spawnable with id UnitSphere. mAudioClips is set to an empty array rather than
		// left unset.
		library.mSpawnables = new SpawnableRef[] { new SpawnableRef() { id = "UnitSphere", prefab = unitSphere } };
		library.mAudioClips = new AudioRef[0];

		GameState gameState = new GameObject("GameState").AddComponent<GameState>();
		gameState.mAssetLibrary = library;
		return gameState;
	}

	// built inactive and then activated, so that its components wake with their fields set, as in a loaded scene
	static void BuildObtaNo()
	{
		GameObject obtaNo = new GameObject("ObtaNo");
		// Deactivated before any component is added, so each AddComponent below attaches without
		// waking it.
		obtaNo.SetActiveRecursively(false);
		BMConnection connection = obtaNo.AddComponent<BMConnection>();
		connection.bmLogo = Tex("bmLogo");
		connection.bmLogoWithDevice = Tex("bmLogoWithDevice");
		connection.bmLogoError = Tex("bmLogoError");
		connection.bmLogoWithConnection = Tex("bmLogoWithConnection");
		connection.bmLogoColor = Tex("bmLogoColor");
		connection.infoIcon = Tex("infoIcon");
		connection.errorIcon = Tex("errorIcon");
		connection.connectIcon = Tex("connectIcon");
		connection.disconnectIcon = Tex("disconnectIcon");
		connection.ApplicationName = "Solar Racer";

		// Fetched rather than added, so the object must already carry this component by this
		// point. The same holds for BMDevicesAvailable below.
		ObtaNoAuthenticationModule authentication = obtaNo.GetComponent<ObtaNoAuthenticationModule>();
		authentication.appID = "solar-racer";
		authentication.devKey = "solar-racer-dev";

		BMDevicesAvailable devices = obtaNo.GetComponent<BMDevicesAvailable>();
		devices.rowBackground = Tex("rowBackground");
		devices.trayBackground = Tex("trayBackground");
		devices.connectedIcon = Tex("connectedIcon");
		devices.disconnectedIcon = Tex("disconnectedIcon");
		devices.connectButton = Tex("connectButton");
		devices.disconnectButton = Tex("disconnectButton");
		devices.cancelButton = Tex("cancelButton");

		obtaNo.AddComponent<BMSlotDisplay>();

		BMAssets assets = obtaNo.AddComponent<BMAssets>();
		assets.FullScreenBG = Tex("FullScreenBG");
		assets.closeButton = Tex("closeButton");
		assets.errorBackground = Tex("errorBackground");
		assets.infoBackground = Tex("infoBackground");

		// Reactivation is the step that wakes every component on the object, now with its
		// textures, name and keys assigned.
		obtaNo.SetActiveRecursively(true);
	}

	static WorldSpawnManager SpawnManagerPrefab()
	{
		// The manager sits on an inactive prefab, so it does not run here; it is the template that
		// GameState receives.
		GameObject obj = Prefab("WorldSpawnManager");
		WorldSpawnManager manager = obj.AddComponent<WorldSpawnManager>();
		manager.mGridSize = GridSize;
		manager.mPostStageBuffer = 1;
		manager.mBuildingSpawnDistance = 2500f;
		manager.mStartBuildingsPerChunk = 20;
		manager.mMaxBuildingsPerChunk = 75;
		manager.mStartDifficulty = 1f;
		manager.mMaxDifficultySpread = 25f;
		manager.mDifficultyIncreasePerStage = 0.1f;
		manager.mPowerupSpawnDistance = 1000f;
		manager.mPowerupDistanceFrequency = 150f;
		manager.mDefaultStageTime = 30f;
		manager.mDefaultTimeBetweenStages = 5f;

		// Both cloud materials get the same light grey tint, but only mCloudMaterial is given to
		// the cloud prefabs.
		manager.mCloudMaterial = Mat("mCloudMaterial", new Color(0.9f, 0.9f, 0.9f, 1f));
		manager.mCloudBlendInMat = Mat("mCloudBlendInMat", new Color(0.9f, 0.9f, 0.9f, 1f));
		manager.mCloudPrefabs = new GameObject[] { Cloud("Cloud0", manager.mCloudMaterial), Cloud("Cloud1", manager.mCloudMaterial) };

		// Arguments are type, frequency, minimum stage and minimum distance between. Coins have
		// the highest frequency and no spacing. Pain is the only type held back to stage 1. No
		// rotation boost bonus is listed.
		manager.mPowerupPrefabs = new PowerupPrefabInfo[] {
			PowerupInfo(Powerup.PowerupType.PT_Coin, 10, 0, 0f),
			PowerupInfo(Powerup.PowerupType.PT_Boost, 3, 0, 500f),
			PowerupInfo(Powerup.PowerupType.PT_Jump, 3, 0, 500f),
			PowerupInfo(Powerup.PowerupType.PT_Pain, 2, 1, 500f),
		};

		GameObject whoosh = Prefab("Whoosh");
		// An AudioSource preloaded with a one-second silent clip.
		whoosh.AddComponent<AudioSource>().clip = Clip("Whoosh");
		manager.mWhooshSoundPrefabObj = whoosh;

		// four building classes (keys 1-4 of the world editor), each in three styles (three are picked per game)
		float[] heights = { 40f, 80f, 140f, 220f };
		float[] widths = { 16f, 18f, 36f, 56f };
		manager.BuildingClasses = new BuildingStyleCollection[heights.Length];
		for (int c = 0; c < heights.Length; ++c) {
			BuildingStyleCollection collection = new BuildingStyleCollection();
			// For classes 0 to 3, MinDifficulty runs 0.8, 1.1, 1.4, 1.7 and Frequency runs 4, 3,
			// 2, 1.
			collection.MinDifficulty = 0.8f + c * 0.3f;
			collection.Frequency = heights.Length - c;
			collection.BuildingStyles = new BuildingPrefabInfo[3];
			for (int s = 0; s < 3; ++s) {
				BuildingPrefabInfo info = new BuildingPrefabInfo();
				// Each style keeps the class width and adds a quarter of the base height per
				// style. Class 3 gives heights 220, 275 and 330, with names Building3_0 to
				// Building3_2.
				info.Prefab = Building("Building" + c + "_" + s, new Vector3(widths[c], heights[c] * (1f + 0.25f * s), widths[c]));
				// The footprint depends only on width, so the three styles of a class share one
				// shape.
				info.mSpacesToOccupy = Footprint(widths[c]);
				// the spawner turns buildings about z: half turns keep a box's extent
				info.mAllowedRotations = new int[] { 0, 180 };
				collection.BuildingStyles[s] = info;
			}
			manager.BuildingClasses[c] = collection;
		}

		GameObject groundChunk = Prefab("GroundChunk");
		// Centred half a grid in on x and z, the plane covers the chunk from its local origin out
		// to 1280 on both axes, with its top at y 0 like the starting ground.
		GameObject groundPlane = Child(groundChunk, "GroundPlane", new Vector3(GridSize / 2f, -500f, GridSize / 2f), new Vector3(GridSize, 1000f, GridSize));
		groundPlane.AddComponent<Collider>();
		groundPlane.AddComponent<MeshRenderer>().material = Mat("Ground", Color.gray);
		manager.mGroundPrefab = groundChunk;

		manager.mPlayerPrefab = PlayerPrefab();
		manager.SunPivotPrefab = SunPivotPrefab();
		return manager;
	}

	// grid cells a building of this width covers, rooted in its own cell (one cell is 20 units)
	static GridPoint[] Footprint(float width)
	{
		// A cell is the grid size over the chunk subdivision count, and the width is rounded up to
		// whole cells. Widths 16 and 18 give one cell, 36 gives two (1.8), and 56 gives three
		// (2.8).
		int cells = Mathf.CeilToInt(width / (GridSize / WorldSpawnManager.mChunkSubgridSubdivisions));
		List<GridPoint> points = new List<GridPoint>();
		for (int row = 0; row < cells; ++row) {
			for (int col = 0; col < cells; ++col) {
				// Offsets start at minus half the count, using integer division. Three cells give
				// -1, 0, 1, a 3 by 3 block around the root. Two cells give -1, 0, so the block
				// leans towards negative offsets. One cell gives only (0, 0).
				points.Add(new GridPoint(row - cells / 2, col - cells / 2));
			}
		}
		return points.ToArray();
	}

	static GameObject Building(string name, Vector3 size)
	{
		GameObject building = Prefab(name);
		building.tag = "buildings";
		building.transform.localScale = size;
		building.AddComponent<Collider>();
		building.AddComponent<MeshRenderer>().material = Mat(name, Color.white);
		return building;
	}

	static GameObject Cloud(string name, Material material)
	{
		GameObject cloud = Prefab(name);
		// Assigned through sharedMaterial, so every cloud uses the one material object passed in,
		// and a change to it shows on all clouds.
		cloud.AddComponent<MeshRenderer>().sharedMaterial = material;
		cloud.AddComponent<PlaneShadow>();
		// the spawner scales a cloud 3 to 5 times: its body is 300 to 500 wide
		Child(cloud, "CloudBody", Vector3.zero, new Vector3(100f, 12f, 100f)).AddComponent<Collider>();
		return cloud;
	}

	static PowerupPrefabInfo PowerupInfo(Powerup.PowerupType type, int frequency, int minStage, float minDistanceBetween)
	{
		// The object, its material and its touch clip are named from the enum value, for example
		// PT_Coin and Touch_PT_Coin.
		GameObject obj = Prefab(type.ToString());
		obj.transform.localScale = new Vector3(8f, 8f, 8f);
		// Gives the pickup the collider that its Powerup.OnTriggerEnter handler depends on.
		obj.AddComponent<CapsuleCollider>();
		obj.AddComponent<MeshRenderer>().material = Mat(type.ToString(), Color.white);
		Powerup powerup = obj.AddComponent<Powerup>();
		powerup.mType = type;
		powerup.mTouchSound = Clip("Touch_" + type);

		PowerupPrefabInfo info = new PowerupPrefabInfo();
		info.Prefab = obj;
		info.mFrequency = frequency;
		info.mMinStage = minStage;
		info.mRequiredItemUnlock = ItemID.ITEM_NONE;
		info.mMinDistanceBetween = minDistanceBetween;
		return info;
	}

	static Player PlayerPrefab()
	{
		GameObject obj = Prefab("Player");
		obj.AddComponent<CharacterController>();
		obj.AddComponent<PlaneShadow>();
		PlayerStats stats = obj.AddComponent<PlayerStats>();
		// Each ability definition and item unlock that PlayerStats holds at this point gets a
		// placeholder texture named after its item, with an Icon_ or Unlock_ prefix.
		foreach (PlayerAbilityDefinition ability in stats.mAbilityDefs) {
			ability.Icon = Tex("Icon_" + ability.Item);
		}
		foreach (ItemUnlock unlock in stats.mItemUnlocks) {
			unlock.mItemTexture = Tex("Unlock_" + unlock.mItem);
		}
		StoryMessages story = obj.AddComponent<StoryMessages>();
		story.BuiltInMessages = new string[] { "story_0", "story_1", "story_2", "story_3", "story_4" };

		// The mesh, booster trails, jets and jump mesh all hang under ShipPivot, so turning the
		// pivot turns them together.
		GameObject shipPivot = Child(obj, "ShipPivot", Vector3.zero, Vector3.one);
		GameObject shipMesh = Child(shipPivot, "ShipMesh", Vector3.zero, Vector3.one);
		// Trails sit 2 units behind the pivot and jets 1 unit behind, one on each side at x -1 and
		// +1.
		MeshRenderer[] trails = { Renderer(shipPivot, "BoosterTrailLeft", new Vector3(-1f, 0f, -2f)), Renderer(shipPivot, "BoosterTrailRight", new Vector3(1f, 0f, -2f)) };
		MeshRenderer[] jets = { Renderer(shipPivot, "BoosterJetLeft", new Vector3(-1f, 0f, -1f)), Renderer(shipPivot, "BoosterJetRight", new Vector3(1f, 0f, -1f)) };

		Player player = obj.AddComponent<Player>();
		player.accel = 120f;
		player.maxSpeedDefault = 200f;
		player.absoluteMaxSpeed = 500f;
		player.strafeAccel = 400f;
		player.maxStrafeSpeed = 150f;
		player.strafeBrakeAccel = 100f;
		player.strafeBrakeFriction = 4f;
		player.mPointsPerDistance = 0.5f;
		player.mPowerupBoostTime = 3f;
		player.mPowerupBoostMaxSpeedScale = 1.5f;
		player.mPowerupBoostAccelScale = 3f;
		player.mShipPivot = shipPivot.transform;
		player.mShipMesh = shipMesh.AddComponent<MeshRenderer>();
		player.mShipMesh.material = Mat("Ship", Color.white);
		player.mBoosterTrailPlanes = trails;
		player.mBoosterJets = jets;
		player.mJumpPowerupMesh = Renderer(shipPivot, "JumpPowerupMesh", new Vector3(0f, 1f, 0f));
		player.mMeterMesh = Child(obj, "PowerMeter", new Vector3(0f, 2f, -1f), Vector3.one).transform;
		// Placed 6 up and 20 behind the craft, and pitched 10 degrees down towards it.
		GameObject cameraRoot = Child(obj, "CameraRoot", new Vector3(0f, 6f, -20f), Vector3.one);
		cameraRoot.transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
		player.mCameraRoot = cameraRoot.transform;
		player.mMeterSound = Clip("mMeterSound");
		player.mTriLevelupSound = Clip("mTriLevelupSound");
		player.mTriGrabSound = Clip("mTriGrabSound");
		player.Sound_ScrapeBuilding = Clip("Sound_ScrapeBuilding");
		player.Sound_Crashed = Clip("Sound_Crashed");
		player.Sound_Jumped = Clip("Sound_Jumped");
		// The particle templates live on inactive prefabs like the other templates.
		player.mParticlePrefab = Prefab("ScrapeParticles").AddComponent<ParticleSystem>();
		player.mDeathFXTemplate = Prefab("DeathFX").AddComponent<ParticleSystem>();
		GameObject groundBlur = Prefab("GroundBlur");
		groundBlur.AddComponent<MeshRenderer>().material = Mat("GroundBlur", Color.white);
		player.mGroundBlurPrefab = groundBlur;
		player.SkyMessageTemplate = SkyMessage("SkyMessageTemplate");
		player.SkyMessageTemplate_Intro = SkyMessage("SkyMessageTemplate_Intro");
		player.StoryMsgs = story;
		player.mStatsTemplate = stats;
		player.mMusicGeneratorPrefab = MusicGeneratorPrefab();
		player.ObtaNoTiltUpButtonTex = Tex("ObtaNoTiltUpButtonTex");
		player.ObtaNoTiltDownButtonTex = Tex("ObtaNoTiltDownButtonTex");
		player.gameEventTest = "CameraShakes.Crash";
		// with no light (level 0) the craft has no power and comes to a stop, which is how a sunset ends the round
		player.mPowerMeterLevels = new Player.PowerMeterLevel[5];
		for (int i = 0; i < player.mPowerMeterLevels.Length; ++i) {
			// Level i has meter scale i/4 and, above level 0, speed scale 0.4 + 0.15i. Levels 1 to
			// 4 give 0.55, 0.7, 0.85 and 1.0, so only a full meter reaches full speed.
			player.mPowerMeterLevels[i] = new Player.PowerMeterLevel() { mMeterScale = i / 4f, mSpeedScale = i == 0 ? 0f : 0.4f + 0.15f * i };
		}

		RaceTheSunHUD hud = obj.AddComponent<RaceTheSunHUD>();
		hud.mHUDGuiSKin = HUDSkin();
		hud.mPowerupContainerTex = Tex("mPowerupContainerTex");
		hud.mJumpPowerupTex = Tex("mJumpPowerupTex");
		hud.mLeftArrow = Tex("mLeftArrow");
		hud.mPauseTex = Tex("mPauseTex");
		hud.mHelpScreenTex = Tex("mHelpScreenTex");
		hud.mAbilityLockedIcon = Tex("mAbilityLockedIcon");
		hud.mAbilitySelectedTex = Tex("mAbilitySelectedTex");
		hud.mHighlightTex = Tex("mHighlightTex");
		hud.mLaunchScreenTex = Tex("mLaunchScreenTex");
		// The news area starts 40 from the left and 330 down, and is 560 wide and 400 tall.
		hud.mLaunchScreenNewsAreaRect = new Rect(40f, 330f, 560f, 400f);
		hud.mLaunchScreenNewsArrow = Tex("mLaunchScreenNewsArrow");
		hud.menuSwapItemSound = Clip("menuSwapItemSound");
		hud.menuSelectItemSound = Clip("menuSelectItemSound");
		hud.mTriCounterFG = Tex("mTriCounterFG");
		hud.mTriCounterBG = Tex("mTriCounterBG");
		hud.mDefaultNewsItemImage = Tex("mDefaultNewsItemImage");
		hud.mObtaNoLogoPos = new Vector2(10f, 10f);
		hud.mObtaNoPopupTexture = Tex("mObtaNoPopupTexture");
		hud.mFadeWhite = Tex("mFadeWhite");
		return player;
	}

	static MusicGenerator MusicGeneratorPrefab()
	{
		GameObject obj = Prefab("MusicGenerator");
		MusicGenerator music = obj.AddComponent<MusicGenerator>();
		// Lengths are in seconds: 30 for the intro, 3 after a stage, and 8 before a round.
		music.IntroTrack = Clip("IntroTrack", 30f);
		music.PostStageTrack = Clip("PostStageTrack", 3f);
		music.PreRoundTrack = Clip("PreRoundTrack", 8f);
		music.ChunkSubdivisions = 16;
		// Three stage melodies, each 30 seconds long.
		music.allStageMelodyInfo = new StageMelodyInfo[] {
			new StageMelodyInfo() { mMusicTrack = Clip("StageMelody0", 30f) },
			new StageMelodyInfo() { mMusicTrack = Clip("StageMelody1", 30f) },
			new StageMelodyInfo() { mMusicTrack = Clip("StageMelody2", 30f) },
		};
		music.mSundownMusic = Clip("mSundownMusic", 30f);
		music.mSunDownMusicSunAngle = 85f;
		return music;
	}

	static SunPivot SunPivotPrefab()
	{
		GameObject obj = Prefab("SunPivot");
		SunPivot sunPivot = obj.AddComponent<SunPivot>();
		// rotated (0, 180, z) the sun stands z degrees from the zenith towards +x, where the craft flies
		GameObject sun = Child(obj, "Sun", new Vector3(0f, 5000f, 0f), new Vector3(300f, 300f, 300f));
		sun.AddComponent<MeshRenderer>().material = Mat("Sun", Color.white);
		sun.AddComponent<LineRenderer>();
		sunPivot.mSun = sun;
		// degrees a second: five minutes to sunset, so the third stage, where clouds begin, comes while the sun is high
		sunPivot.rotRate = 0.1f;
		sunPivot.mBeginRotation = 45f;
		sunPivot.sunDropAudio = Clip("sunDropAudio");
		sunPivot.sunRiseAudio = Clip("sunRiseAudio");
		// Three moments in rising mTime (0, 75, 90): blue, then orange, then dark violet. The
		// sunburst alpha goes 0, 0.5, 1 across them.
		sunPivot.mSkyColors = new SkyColorMoment[] {
			new SkyColorMoment() { mTime = 0f, mColor = new Color(0.5f, 0.7f, 1f, 1f), mSunburstColor = new Color(1f, 1f, 1f, 0f) },
			new SkyColorMoment() { mTime = 75f, mColor = new Color(1f, 0.6f, 0.3f, 1f), mSunburstColor = new Color(1f, 0.5f, 0.2f, 0.5f) },
			new SkyColorMoment() { mTime = 90f, mColor = new Color(0.1f, 0.05f, 0.2f, 1f), mSunburstColor = new Color(1f, 0.3f, 0.1f, 1f) },
		};
		return sunPivot;
	}

	static GameObject SkyMessage(string name)
	{
		GameObject obj = Prefab(name);
		obj.AddComponent<TextMesh>();
		obj.AddComponent<MeshRenderer>().sharedMaterial = Mat(name, Color.white);
		return obj;
	}

	// every style RaceTheSunHUD and WorldEditor draw with, by name
	static GUISkin HUDSkin()
	{
		// Names are matched exactly, so PlayerMessage and playermessage are separate entries, as
		// are GuiMedium_Centered and GUIMedium_Centered.
		string[] styleNames = {
			"GameModeDesc", "ButtonRowBG", "NewsItemHeader", "NewsItemText", "versionstring", "LaunchScreenModeBtn",
			"MenuButton", "MenuButtonSmall", "MenuButtonLarge", "PauseMenuButton", "pausebutton", "PopupBG",
			"PlayerMessage", "playermessage", "objective", "objective_ingame", "objectivesBG", "GuiMedium",
			"GuiMedium_Centered", "GUIMedium_Centered", "GuiLarge", "GuiVeryLarge", "GuiVerySmall", "GuiTextTiny",
			"ScoreContainer", "Score", "powertooltip", "abilityselectionBG", "GameOverBG", "StatsScreenBG",
			"levelheader", "levelinfo", "dialogstring",
		};
		GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
		skin.name = "HUDSkin";
		foreach (string styleName in styleNames) {
			// The result is discarded; the loop calls FindStyle only for its effect of putting
			// each name into the skin.
			skin.FindStyle(styleName);
		}
		return skin;
	}

	static GameObject Prefab(string name)
	{
		GameObject obj = new GameObject(name);
		// Inactive, so components added to a prefab do not run; they only hold settings for the
		// copies made from it.
		obj.SetActiveRecursively(false);
		return obj;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition, Vector3 localScale)
	{
		GameObject obj = new GameObject(name);
		// The parent is set first, so the position and scale below are local to the parent.
		obj.transform.parent = parent.transform;
		obj.transform.localPosition = localPosition;
		obj.transform.localScale = localScale;
		return obj;
	}

	static MeshRenderer Renderer(GameObject parent, string name, Vector3 localPosition)
	{
		MeshRenderer renderer = Child(parent, name, localPosition, Vector3.one).AddComponent<MeshRenderer>();
		renderer.material = Mat(name, Color.white);
		return renderer;
	}

	static Texture2D Tex(string name)
	{
		// A blank 4 by 4 RGBA32 texture without mipmaps; only its name tells one texture from
		// another.
		Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
		texture.name = name;
		return texture;
	}

	// a silent clip of the given length in seconds
	static AudioClip Clip(string name, float seconds = 1f)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.frequency = 44100;
		// Samples equal seconds times 44100. A 30-second track holds 1,323,000 samples, and the
		// default one-second clip holds 44100.
		clip.samples = (int)(seconds * clip.frequency);
		return clip;
	}

	static Material Mat(string name, Color color)
	{
		Material material = new Material();
		material.name = name;
		material.color = color;
		return material;
	}
}

// The editor's part for GameEventEditor: its screen is drawn every frame, and under it the editor window's
// file row: the collection's name (Assets/Resources/EventCollections/<name>.xml) and New, Load and Save.
public class GameEventEditorHost : MonoBehaviour
{
	public GameEventEditor editor;
	/// <summary>
	/// Starts as NewEvents, which maps to Assets/Resources/EventCollections/NewEvents.xml.
	/// </summary>
	string fileName = "NewEvents";

	void OnGUI()
	{
		// The editor's screen is drawn first, so the file row is laid out beneath it.
		editor.OnDrawGUI();
		GUILayout.Label("File:");
		fileName = GUILayout.TextField(fileName);
		// New leaves the typed name unchanged, so a later Save uses whatever name is still in the
		// field.
		if (GUILayout.Button("New")) editor.CreateNew();
		// Load and Save both take whatever text is in the field at the moment of the click.
		if (GUILayout.Button("Load")) editor.Load(fileName);
		if (GUILayout.Button("Save")) editor.Save(fileName);
	}
}
