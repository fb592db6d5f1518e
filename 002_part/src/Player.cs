/*
 * Runs the player's ship for one round. Each physics step turns input into the shared
 * mDesiredVelocity, moves the CharacterController, rolls the ship pivot and the camera, and turns
 * forward x progress into score. Update collects action presses and eases a light-driven power
 * meter, whose level sets the top speed through mPowerMeterLevels. Pickups, building hits and
 * sunset all act on the same state: velocity, multiplier, boost timer and bDead. Both ways of
 * dying go through EndRoundCommon. Init runs once, ResetRound places the ship, StartRound begins
 * racing, and the coroutines started by name are stopped by name on reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ObtaNo;


public class Player : MonoBehaviour
{
	public float rotSpeed = 5f;
	
	// accel: m/s^2
	// maxSpeed: m/s
	public float accel;
	public float maxSpeedDefault;
	public float absoluteMaxSpeed;
	/// <summary>
	/// Working forward cap, eased toward maxSpeedTarget in FixedUpdate by LinearLerp.
	/// UpdatePlayerDesiredVelocity scales it again by stage.
	/// </summary>
	private float maxSpeed;
	private float maxSpeedTarget;
	
	// strafeAccel: m/s^2
	// maxStrafeSpeed: m/s
	public float strafeAccel;
	public float maxStrafeSpeed;
	public float strafeBrakeAccel;
	public float strafeBrakeFriction;
	public float switchBackAccelIncrease = 1.0f; // What % the accel power goes up as you try to switch direction in-air
	
	/// <summary>
	/// Score per unit of forward x distance gained in a physics step, before the score and combo
	/// multipliers.
	/// </summary>
	public float 	mPointsPerDistance;
	public float	mInputAccelPerSec;
	public float	mInputBlendOutFactor;
	
	public Transform mShipPivot;
	public MeshRenderer mShipMesh;
	
	public Transform mCameraPivot;
	
	public Transform mMeterMesh;
	public AudioClip mMeterSound;
	public AudioClip mTriLevelupSound;
	public AudioClip mTriGrabSound;
	
	public MeshRenderer[] mBoosterTrailPlanes = new MeshRenderer[2]; //0 is left, 1 is right
	/// <summary>
	/// Switched on by UpdatePowerMeter whenever the quantized power level is above 0.
	/// </summary>
	public MeshRenderer[] mBoosterJets = new MeshRenderer[2];
	
	Transform mCamera;
	
	// stats
	public PlayerStats 			mStatsTemplate;
	/// <summary>
	/// Created in Init. Every stat update passes it to mStatsTemplate, so Init must run before any
	/// stat change.
	/// </summary>
	private PlayerCurrentStats	mStats;

	public Transform 	mCameraRoot;
	public Transform 	mGroundMesh;
	public TextMesh 	mDistanceHUD;
	public ParticleSystem 	mParticlePrefab;
	
	// Scrolling horizon --
	// the Horizon object is moved with the player every frame in an effort to make it *always* be 
	// farther away than the player can reach (unless they're in a really, REALLY tall building or
	// something). This means every object we want to use it for must be attached to it as a child.
	private Transform 	mHorizonObject;
	/// <summary>
	/// Captured in Init as the horizon root position minus the player position, then added back
	/// every physics step so the horizon keeps the same offset.
	/// </summary>
	public Vector3 		mHorizonOffset;
	
	// Ground Blur --
	// The ground blur texture instantiated uses a huge scrolling texture to give the illusion of going *super* fast.
	// Raising this ground prefab up and tilting it according to ship movement makes it look like they're going to
	// fall down unless they keep an intense speed. Works for making the player always seem slow, too.
	public GameObject 	mGroundBlurPrefab;
	private GameObject	mGroundBlurObj;
	
	private float steeringAxisValue = 0;
	
	public MeshRenderer mJumpPowerupMesh;
	/// <summary>
	/// Limited in NotifyTouchedPowerup to 1, or to 5 while the JumpMaster ability is active. DoJump
	/// decrements it.
	/// </summary>
	private int mNumJumpPowerups;
	public float mPowerupJumpImpulse = 100;
	
	// BOOST
	public float mPowerupBoostTime;
	public float mPowerupBoostMaxSpeedScale;
	public float mPowerupBoostAccelScale;
	/// <summary>
	/// Counts down in UpdatePlayerDesiredVelocity. While it is above 0, FixedUpdate stops
	/// recomputing maxSpeedTarget, so the boosted target set on pickup holds.
	/// </summary>
	private float mPowerupBoostTimeLeft;
	
	
	
		
	// sky messages
	public GameObject		SkyMessageTemplate;
	public GameObject		SkyMessageTemplate_Intro;
	public ParticleSystem	mDeathFXTemplate;
	
	public bool 			bNoDeath = false;
	
	public string	gameEventTest = string.Empty;
	
	// Story
	public StoryMessages	StoryMsgs;
	
	private Vector3 mCameraStartPos;
	private Quaternion mCameraStartRot;
	private float mDistance;
	/// <summary>
	/// Keeps the fractional points left over by AddPoints, so that per-step gains below one point
	/// still add up over time.
	/// </summary>
	private float mPointRemainder = 0;
	private long mScore = 0;
	/// <summary>
	/// Tris grabbed since the last multiplier change. Reaching TriComboCountMax (10) raises the
	/// multiplier and sets this back to 0.
	/// </summary>
	private int mTriComboCount = 0;
	private int mMultiplier;
	private int mCurrentRoundCoinsCollected;
	private int mCurrentRoundMaxMultiplier;
	/// <summary>
	/// Pickup points times the combo multiplier, without the stat score multiplier. Reported to
	/// analytics at round end.
	/// </summary>
	private int mExtraPoints = 0;
	public float mCameraDefaultFOV = 0;
	public float mCameraDefaultAspect = 0;
	
	/// <summary>
	/// Shared by steering, gravity, jumps, collisions, pickups and the death decay. It is the only
	/// input to character.Move.
	/// </summary>
	public Vector3 mDesiredVelocity = Vector3.zero;
	private float lastCoinTime;
	/// <summary>
	/// Raised by 1 for each coin grabbed within 0.75 s of the previous one, otherwise set back to
	/// 1.
	/// </summary>
	private int coinMultiplier;
	
	public MusicGenerator 		mMusicGeneratorPrefab;
	public MusicGenerator		mMusicGenerator;
	
	public AudioClip Sound_ScrapeBuilding;
	public AudioClip Sound_Crashed;
	public AudioClip Sound_Jumped;
	
	private AudioSource mCoinAudioSource;
	
	private CharacterController character;
	
	/// <summary>
	/// The value -1 means the saved highscore has not been loaded yet. BestScore loads it on first
	/// call.
	/// </summary>
	private long mBestScore = -1;
	/// <summary>
	/// Makes sure SunsetsReached is counted at most once per round. ResetRound clears it.
	/// </summary>
	private bool sunWentDownThisRound;
	
	// ObtaNo support
	public ObtaNoInterface obtaNoControl;
	public Texture2D ObtaNoTiltUpButtonTex;
	public Texture2D ObtaNoTiltDownButtonTex;
	
	// Power meter
	[Serializable]
	public class PowerMeterLevel
	{
		public float			mMeterScale;
		public float			mSpeedScale;
	}
	
	/// <summary>
	/// Indexed by the quantized light level: entry 0 is the emptiest, the last entry is full.
	/// UpdatePowerMeter and FixedUpdate index it directly.
	/// </summary>
	public PowerMeterLevel[]	mPowerMeterLevels;
	
	private float				mCurrentPowerLevelScale = 0;
	/// <summary>
	/// Index into mPowerMeterLevels, set only by UpdatePowerMeter.
	/// </summary>
	private int					mCurrentPowerMeterLevel = 0;
	
	/// <summary>
	/// Written from outside through CurrentLightLevel. A value of 0 while x speed is below 1 ends
	/// the round in Update.
	/// </summary>
	private float mCurrentLightLevel = 1.0f;
	private float mTimeInShadow;
	
	/// <summary>
	/// Forward x distance gained in the last physics step. It is 0 when dead, stopped or not
	/// racing.
	/// </summary>
	private float LastFrameDistance = 0;
	
	/// <summary>
	/// Set in Update by a press while a jump is held, consumed by a jump in FixedUpdate, and
	/// cleared at the end of every physics step. A press in a frame with no physics step waits for
	/// the next one.
	/// </summary>
	private bool bPendingAction = false;
	/// <summary>
	/// Counter used to tag each timed message. Only the newest tagged message may clear itself.
	/// </summary>
	private int mPlayerMsgIndex = 0;
	
	/// <summary>
	/// Fraction added per stage. Stage 2 with 0.2 gives a factor of 1.4.
	/// </summary>
	public float perStageSpeedIncrease = 0.2f;
	
	public PlayerCurrentStats Stats()
	{
		return mStats;
	}
	
	// get/set num jumps
	public int NumJumpPowerups
	{
		set
		{
			mNumJumpPowerups = value;
		}
		get
		{
			return mNumJumpPowerups;
		}
	}
	
	// setter/getter light level
	public float CurrentLightLevel
	{
		set
		{
			mCurrentLightLevel = value;
		}
		get
		{
			return mCurrentLightLevel;
		}
	}
	
	public float Distance() 
	{
		return mDistance; 
	}
	public long Score() { return mScore; }
	public int TriComboCount() { return mTriComboCount; }
	/// <summary>
	/// Number of tris needed in a row to raise the multiplier by one.
	/// </summary>
	public int TriComboCountMax() { return 10; }
	public int Multiplier() { return mMultiplier; }
	public int LastRoundCoinsCollected() { return mCurrentRoundCoinsCollected; }
	public int LastRoundMaxMultiplier() { return mCurrentRoundMaxMultiplier; }
	public int ExtraPoints() { return mExtraPoints; }
	
	public MusicGenerator MusicGenerator() { return mMusicGenerator; }
	
	public int Stage()
	{
		return GameState.Instance().SpawnManager().CurrentStage();
	}
	
	public long BestScore()
	{
		if (mBestScore < 0)
		{
			// Reads the stored highscore only once. Later calls return the cached value, which
			// SetHighscore keeps current.
			mBestScore = SaveGame.GetLong("LocalHighscore", 0);
		}
		return (mBestScore);
	}
	
	private void SetHighscore(long score)
	{
		mBestScore = score;
		SaveGame.SetLong("LocalHighscore", score, true);
	}
	
	/// <summary>
	/// Example: maxSpeedDefault 100, stage 3, increase 0.2 gives 100 × 1.6 = 160, then the smaller
	/// of that and absoluteMaxSpeed.
	/// </summary>
	public float CurrentStageSpeed()
	{
		return Mathf.Min(absoluteMaxSpeed, maxSpeedDefault * (1.0f + (Stage() * perStageSpeedIncrease)));
	}
	
	/// <summary>
	/// Used by UpdateGroundBlur as the speed at which the blur reaches full opacity.
	/// </summary>
	public float AbsoluteMaxSpeed()
	{
		return CurrentStageSpeed() * mPowerupBoostMaxSpeedScale;
	}
	
	/// <summary>
	/// For stage 0 only the music is told, with stage -1. Later stages also count a cleared region
	/// and show the cleared message.
	/// </summary>
	public void AdvanceToStage(int stage)
	{
		if (stage > 0)
		{
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.RegionsCleared, 1);
			StartCoroutine(EndStageMessage());
		}
		mMusicGenerator.EndStage(stage - 1);
	}
	
	IEnumerator EndStageMessage()
	{
		yield return new WaitForSeconds(1.0f);
		
		// Priority 1 keeps default-priority messages from replacing this one for its 1.5 s.
		SetPlayerMessage("Region Cleared!", 1.5f, 1);
		
		yield return new WaitForSeconds(2.0f);
	}
	
	public void BeginStageMessage(float timeToStageStart)
	{
		if (Stage() > 0)
		{
			// Shows the stage as 1-based, keeps it visible half a second past the stage start, and
			// turns it 0.5° around the player.
			AddSkyMessage("Region" + (Stage()+1), timeToStageStart + 0.5f, (0.5f), 1.0f, null, null);
		}
	}
	
	#region getters
	public float MaxSpeedDefault()
	{
		return maxSpeedDefault;
	}
	
	public string GetPlayerMessage()
	{
		float blinkFreq = 2.0f;
		// At 2 Hz, (int)(t × 2) is even for t in [0, 0.5), [1, 1.5) and so on. A blinking message
		// is therefore hidden every other half second.
		if (bBlinkPlayerMessage && (int)(Time.time * blinkFreq) % 2 == 0)
		{
			return null;
		}
		
		return (sPlayerMessage);
	}
	public float LastFrameDist()
	{
		return LastFrameDistance;
	}
	#endregion
	
	private string sPlayerMessage = null;
	private int nPlayerMessagePriority = 0;
	private bool bBlinkPlayerMessage = false;
	/// <summary>
	/// A message replaces the current one only if its priority is at least as high. A null message
	/// is always accepted and clears the display. The default time of -1 keeps the text up until
	/// something replaces it.
	/// </summary>
	public void SetPlayerMessage(string sMessage, float nForTime = -1, int nPriority = 0, bool doBlink = false)
	{
		if (nPriority >= nPlayerMessagePriority || sMessage == null)
		{
			// bump up the current message index, which ensures that only the most
			// recently set message has its timer counted down to NULL
			mPlayerMsgIndex++;
			StartCoroutine(SetPlayerMessageForTime(sMessage, nForTime, mPlayerMsgIndex));
			
			nPlayerMessagePriority = nPriority;
			bBlinkPlayerMessage = doBlink;
		}
	}
	
	/// <summary>
	/// Shows the text at once. After the wait it clears the text only if no newer message has been
	/// set since. Priority then drops to -1, so any later message is accepted.
	/// </summary>
	IEnumerator SetPlayerMessageForTime(string sMessage, float nForTime, int msgIndex)
	{
		sPlayerMessage = sMessage;
		if (nForTime > 0)
		{
			yield return new WaitForSeconds(nForTime);
			if (mPlayerMsgIndex == msgIndex)
			{
				sPlayerMessage = null;
				nPlayerMessagePriority = -1;
			}
		}
	}
	
	/// <summary>
	/// Places the message ahead of the player at the x it will reach after nVisibilityDuration at
	/// the current x velocity. It is lifted 100 units for each second beyond 4. Example: duration 7
	/// and x velocity 150 give an x offset of 1050 and a height of 200 + 300 = 500. It then fades
	/// in from the dimmed fog colour.
	/// </summary>
	public void AddSkyMessage(string sMessage, float nVisibilityDuration, float rotation = 0, float visibilityPct = 1.0f, Nullable<Vector3> overridePosition = null, GameObject overridePrefab = null)
	{
		// Unity's object-to-bool test picks the override only when it is assigned and not
		// destroyed.
		GameObject objToUse = overridePrefab ? overridePrefab : SkyMessageTemplate;
		
		if (objToUse)
		{
			float xMovementRate = mDesiredVelocity.x;
			float xOffset = xMovementRate * nVisibilityDuration;
			float yOffset = Mathf.Max(0f, (nVisibilityDuration-4.0f)*100.0f);
				
			Vector3 pos = new Vector3(transform.position.x + xOffset, 200.0f + yOffset, transform.position.z);
			if (overridePosition.HasValue)
			{
				pos = overridePosition.Value;
			}
			
			GameObject gobj = (GameObject)Instantiate(objToUse, pos, objToUse.transform.rotation);
			
			// rotate the message around the player to get a "fresh" angle on it
			gobj.transform.RotateAround(transform.position, Vector3.up, rotation);
			
			TextMesh tm = gobj.GetComponent<TextMesh>();
			MeshRenderer mr = gobj.GetComponent<MeshRenderer>();
			
			tm.text = sMessage;
			
			// visibilityPct mixes the dimmed fog colour with the template colour. At 0.5 the text
			// ends halfway into the fog.
			Color32 tgtColor = Color.Lerp(RenderSettings.fogColor * 0.8f, mr.sharedMaterial.color, visibilityPct);
			
			StartCoroutine(LerpTextObjectColor(mr, RenderSettings.fogColor * 0.8f, tgtColor, 1.0f));
			StartCoroutine(CleanupObjectWhenPlayerPasses(gobj));
		}
	}
	
	/// <summary>
	/// pct grows from near 0 to 1 or a little past it. Color.Lerp clamps it, so the last frame
	/// lands on targetColor.
	/// </summary>
	IEnumerator LerpTextObjectColor(MeshRenderer renderer, Color startColor, Color targetColor, float time)
	{
		float tTotal = time;
		while (time > 0)
		{
			time -= Time.deltaTime;
			
			float pct = (tTotal - time) / tTotal;
			
			renderer.material.color = Color.Lerp(startColor, targetColor, pct);
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	
	/// <summary>
	/// Checked once per second. The object is destroyed once the player's x passes it or the game
	/// is over. The final check skips objects that are already gone.
	/// </summary>
	IEnumerator CleanupObjectWhenPlayerPasses(GameObject obj)
	{
		while (transform.position.x < obj.transform.position.x && GameState.Instance().mCurrentState != CurrentGameState.GS_GameOver)
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		if (obj)
		{
			Destroy(obj);
		}
	}
	
	/// <summary>
	/// Must run before ResetRound. That method puts the camera back to the start pose captured here
	/// and relies on the stats, the character controller and the music generator created here.
	/// </summary>
	public void Init()
	{
		// mobile
		
		Application.targetFrameRate = 60;
		
		// Both defaults are read from the main camera before any effect changes it.
		mCameraDefaultFOV = Camera.main.fov;
		
		// stat manager
		mStats = new PlayerCurrentStats();
		mStatsTemplate.InitializeStats(mStats);
		
		mCameraDefaultAspect = Camera.main.aspect;
		
		character = GetComponent<CharacterController>();
		
		// hookup camera
		mCamera = Camera.main.transform;

		mCameraStartPos = mCamera.position;
		mCameraStartRot = mCamera.rotation;
		
		GameState.Instance().spawnManager.SetupShadowComponent(GetComponent<PlaneShadow>(), mShipMesh);
		
		mHorizonObject = GameObject.Find("HorizonObjRoot").transform;
		if (mHorizonObject)
		{
			mHorizonOffset = mHorizonObject.transform.position - transform.position;
		}
		
		// A separate AudioSource so coin sounds can be pitched without changing the camera's audio
		// source.
		mCoinAudioSource = gameObject.AddComponent<AudioSource>();

		if (mGroundBlurPrefab)
		{
			mGroundBlurObj = (GameObject)Instantiate(mGroundBlurPrefab);
		}
		
		SpawnMusicGenerator();
		
		// Creates the ObtaNo input component and registers it as the BMConnection message handler
		// before initialising it with the tilt button textures.
		obtaNoControl = (ObtaNoInterface)gameObject.AddComponent<ObtaNoInterface>();
		BMConnection.getInstance().MessageHandler = this.obtaNoControl;
		obtaNoControl.Init(ObtaNoTiltUpButtonTex, ObtaNoTiltDownButtonTex);
		
		GetComponent<RaceTheSunHUD>().Init();
	}

	/// <summary>
	/// Example: 270 becomes -90, and -190 becomes 170.
	/// </summary>
	public float clamp180(float angle) {
		// This function replaces Unity's clampAngle(), which currently is constrained to (0..360). It works for any input.
		while (angle>180f) angle -= 360f;
		while (angle< -180f) angle += 360f;
		return angle;
	}
	
	/// <summary>
	/// The shadow is toggled only after spawnManager has set it up.
	/// </summary>
	private void SetVisible(bool visible)
	{
		mShipPivot.gameObject.SetActiveRecursively(visible);
		
		PlaneShadow shadow = GetComponent<PlaneShadow>();
		if (shadow && shadow.IsSetup)
		{
			shadow.SetEnabled(visible);
		}
	}
	
	/// <summary>
	/// Puts the ship, camera, music and per-round state back to their starting values. It stops the
	/// coroutines that were started by name, since Unity's StopCoroutine(string) only reaches
	/// those. The camera is unparented because the intro and the death sequence reparent it.
	/// </summary>
	public void ResetRound(Transform startPoint)
	{
		SetVisible(true);
		// Re-enables the collision between layers 10 and 11 that Die turns off.
		Physics.IgnoreLayerCollision(10, 11, false);
		SetPlayerMessage(null);
		
		// cancel any active transition coroutine
		StopCoroutine("DoGameOverCameraSequence");
		StopCoroutine("LerpCameraFOVInternal");
		StopCoroutine("DoDeathSequence");
		
		transform.position = startPoint.position;
		transform.rotation = startPoint.rotation;
		mShipPivot.localRotation = Quaternion.identity;
		
		mTurnAccel = 0;
		mDesiredVelocity = Vector3.zero;
		mPowerupBoostTimeLeft = 0;
		mNumJumpPowerups = 0;
		mDistance = 0;
		LastFrameDistance = 0;
		bRacing = false;
		
		DisableJumpPowerup();
		EnabledBoosters(false);
		
		StopCoroutine("DoIntroSequence");
		
		sunWentDownThisRound = false;
		
		if (mCameraRoot)
		{
			Camera.main.transform.position = mCameraStartPos;
			Camera.main.transform.rotation = mCameraStartRot;
			Camera.main.transform.parent = null;
		}
		
		if (mMusicGenerator)
		{
			// A fresh music generator is built each round. SpawnMusicGenerator only builds one
			// when the field is empty.
			mMusicGenerator.Destroy();
			mMusicGenerator = null;
		}
		
		SpawnMusicGenerator();
		
		Camera.main.fov = mCameraDefaultFOV;
		
		bDead = false;
		
		mGryoWheel = 0.0f;
		
		mStatsTemplate.ResetRound(mStats);
		
		StartCoroutine(IntroSkyMessage());
	}
	
	/// <summary>
	/// Does nothing when no prefab is set or a generator already exists.
	/// </summary>
	private void SpawnMusicGenerator()
	{
		if (mMusicGeneratorPrefab && !mMusicGenerator)
		{
			GameObject gobj = (GameObject)Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero, Quaternion.identity);
			mMusicGenerator = gobj.GetComponent<MusicGenerator>();
		}
	}
	
	IEnumerator IntroSkyMessage()
	{
		// Waits 3 s, then shows a random story line at a fixed world position, but only if the
		// game is still on the intro screen.
		yield return new WaitForSeconds(3.0f);
		
		if (StoryMsgs && GameState.Instance().mCurrentState == CurrentGameState.GS_IntroScreen)
		{
			AddSkyMessage(StoryMsgs.GetRandomMessage(), 7.0f, 0f, 0.5f, new Vector3(311.0f, 207.0f, 163.0f), SkyMessageTemplate_Intro);
		}
	}

	private bool bRacing = false;
	/// <summary>
	/// Clears score and combo state, then calls UpdatePowerMeter with 0 so the meter jumps straight
	/// to the current light level. Setting the scale to 0 first makes it differ from the light
	/// level.
	/// </summary>
	public void StartRound(Transform startPoint)
	{
		bRacing = true;
		mRoundStartTime = Time.time;
		
		maxSpeed = maxSpeedDefault;
		maxSpeedTarget = maxSpeedDefault;
		
		mScore = 0;
		mMultiplier = 1;
		mCurrentRoundMaxMultiplier = 1;
		mTriComboCount = 0;
		mCurrentRoundCoinsCollected = 0;
		mExtraPoints = 0;
		
		mCurrentPowerLevelScale = 0;
		UpdatePowerMeter(0);
		
		// Started by name so ResetRound can stop it.
		StartCoroutine("DoIntroSequence");
		
		mStatsTemplate.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);
		StartCoroutine("CountRoundTimePlayed");
	}

	public bool bReadyToRestart = false;
	private bool bDead = false;
	private bool bPaused = false;
	
	/// <summary>
	/// Records the round's analytics, then starts the death camera. bReadyToRestart stays false
	/// until DoGameOverCameraSequence sets it.
	/// </summary>
	public void EndRound()
	{
		bReadyToRestart = false;
		bRacing = false;
		
		// track the time spent when finished
		Analytics.TrackEvent("Gameplay", "Finished_Round", "dist", (int)mDistance);
		Analytics.TrackEvent("Gameplay", "Finished_Round", "Round_Time", (int)(Time.time - mRoundStartTime));
		Analytics.TrackEvent("Gameplay", "Finished_Round", "Regions_Cleared", Stage());
		Analytics.TrackEvent("Gameplay", "Finished_Round", "Score", (int)Score());
		Analytics.TrackEvent("Gameplay", "Finished_Round", "ExtraPoints", ExtraPoints());
		
		StartCoroutine("DoDeathSequence");
		StopCoroutine("CountRoundTimePlayed");
	}
	
	/// <summary>
	/// Adds one second played per second while in the playing state. Pausing sets timeScale to 0,
	/// which stalls WaitForSeconds, so paused time is not counted.
	/// </summary>
	private IEnumerator CountRoundTimePlayed()
	{
		while (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
		{
			yield return new WaitForSeconds(1.0f);
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.SecondsPlayed, 1);
		}
	}
	
	private bool HitActionKey()
	{
		return Input.GetButtonDown("Action");
	}
	
	private bool WantsAccelerate()
	{
		return Input.GetButton("Action");
	}
	
	
	
	// Changes the speed of a variable to the target by using linear interpolation with a minimum amount
	// of speed.
	public static float LinearLerp(float start, float target, float speed)
	{
		float dir = target - start;
		float newVal = start + (Mathf.Sign(dir) * speed);
		if (Mathf.Abs(dir) <= speed)
		{
			newVal = target;
		}
		return (newVal);
	}
	
	/// <summary>
	/// Each step: ease the speed cap, steer, apply gravity, move, update the blur, then while
	/// racing roll the ship and camera, jump, measure distance and check for reversing. Last come
	/// the fall check, the horizon and clearing the pending action.
	/// </summary>
	void FixedUpdate()
	{
		float dt = Time.deltaTime;
		
		if (mPowerupBoostTimeLeft <= 0)
		{
			// Without a boost the target comes from the power meter level, so dimmer light lowers
			// top speed.
			maxSpeedTarget = maxSpeedDefault * mPowerMeterLevels[mCurrentPowerMeterLevel].mSpeedScale;
		}
		
		if (maxSpeedTarget != maxSpeed)
		{
			// The cap rises at 200 units/s but falls at only 50 units/s, so losing a boost or
			// power slows the ship gradually.
			float rate = 200.0f;
			if (maxSpeedTarget < maxSpeed)
			{
				rate = 50.0f;
			}
			
			maxSpeed = LinearLerp(maxSpeed, maxSpeedTarget, rate * dt);
		}
		
		if (!bDead && bRacing)
		{
			// look input
			UpdatePlayerDesiredVelocity();
		}
		
		// Gravity accumulates only while airborne. A jump sets y directly and this pulls it back
		// down.
		if (!character.isGrounded)
		{
			mDesiredVelocity += Physics.gravity * dt;
		}
		
		character.Move(mDesiredVelocity * dt);
		UpdateGroundBlur();

		if (bRacing && !bDoingIntro)
		{
			// ---- Recreation of ship turning ---- //
			
			// The ship's x axis turning is consistent no matter the ship rotation, so its pitch is fixed.
			// The pitch is clamped to ensure the ship stays on the ground during weird camera angles.
			
			// Start by setting up variables for clarity.
			float yawRange = 45f;
			
			// Clamp the current ship yaw to its range.
			float shipRoll = clamp180(mShipPivot.localRotation.eulerAngles.z);
			
			// Get roll % based on range.
			float rollPct = Mathf.Clamp(Mathf.Abs(shipRoll) / 60f, 0.0f, 1f);
			
			float switchBackPct = 1.0f - rollPct;
			
			// Grab the accel and multiply it by the deltaTime * turnSpeed.
			// turnSpeed is adjusted so that the turning feels less 'binary' (really slow at first).
			// We also divorce this turnAccel from shipRotation via the forced pitch.
			float newYaw = -mTurnAccel * yawRange;
			
			// Additionally, we add extra 'readability' to the smoothness by lerping in addition to
			// the turn accel.
			
			float lerpPct = Mathf.Clamp(Time.deltaTime * 5f, 0.0f, 1.0f);
			// At a 0.02 s step lerpPct is 0.1. Full right input targets -45°, so from 0° the step
			// gives -4.5°.
			newYaw = (newYaw * lerpPct) + (shipRoll * (1.0f - lerpPct));
			
			// Clamp the ship Yaw to its range.
			newYaw = Mathf.Clamp(newYaw, -yawRange, yawRange);
			
			// Now we need to adjust deltaYaw so that it has a penalty (it works less effectively) if you're trying
			// to switch directions. In order to do that, we need to grab the current player velocity along his
			// right vector, as well as the turnAccel, and compare them.
			
			float deltaYaw = newYaw - shipRoll;
			// The target roll is -mTurnAccel × 45, so the signs differ while the roll is still
			// heading toward the target. The step is then scaled by 1 - |roll|/60. At 30° roll it
			// is halved.
			if ((mTurnAccel != 0) && (Mathf.Sign(mTurnAccel) != Mathf.Sign(deltaYaw)))
			{
				deltaYaw *= switchBackPct;
			}
			
			mShipPivot.Rotate(Vector3.forward, deltaYaw, Space.Self);
			
			// yaw
			float yawDampenFactor = 0.1f;

			// Yaw follows at a tenth of the roll target with the opposite sign: a roll target of
			// -45° gives +4.5° yaw.
			float desiredYaw = -clamp180(newYaw * yawDampenFactor);
			float shipYaw = clamp180(mShipPivot.localRotation.eulerAngles.y);
			float deltaYaw2 = desiredYaw - shipYaw;
			mShipPivot.Rotate(Vector3.up, deltaYaw2, Space.Self);
			
			
			// Zeroes the world x rotation that the two local rotations can introduce, so the ship
			// never pitches.
			mShipPivot.eulerAngles = new Vector3(0.0f, mShipPivot.eulerAngles.y, mShipPivot.eulerAngles.z);
		
		
		
		
		
			////
			// new camera roll code
			
			if (mCamera && !bDoingIntro)
			{
				// The camera rolls by the same tenth of the roll target, minus mGryoWheel.
				float camStatic = clamp180(newYaw * yawDampenFactor);
				camStatic += -mGryoWheel;
				float currentCameraRoll = clamp180(mCamera.localRotation.eulerAngles.z);
				float deltaRoll = camStatic - currentCameraRoll;
				mCamera.Rotate(Vector3.forward, deltaRoll, Space.Self);
			}
		
		
			// Jumps go through the pending action here except on iPhone, where the OnGUI button
			// jumps directly.
			if (mNumJumpPowerups > 0 && bPendingAction && Application.platform != RuntimePlatform.IPhonePlayer)	// use jump powerup
			{
				DoJump();
				bPendingAction = false;
			}
			
			
			
			// Distance measured now from a start point
			Transform startPoint = GameState.Instance().mPlayerStartPoint;
			if (startPoint)
			{
				float oldDist = mDistance;
				// Distance is the absolute x offset from the start point.
				mDistance = Mathf.Abs(startPoint.position.x - transform.position.x);
				
				if (!bDead && mDesiredVelocity != Vector3.zero && bRacing)
				{
					// Only forward progress counts, and only while alive, moving and racing. Going
					// backwards adds no negative points.
					LastFrameDistance = Mathf.Max(0f, mDistance - oldDist);
				}
				else
				{
					LastFrameDistance = 0f;
				}
				
				AddPoints(LastFrameDistance * mPointsPerDistance);
			}
		
		
		
			// Past 5 units, any real backward x motion from the last Move kills the ship unless
			// bNoDeath is set. A reflected head-on hit can cause this.
			if (mDistance > 5)
			if (character.velocity.x < 0 && !bNoDeath)
			{
				mDesiredVelocity = Vector3.zero;
					
				Die();
			}
		}
		
		
		// check if we left the world
		if (transform.position.y < -200f)
		{
			FellOutOfWorld();
		}
	
		// keep horizon centered on us
		if (mHorizonObject)
		{
			// Follows the player in x and z only. The horizon's height comes from the offset
			// alone.
			mHorizonObject.transform.position = new Vector3(transform.position.x, 0, transform.position.z) + mHorizonOffset;
		}
		
		bPendingAction = false;
	}
	
	private void FellOutOfWorld()
	{
		GetComponent<RaceTheSunHUD>().DoModalDialog(
			"Oops!",
			"It appears you've encountered a glitch. Could you email us [support@studio.example] and let us know what happened?",
			true,
			false
		);
		
		GameState.Instance().NotifyPlayerMainMenu();
	}
	
	/// <summary>
	/// A time scale of 0 stops FixedUpdate and the WaitForSeconds coroutines. On unpause, presses
	/// are ignored for 0.05 s so the press that unpaused cannot also jump.
	/// </summary>
	public void SetPaused(bool paused)
	{
		bPaused = paused;
		if (paused)
		{
			Time.timeScale = 0;
		}
		else
		{
			// add a debounce after we unpause
			actionDebounce = Time.time + 0.05f;
			Time.timeScale = 1;
		}
	}
	
	public bool Paused()
	{
		return bPaused;
	}
	
	private float actionDebounce = 0f;
	void Update()
	{
		GameState gs = GameState.Instance();
		CurrentGameState state = gs.mCurrentState;
		
		// A press only queues an action while a jump is held and after the unpause debounce.
		if (HitActionKey() && mNumJumpPowerups > 0 && Time.time > actionDebounce)
		{
			bPendingAction = true;
		}
	
		// Game over returns here, which skips the power meter, the debug keys and clearing the
		// ObtaNo pending action.
		if (state == CurrentGameState.GS_GameOver)
		{
			return;
		}
		else if (state == CurrentGameState.GS_Playing)
		{
			if (!Paused() && obtaNoControl.IsPendingAction())
			{
				bPendingAction = true;
			}

			UpdatePowerMeter(Time.deltaTime);
			
			// Full darkness with almost no forward x speed ends the round through sunset.
			if (CurrentLightLevel == 0.0f && mDesiredVelocity.x < 1f)
			{
				NotifySunWentDown();
			}
		}
		
		if (Debug.isDebugBuild)
		{
			// callable events
			if (Input.GetKeyDown(KeyCode.T) && gameEventTest != string.Empty)
			{
				// "Group" runs an event group, and "Group.Event" runs one event. Any other number
				// of parts is ignored.
				string[] keywords = gameEventTest.Split('.');
				if (keywords.Length == 1)
				{
					GameEventStateManager.Instance().ExecuteEventGroup(keywords[0]);
				}
				else
				if (keywords.Length == 2)
				{
					GameEventStateManager.Instance().ExecuteEvent(keywords[0], keywords[1]);
				}
			}
			
			// next stage debug
			if (Input.GetKeyDown(KeyCode.U))
			{
				GameState.Instance().SpawnManager().OverrideStage(Stage() + 1);
				SetPlayerMessage(
					"Stage Override: " + Stage(),
					3.0f, 10, true);
			}
			
			// speed boost
			if (Input.GetKeyDown(KeyCode.S))
			{
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Boost, null);
			}
			
			// jump powerup
			if (Input.GetKeyDown(KeyCode.J))
			{
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);
			}
			
			// die debug
			if (Input.GetKeyDown(KeyCode.D))
			{
				Die();
			}

			// reset!
			if (Input.GetKey(KeyCode.R))
			{
				SaveGame.ResetAll();
			}
			
			// multiplier
			if (Input.GetKeyDown(KeyCode.C))
			{
				mScore *= 10;
			}
			
			// level up!
			if (Input.GetKey(KeyCode.L))
			{
				mStatsTemplate.ForceLevelUp(Stats());
			}

			// world editor: in, and out to the main menu (which saves the world)
			if (Input.GetKeyDown(KeyCode.E))
			{
				if (state == CurrentGameState.GS_EditMode) gs.NotifyPlayerMainMenu(); else gs.NotifyPlayerEditMode();
			}
		}
		
		// clean up pending actions
		if (obtaNoControl != null)
		{
			obtaNoControl.ClearPendingAction();
		}
	}
	
	/// <summary>
	/// Builds the new velocity from a forward part, capped by the stage-scaled maxSpeed, and a
	/// strafe part. The strafe part gets constant braking, friction, a switch-back boost or a grip
	/// falloff. The y velocity is kept unchanged.
	/// </summary>
	private void UpdatePlayerDesiredVelocity()
	{
		// steering
		
		// vars
		float move 		= 0.0f;
		float accel 	= this.accel;
		// The local shadows the field. Example: eased cap 100 at stage 2 with 0.2 gives 140.
		float maxSpeed	= this.maxSpeed * (1.0f + (Stage() * perStageSpeedIncrease));
		
		float strafeAccel = this.strafeAccel;
		float maxStrafeSpeed = this.maxStrafeSpeed;
		
		float strafeBrakeAccel = this.strafeBrakeAccel;
		float strafeBrakeFriction = this.strafeBrakeFriction;
		
		// foward accel check
		Vector3 accelDir = transform.forward;
		Vector3 strafeDir = transform.right;		
		float playerForwardSpeed = Vector3.Dot(mDesiredVelocity, accelDir);
		// Forward speed relative to the default cap. At rest it is 0, and then the strafe cap,
		// strafe accel and friction below are all 0.
		float playerAccelPct = playerForwardSpeed / maxSpeedDefault;
		
		// faste speed Powerup
		if (mPowerupBoostTimeLeft > 0)
		{
			mPowerupBoostTimeLeft -= Time.deltaTime;
			accel *= mPowerupBoostAccelScale;
			
			if (mPowerupBoostTimeLeft <= 0)
			{
				EndBooster();
			}
		}
		
		float maxStrafePowerupMitigation = (playerAccelPct);
		float accelPowerupMitigation = (playerAccelPct);
		// Above the default cap the strafe cap grows at half the rate and strafe accel at a fifth.
		// At 1.5 they become 1.25 and 1.1.
		if (playerAccelPct > 1.0f)
		{
			maxStrafePowerupMitigation = 1.0f + ((playerAccelPct-1.0f) * 0.5f);
			accelPowerupMitigation = 1.0f + ((playerAccelPct-1.0f) * 0.2f);
		}
		
		maxStrafeSpeed *= maxStrafePowerupMitigation;
		strafeAccel *= accelPowerupMitigation;
		
		// powerup mitigation 1
		strafeBrakeFriction *= playerAccelPct;
		
		if (Debug.isDebugBuild)
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				strafeAccel *= 2.0f;
			}
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (Input.GetMouseButton(0))
			{
				float mouseX = Input.mousePosition.x;
				
				float screenWidth = Screen.width;
				
				// Touch x across the screen maps to [-1, 1]: a quarter of the way in gives -0.5.
				move = Mathf.Clamp(((mouseX / screenWidth) - 0.5f) * 2, -1, 1);
			}
		} 
		else
		{
			// axis state
			move = Input.GetAxisRaw("Steering");
			// Axis and ObtaNo steering are added and can go past ±1. The brake falloff below
			// clamps at 1, while the strafe step uses the raw sum.
			move += obtaNoControl.SteeringValue();
			
			// track the use of analog input for analytics
			if (!usedGamepad && move != 0 && Mathf.Abs(move) < 1.0f)
			{
				usedGamepad = true;
				Analytics.TrackEvent("Gameplay", "Input", "Used_Analog_Input", -1);
			}
		}
		
		// walk forward!
		float dt = Time.deltaTime;
		
		// no steering while in the tutorial
		// also no steering while we're doing the intro sequence	
		if (Distance() < 10 || bDoingIntro)
		{
			move = 0.0f;
		}
		
		// Friction fades as steering input grows: no input gives full friction, full input gives
		// none.
		float strafeBrakeAccelPct = 1.0f - Mathf.Min(Mathf.Abs(move), 1.0f);
		strafeBrakeFriction *= strafeBrakeAccelPct;
	
		//
		
		playerForwardSpeed += accel * dt;
		
		// cap the speed
		if (playerForwardSpeed > maxSpeed) 
		{
			playerForwardSpeed = maxSpeed;
		}
		
		Vector3 driveVelocity = playerForwardSpeed * accelDir;
		
// Start of mStrafer stuff
		Vector3 mVelocity = mDesiredVelocity;
	
		float playerStrafeSpeed = Vector3.Dot(mVelocity, strafeDir);

		float forceBreaking = -Mathf.Sign(playerStrafeSpeed) * strafeBrakeAccel * dt;
		playerStrafeSpeed += forceBreaking;
		// Multiplicative friction: with rate 5 and dt 0.02, strafe speed loses 10% per step.
		playerStrafeSpeed *= 1f - (dt * strafeBrakeFriction);
		mTurnAccel = move;
		float am = mTurnAccel; 

		// How close strafe speed is to its cap, from 0 to 1.
		float speedReach = Mathf.Min(1f, Mathf.Abs(playerStrafeSpeed / maxStrafeSpeed));
		
		// Input against the current strafe motion is boosted by switchBackAccelIncrease times
		// speedReach. With the default 1 at the cap, that doubles it.
		if (Mathf.Abs(mTurnAccel) > 0.05f && Mathf.Abs(playerStrafeSpeed) > 0.01f && Mathf.Sign(mTurnAccel) != Mathf.Sign(playerStrafeSpeed)) {
			float mult = 1f + (switchBackAccelIncrease * speedReach);
			am *= mult;
		} else {
			float clutchReach = 1.0f; // 1 is full grip, less is less grip
			if (speedReach > 0.01f)
			{
				// Otherwise grip falls off like a circle: speedReach 0.6 leaves 0.8 of the input,
				// and at the cap it leaves none.
				clutchReach = Mathf.Sqrt(1f - (speedReach*speedReach));
			}
			am *= clutchReach;
		}
		
		playerStrafeSpeed += (am * strafeAccel * dt);

		
		if (Mathf.Abs(playerStrafeSpeed) > maxStrafeSpeed) {
			playerStrafeSpeed = Mathf.Sign(playerStrafeSpeed) * maxStrafeSpeed;
		}

		Vector3 strafeVelocity = playerStrafeSpeed * strafeDir;
		
		mDesiredVelocity = driveVelocity + strafeVelocity + (Vector3.up * mDesiredVelocity.y);
	
		
// End of mStrafer Stuff
	}
	

	
	/// <summary>
	/// Ends the round without the crash effects: the ship stays visible and the velocity is not
	/// clamped.
	/// </summary>
	public void NotifySunWentDown()
	{
		bDead = true;
		EndRoundCommon();
		
		Analytics.TrackEvent("Gameplay", "SunSet", null, -1);
	}
	
	private void Die()
	{
		// Disables the collision between layers 10 and 11 even when already dead.
		Physics.IgnoreLayerCollision(10, 11, true);
		
		if (!bDead)
		{
			// limit max velocity when dying
			float maxDeathVelocity = 50;
			// Caps speed at 50 so the death slide does not carry the ship far. DoDeathSequence
			// then decays it.
			if (mDesiredVelocity.magnitude > maxDeathVelocity)
			{
				mDesiredVelocity = mDesiredVelocity.normalized * maxDeathVelocity;
			}
		
			// signify our distance is done being measured
			LastFrameDistance = 0;

			EndRoundCommon();

			if (mDeathFXTemplate)
			{
				GameObject fxGO = (GameObject)Instantiate(mDeathFXTemplate.gameObject, transform.position, transform.rotation);
				Destroy(fxGO, 10);
			}
			
			SetVisible(false);
		}
	}
	
	/// <summary>
	/// Shared end-of-round work for crashes and sunset: stop any boost, save a new highscore, drop
	/// the jump, tell the game state and music, and ease the camera aspect to its default plus 0.1
	/// over 0.8 s.
	/// </summary>
	private void EndRoundCommon()
	{
		bDead = true;
		
		if (mPowerupBoostTimeLeft > 0)
		{
			EndBooster();
		}
		
		// update high score
		long currHighscore = BestScore();
		long currentScore = mScore;
		
		if (currentScore > currHighscore)
		{
			SetHighscore(currentScore);
		}
		
		DisableJumpPowerup();
		GameState.Instance().NotifyPlayerDied();
		
		mMusicGenerator.PlayerDied();
		
		// run to a failure fov
		LerpCameraFov(mCameraDefaultAspect + 0.1f, 0.8f);
	}
	
	/// <summary>
	/// Hangs the camera from a new pivot on the player, 80 units to the side, and over 4 s swings
	/// it toward an extra (5, 90, -45) rotation with smoothstep. The loop runs until both 4 s have
	/// passed and the speed has decayed below 0.1.
	/// </summary>
	IEnumerator DoDeathSequence()
	{
		// cam shake stuff
		GameObject camPivot = new GameObject ();
		camPivot.transform.position = transform.position;
		camPivot.transform.parent = transform;
		
		Camera.main.transform.parent = camPivot.transform;
		
		Quaternion startRot = camPivot.transform.rotation;
		Quaternion targetRot = camPivot.transform.rotation * Quaternion.Euler (new Vector3(5, 90, -45));
		Vector3 camLocalPos = Camera.main.transform.localPosition;
		camLocalPos.x = -80;
		Camera.main.transform.localPosition = camLocalPos;
		
		float cameraLerpTime = 4.0f;
		float lerpLeft = cameraLerpTime;
		
		// wait until the car is stopped before finalizing the round
		// NO END ROUND LOGIC BELOW THIS STATEMENT
		
		// make the camera twirl into the ground
		StartCoroutine("DoGameOverCameraSequence");
		
		while (mDesiredVelocity.sqrMagnitude > 0.01f || lerpLeft > 0)
		{
			yield return new WaitForEndOfFrame();
			
			lerpLeft -= Time.deltaTime;
			float pct = Mathf.Min((cameraLerpTime - lerpLeft) / cameraLerpTime, 1.0f);
			pct = Mathf.SmoothStep(0.0f, 1.0f, pct);
			
			camPivot.transform.rotation = Quaternion.Slerp(startRot, targetRot, pct);

			// decay car velocity to zero
			mDesiredVelocity = mDesiredVelocity * (1.0f - Time.deltaTime);
		}
	}
	
	float mGryoWheel;
	private float mTurnAccel = 0f;
	
	float mRoundStartTime = 0f;
	
	/// <summary>
	/// Only building hits count, and only when alive and past 10 units. Hitting head-on and finding
	/// a layer-10 hit within 5 units straight ahead kills the ship. Other hits deflect it. The
	/// sound, stat, shake, sun and particle effects are limited to one per 0.1 s, but the
	/// multiplier resets on every call.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit) 
	{
		if (!Dead() && (hit.gameObject != null) && hit.gameObject.tag=="buildings" && mDistance>10) 
		{
			
			// if player is steering into collision, don't slide
			
			Vector3 playerPos = transform.position + transform.rotation * character.center;
			Vector3 playerToHit = hit.point - playerPos;
			// Flattened so the angle test is done in the horizontal plane only.
			playerToHit.y = 0;
			playerToHit.Normalize();
			
			bool playerCollision = false;
			float RAY_DOT_THRESHOLD = 0.75f;
			// A dot product of 0.75 means the hit lies within about 41° of the direction of
			// travel.
			if (Vector3.Dot(playerToHit, mDesiredVelocity.normalized) > RAY_DOT_THRESHOLD)
			{
				// raycast forward to see if we're barreling into the building
				int layerMask = (1 << 10);
				
				RaycastHit rayhit;
				if (Physics.Raycast(
					transform.position, 
					transform.forward, 
					out rayhit, 
					5f, 
					layerMask
				))
				{
					if (!bNoDeath)
					{
						Die();
						playerCollision = true;
						
						if (Sound_Crashed)
						{
							MusicGenerator().PlayOneShotFX(Sound_Crashed, Camera.main.audio, 1f);
						}
						
						GetComponent<RaceTheSunHUD>().DoScreenFade(Color.white, new Color(1f,1f,1f,0f), 1.5f);
					}
				}
			}
			
			
			// On hit, do reflection
			Vector3 oldDesiredVel = mDesiredVelocity;
			
			if (!playerCollision)
			{
				Vector3 reflected = Vector3.Reflect(mDesiredVelocity, -playerToHit);
			  	// Keeps 80% of the velocity and adds 20% of it mirrored off the hit direction, so
			  	// glancing hits slow the ship only a little.
			  	mDesiredVelocity = (reflected * 0.2f) + (mDesiredVelocity * 0.8f);
			}
			
			if (Time.time - mLastGlanceTime > 0.1f)
			{
				mLastGlanceTime = Time.time;
				
				mStatsTemplate.UpdateStat(mStats, PlayerStatType.Collisions, 1);
				
				if (!Dead() && Sound_ScrapeBuilding)
				{
					MusicGenerator().PlayOneShotFX(Sound_ScrapeBuilding, Camera.main.audio, 1f);
				}
				
				if (!bDead)
				{
					GameEventStateManager.Instance().ExecuteEvent("CameraShakes", "GlanceObstacle");
				}
				else
				{
					GameEventStateManager.Instance().ExecuteEvent("CameraShakes", "Crash");
				}
				
				// Losing over 20% of x speed in this hit counts as a real glance for the sun.
				if (mDesiredVelocity.x < oldDesiredVel.x * 0.8f)
				{
					GameState.Instance().spawnManager.sunPivot.GlancedBuilding();
				}
				
				if (mParticlePrefab)
				{
					GameObject ps = (GameObject)Instantiate(mParticlePrefab.gameObject, hit.point, Quaternion.LookRotation(-playerToHit));
					ps.transform.parent = transform;
					Destroy(ps, 4.0f);
				}
			}
			
			// break multiplier on hit
			ResetMultiplier();
		}
	}
	
	public bool ReadyToRestart()
	{
		return bReadyToRestart;
	}
	
	public bool Dead()
	{
		return bDead;
	}
	
	/// <summary>
	/// Applies a pickup and returns whether the caller should consume it. It returns false when
	/// dead, or for a jump pickup when the jump count is already full.
	/// </summary>
	public bool NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip touchSound)
	{
		if (Dead())
		{
			return false;
		}
		
		float pitch = 1.0f;
		
		bool bShouldDestroyPowerup = false;
		
		if (type == Powerup.PowerupType.PT_Boost)
		{
			mPowerupBoostTimeLeft = mPowerupBoostTime;
			LerpCameraFov(mCameraDefaultAspect + 0.4f, 0.4f);
			
			GameEventStateManager.Instance().ExecuteEvent("CameraShakes", "SpeedBoost");

			// Sets the boosted target directly. While the timer runs, FixedUpdate leaves it alone.
			maxSpeedTarget = maxSpeedDefault * mPowerupBoostMaxSpeedScale;
			

			EnabledBoosters(true);
			
			SetPlayerMessage("Daylight Extended!", 1.0f, 0, true);
			
			GameState.Instance().spawnManager.sunPivot.GotSpeedBoost();
			
			mMusicGenerator.PlayerStartedSpeedPowerup();
			
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.SpeedBoosts_Collected, 1);
			
			bShouldDestroyPowerup = true;
		}

		if (type == Powerup.PowerupType.PT_Jump)
		{
			//
			int maxJumps = 1;
			if (mStatsTemplate.IsAbilityActive(Stats(), ItemID.Ability_JumpMaster))
			{
				maxJumps = 5;
			}
			
			if (mNumJumpPowerups < maxJumps)
			{
				if (mJumpPowerupMesh)
				{
					mJumpPowerupMesh.enabled = true;
				}
				mNumJumpPowerups += 1;
				
				HintManager.TryHint(HintType.Jump);
				
				bShouldDestroyPowerup = true;
			}
		}
		
		if (type == Powerup.PowerupType.PT_Coin)
		{
			// bell stuff
			float amountElapsed = Time.time - lastCoinTime;
			lastCoinTime = Time.time;
			if (amountElapsed < 0.75f)
			{
				coinMultiplier += 1;
			}
			else
			{
				coinMultiplier = 1;
			}

			// + 1/12 pitch per combo
			float pitchIncrementPerTri = 1.0f/12.0f;
			// Pitch rises a twelfth per combo step, using the count before this grab. A combo of 6
			// gives pitch 1.5.
			float goalPitch = mTriComboCount * pitchIncrementPerTri;
			
			pitch = 1.0f + goalPitch;
	    	
	    	// perform this shmoopy score
	        int finalScore = 100;
	        
			GiveExtraPoints(finalScore);
			
			
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.CoinsCollected, 1);
			
			mCurrentRoundCoinsCollected++;
			
			bShouldDestroyPowerup = true;
			
			// increase combo
			mTriComboCount++;
			
			SetPlayerMessage("Tris Collected: " + mCurrentRoundCoinsCollected, 1.5f);
			
			GetComponent<RaceTheSunHUD>().NotifyGrabbedTri(mTriComboCount);
			
			int maxTrisPerMultiplier = TriComboCountMax();
			// The combo is incremented only here and cleared on level-up or reset, so equality
			// catches every tenth tri.
			if (mTriComboCount == maxTrisPerMultiplier)
			{
				LevelUpMultiplier();
			}
			
			if (mTriGrabSound)
			{
				MusicGenerator().PlayOneShotFX(mTriGrabSound, Camera.main.audio, 1f);
			}
		}

		if (type == Powerup.PowerupType.PT_Pain)
		{
			// Keeps a quarter of the velocity, including the vertical part.
			mDesiredVelocity = mDesiredVelocity * 0.25f;
			
			GameState.Instance().spawnManager.sunPivot.HitPainPowerup();
			
			StartCoroutine(DoPainEffect());
			
			GameEventStateManager.Instance().ExecuteEventGroup("HitPainObject");
			
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.Collisions, 1);
			
			bShouldDestroyPowerup = true;
			
			ResetMultiplier();
		}
		
		// A pitched coin sound goes through the component's own source so the camera source's
		// pitch stays at 1.
		if (touchSound != null && bShouldDestroyPowerup)
		{
			if (pitch == 1.0f)
			{
				MusicGenerator().PlayOneShotFX(touchSound, Camera.main.audio, 1f);
			}
			else
			{
				mCoinAudioSource.pitch = pitch;
				MusicGenerator().PlayOneShotFX(touchSound, mCoinAudioSource, 1f);
			}
		}
		
		return bShouldDestroyPowerup;
	}
	
	private void ResetMultiplier()
	{
		mMultiplier = 1;
		mTriComboCount = 0;
		
		// Priority 5 for 3 s, blinking. It replaces default-priority messages such as the tri
		// count.
		SetPlayerMessage("MULTIPLIER RESET!", 3, 5, true);
		
		Color flashColor = new Color(1f, 0f, 0f, 1f);
		GetComponent<RaceTheSunHUD>().Multiplier_Flash(flashColor, 2f);
	}
	
	private void LevelUpMultiplier()
	{
		mTriComboCount = 0;
		mMultiplier += 1;
		
		if (mMultiplier > mCurrentRoundMaxMultiplier)
		{
			mCurrentRoundMaxMultiplier = mMultiplier;
		}
		
		Color flashColor = new Color(110f/255f, 226f/255f, 255f/255f, 1f);
		GetComponent<RaceTheSunHUD>().Multiplier_Flash(flashColor, 2.5f);
		
		MusicGenerator().PlayOneShotFX(mTriLevelupSound, Camera.main.audio, 1f);
	}
	
	/// <summary>
	/// Narrows the camera aspect by 0.5 over 0.1 s, holds, then brings it back over 0.5 s. The
	/// second call stops the first lerp if it is still running.
	/// </summary>
	IEnumerator DoPainEffect()
	{
		float currentFOV = mCamera.camera.aspect;
		
		LerpCameraFov(currentFOV-0.5f, 0.1f);
		yield return new WaitForSeconds(0.5f);
		LerpCameraFov(currentFOV, 0.5f);
		
	}
	
	/// <summary>
	/// Example: 100 points with multiplier 3 and score multiplier 2 adds 300 to mExtraPoints.
	/// AddPoints then adds 600 to the score, and the HUD shows "+600".
	/// </summary>
	private void GiveExtraPoints(int points)
	{
		// by multiplier
		float multiplier = mMultiplier;
		
		int finalScore = (int)(points * multiplier);
		
		mExtraPoints += finalScore;
		
		AddPoints(points);
		
		GetComponent<RaceTheSunHUD>().AddFloatingText(new Vector2(0.5f, 0.4f), "+" + (finalScore * mStatsTemplate.GetScoreMultiplier(mStats)));
	}
	
	/// <summary>
	/// Points carry over until the remainder passes 1: 0.6 + 0.6 = 1.2 scores 1 and keeps 0.2. A
	/// remainder of exactly 1.0 waits for the next call.
	/// </summary>
	private void AddPoints(float points)
	{
		float finalScore = (points * mStatsTemplate.GetScoreMultiplier(mStats)) * mMultiplier;
		
		mPointRemainder += finalScore;
		
		if (mPointRemainder > 1)
		{
			int actual_points = (int)mPointRemainder;
			mPointRemainder = mPointRemainder - actual_points;

			mScore += actual_points;
			mStatsTemplate.UpdateStat(mStats, PlayerStatType.Score, actual_points);
		}
	}

	private void EnabledBoosters(bool bEnabled)
	{
		foreach (MeshRenderer mr in mBoosterTrailPlanes)
		{
			mr.enabled = bEnabled;
		}
	}
	
	/// <summary>
	/// Puts the target back to the default. Once the timer is at or below 0, FixedUpdate recomputes
	/// it from the meter. The camera eases back only while alive.
	/// </summary>
	private void EndBooster()
	{
		maxSpeedTarget = maxSpeedDefault;
		EnabledBoosters(false);
		
		if (!bDead)
		{
			LerpCameraFov(mCameraDefaultAspect, 1.75f);
		}
		
		if (mMusicGenerator)
		{
			mMusicGenerator.PlayerEndingSpeedPowerup();
		}
	}
	
	private void DisableJumpPowerup()
	{
		mNumJumpPowerups = 0;
		mJumpPowerupMesh.enabled = false;
	}
	
	private void DoJump()
	{
		// Sets y velocity outright rather than adding to it, so a jump while falling still gets
		// the full impulse.
		mDesiredVelocity.y = mPowerupJumpImpulse;
		
		mNumJumpPowerups -= 1;
		if (mNumJumpPowerups == 0)
		{
			DisableJumpPowerup();
		}
		
		if (Sound_Jumped)
		{
			MusicGenerator().PlayOneShotFX(Sound_Jumped, Camera.main.audio, 1f);
		}
		
		mMusicGenerator.PlayerJumped();
		
		Analytics.TrackEvent("Gameplay", "Used_Jump", null, -1);
		mStatsTemplate.UpdateStat(mStats, PlayerStatType.JumpPowerupsUsed, 1);
		
		GameEventStateManager.Instance().ExecuteEventGroup("DoJump");
	}
	
	/// <summary>
	/// StartCoroutine by name accepts only one argument, so the end value and time are packed into
	/// one object.
	/// </summary>
	public class LerpParms
	{
		public float 	endVal;
		public float 	lerpTime;
	}
	
	private void LerpCameraFov(float endVal, float lerpTime)
	{
		// Stopping first leaves only one lerp running, and the new one starts from the current
		// aspect.
		StopCoroutine("LerpCameraFOVInternal");
		
		LerpParms parms = new LerpParms();
		parms.endVal = endVal;
		parms.lerpTime = lerpTime;
		
		StartCoroutine("LerpCameraFOVInternal", parms);
	}
	
	IEnumerator LerpCameraFOVInternal(LerpParms parms)
	{
		float startVal = Camera.main.aspect;
		float timeLeft = parms.lerpTime;
		while (timeLeft > 0)
		{
			timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0);
			
			// timeLeft is clamped at 0, so the last step gives exactly 1. A lerpTime of 0 skips
			// the loop and leaves the aspect unchanged.
			float pct = (parms.lerpTime - timeLeft) / parms.lerpTime;
			
			float val = Mathf.Lerp(startVal, parms.endVal, pct);
			
			Camera.main.aspect = val;
		
			yield return new WaitForEndOfFrame();
		}
	}
	
	IEnumerator DoGameOverCameraSequence()
	{
		yield return new WaitForSeconds(2);
		
		GetComponent<RaceTheSunHUD>().PlayerCameToRest();
		
		bReadyToRestart = true;
	}
	
	private float mLastGlanceTime = 0;
	
	private bool bDoingIntro = false;
	
	/// <summary>
	/// Waits until the ship is 10 units ahead of the camera in x. It then blends the camera from
	/// its start pose to mCameraRoot over 1 s and parents it there. Steering and ship rolling stay
	/// off until it ends.
	/// </summary>
	IEnumerator DoIntroSequence()
	{
		bDoingIntro = true;
		
		Transform cameraT = Camera.main.transform;
		Transform targetT = mCameraRoot;
		
		while (transform.position.x - Camera.main.transform.position.x < 10)
		{
			yield return new WaitForEndOfFrame();
		}
		
		GameEventStateManager.Instance().ExecuteEvent("CameraShakes", "Small");
		
		float transitionTime = 1.0f;
		
		float timeLeft = transitionTime;
		while (timeLeft > 0)
		{
			yield return new WaitForFixedUpdate();
			
			timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
			
			float pct = (transitionTime - timeLeft) / transitionTime;
			
			float camPct = Mathf.SmoothStep(0f, 1f, pct);
			cameraT.rotation = Quaternion.Slerp(mCameraStartRot, targetT.rotation, camPct);
			cameraT.position = Vector3.Lerp(mCameraStartPos, targetT.position, camPct);
			
			// ship twist
			float shipRotPct = 1f - (pct * pct);
			mShipPivot.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -45 * shipRotPct));
		}
		
		cameraT.parent = targetT;
		
		bDoingIntro = false;
		
		HintManager.TryHint(HintType.Steer);
	}
	
	
	
	private bool usedGamepad = false;
	/// <summary>
	/// On iPhone the jump button jumps straight away, without waiting for a physics step.
	/// </summary>
	public void OnGUI()
	{
		float sw = Screen.width;
		float sh = Screen.height;
		
		// jump button
		if (mNumJumpPowerups > 0)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (GUI.Button(new Rect(0.75f * sw, 0.75f * sh, 0.1f * sw, 0.08f * sh), "Boost"))
				{
					DoJump();
				}
			}
		}
	}
	
	private void UpdateGroundBlur()
	{
		if (mGroundBlurObj)
		{
			Vector3 velocity = mDesiredVelocity;
			velocity.y = 0;
			
			float vel = velocity.magnitude;
			
			// reduce overall opacity depending on our closeness to absolute speed
			float mpct = Mathf.Clamp(vel / AbsoluteMaxSpeed(), 0.0f, 1.0f);
			mpct *= mpct;
			
			Material mat = mGroundBlurObj.renderer.material;
			
			Color currTint = mat.GetColor("_TintColor");
			Color newTint = new Color(currTint.r, currTint.g, currTint.b, mpct);
			mat.SetColor("_TintColor", newTint);

			// scroll the texture based on speed!
			Vector2 currOffset = mat.GetTextureOffset("_MainTex");
			
			float moveSpeed = 0.02f;
			// Scrolls 0.02 texture units per unit of speed per second.
			currOffset.y -= moveSpeed * vel * Time.deltaTime;
			mat.SetTextureOffset("_MainTex", currOffset);

			// have the z tilt based on foward movement
			if (vel > 1.0f)
			{
				mGroundBlurObj.transform.rotation = Quaternion.LookRotation(velocity);
				
				Vector3 newPos = transform.position;
				newPos.y = 0.1f;
				mGroundBlurObj.transform.position = newPos;
			}
		}
	}
	
	
	/// <summary>
	/// Does nothing once the eased scale equals the light level. It rises toward the light at 10/s
	/// and falls at only 0.25/s, and a deltaTime of 0 makes it jump straight to the light level.
	/// </summary>
	private void UpdatePowerMeter(float deltaTime)
	{
		if (mCurrentLightLevel != mCurrentPowerLevelScale)
		{
			if (GameState.Instance().spawnManager.sunPivot.SunIsSet() && sunWentDownThisRound == false)
			{
				sunWentDownThisRound = true;
				mStatsTemplate.UpdateStat(mStats, PlayerStatType.SunsetsReached, 1);
			}
			
			if (mPowerupBoostTimeLeft > 0)
			{
				// keep the meter full while boosting
				mCurrentLightLevel = 1.0f;
			}
		
			float lerpSpeed = 0.25f;
			if (mCurrentLightLevel > mCurrentPowerLevelScale)
			{
				lerpSpeed = 10.0f;
			}
			
			if (deltaTime == 0)
			{
				mCurrentPowerLevelScale = mCurrentLightLevel;
			}
			else
			{
				mCurrentPowerLevelScale = LinearLerp(mCurrentPowerLevelScale, mCurrentLightLevel, (lerpSpeed * deltaTime));
			}
			
			// Quantizes to a level index. With 5 levels, a scale of 0.6 gives (int)2.4 = 2.
			int powerMeterLevel = (int)(mCurrentPowerLevelScale * (mPowerMeterLevels.Length - 1));
			// A sound plays only when the meter drops a level.
			if (powerMeterLevel < mCurrentPowerMeterLevel)
			{
				if (mMeterSound != null)
				{
					MusicGenerator().PlayOneShotFX(mMeterSound, Camera.main.audio, 1f);
				}
			}
			mCurrentPowerMeterLevel = powerMeterLevel;
			
			EnableBoosterJets(powerMeterLevel>0);
			
			// meter messaging
			if (powerMeterLevel < mPowerMeterLevels.Length - 1)
				SetPlayerMessage("[Power]", -1, 10, true);
			else if (sPlayerMessage == "[Power]")
				SetPlayerMessage(null);
			
			// update power meter
			float scaleVal = mPowerMeterLevels[mCurrentPowerMeterLevel].mMeterScale;
			mMeterMesh.transform.localScale = new Vector3(scaleVal, 1, 1);
		}
	}
	
	private void EnableBoosterJets(bool enabled)
	{
		foreach (MeshRenderer mr in mBoosterJets)
		{
			mr.enabled = enabled;
		}
	}
}
