/*
 * Drives the game's top-level states: launch screen, intro, playing, game over and edit mode.
 * Start creates the spawn manager, takes the sun pivot and player from it, loads saved options and
 * then enters the launch screen. Every transition goes through SetGameState, which removes the
 * WorldEditor when leaving edit mode and passes the new state to the player's HUD and music
 * generator. Player notifications move between states, while coroutines watch the sun during a
 * round and ask a server for a newer version.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class GameState : MonoBehaviour
{
	const string emailDontAskKey = "email_dontask";
	public static string VersionString = "0.251";

	public Transform mPlayerStartPoint;
	public Player mPlayer;

	public float mMaxSunAngle = 0.0f; //from inspector
	public float mMinSunAngle; //from inspector

	public AudioClip mAudio_GameOver;

	public CurrentGameState mCurrentState = CurrentGameState.GS_LaunchScreen;

	public WorldSpawnManager mSpawnManagerPrefab;

	private SunPivot sunPivot;
	
	public GameOptions mOptions = new GameOptions();

	public bool bAskedForEmailThisSession = false;
	private int mRoundsPlayedThisSession = 0;
	private int RoundsPlayedThisSession{ get{return mRoundsPlayedThisSession;} set{mRoundsPlayedThisSession = value;}}

	/// <summary>
	/// Objects spawned for one round, destroyed and cleared whenever the intro is entered.
	/// </summary>
	private List<GameObject> mTempGameObjects = new List<GameObject>();


	private WorldSpawnManager mSpawnManager;
	public WorldSpawnManager spawnManager{get{return mSpawnManager;} set{mSpawnManager = value;}}

	public bool bNewVersionAvailable;
	public bool bFinishedVersionCheck;

    public GameEventAssetLibrary mAssetLibrary;
	private static int DateCode = -1;
	
	void Start ()
    {
		StringManager.LoadStrings ();
		
		mAllGameTypes = new List<GameTypeInfo > ();
		mAllGameTypes.Add (new GameTypeInfo ("Standard Mode", "Steer your solar craft towards the sunset. Avoid shadows and darkness, and maximize points!"));
        if (RaceTheSunHUD.IsDemo()) {
            mAllGameTypes.Add(new GameTypeInfo("Apocolypse Mode", "Coming soon, full version only!"));
        }
		
		GameObject spawnManagerObj = (GameObject)GameObject.Instantiate(mSpawnManagerPrefab.gameObject, Vector3.zero, Quaternion.identity);
		mSpawnManager = spawnManagerObj.GetComponent<WorldSpawnManager>();
		mSpawnManager.Init();
				
		sunPivot = mSpawnManager.sunPivot;
		
		SerializeOptions(false);
		// mPlayer must be set before GotoLaunchScreen, because SetGameState calls into the
		// player's HUD and music generator.
		mPlayer = mSpawnManager.player;

		GotoLaunchScreen();
		//initialize analytics tracking
		string versionSubdirectory = VersionString + "_";
		Analytics.Init(versionSubdirectory);
		Analytics.TrackPageView("GameLaunch");
		

		GameEventStateManager.Instance().LoadEventsCollection("BasicEvents");


		StartCoroutine(CheckForGameUpdate());
 	}
	
	public static GameState Instance()
	{
		if (m_Singleton == null) {
			m_Singleton = (GameState)FindObjectOfType(typeof(GameState));
			if (!m_Singleton) {
				Debug.LogError("There needs to be one active GameState script on a GameObject in your scene.");
			}
		}
		return m_Singleton;
	}

	public void SerializeOptions(bool save)
	{
		// Volumes are kept as whole percentages: 0.75 becomes 75, and the cast truncates, so 0.999
		// becomes 99. When save is false, the ints after SerializeItem are divided back into
		// fractions.
		int iMusicVol =(int)(mOptions.mMusicVolume*100.0f);
		int iSFXVol =(int)(mOptions.mSfXVolume*100.0f);
		
		SaveGame.SerializeItem(ref iMusicVol, "opt_music_volume", save, 100);
		SaveGame.SerializeItem(ref iSFXVol, "opt_sfx_volume", save, 100);
		
		if(save==false)
		{
			mOptions.mMusicVolume = (float)(iMusicVol/100.0f);
			mOptions.mSfXVolume = (float)(iSFXVol/100.0f);
		}
	}
	
	public float GetRotationPct()
	{
		// With min 10 and max 90, a z rotation of 50 gives (50 - 10) / (90 - 10) = 0.5.
		return ( ( sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle )/(mMaxSunAngle - mMinSunAngle));
	}
	
	public WorldSpawnManager SpawnManager()
	{
		return mSpawnManager;
	}

	IEnumerator DoRoundStartSequence()
	{
		mRoundsPlayedThisSession++;
		mPlayer.StartRound(mPlayerStartPoint);
		sunPivot.BeginRound();
		
		Analytics.TrackEvent("Gameplay","Started_Round",null,-1);

		// Started by name because StopCoroutine(string) only stops coroutines started with a
		// string, which RoundEnd and NotifyPlayerDied rely on.
		StartCoroutine( "DoRoundProgressionSequence" );
		yield return null;
	}
	
	IEnumerator DoRoundProgressionSequence()
	{
		// Only waits each frame until the sun has set or the pivot is destroyed; it does not end
		// the round itself.
		while(sunPivot && !sunPivot.SunIsSet())
		{
			yield return new WaitForEndOfFrame();
		}
		yield return null;
	}


	IEnumerator DoGameOverSequence()
	{
		yield return null;
	}
	
	private void SetGameState(CurrentGameState state)
	{
		// Tests the state being left, so the WorldEditor added by StartEditMode is cleaned up on
		// any move out of edit mode.
		if(mCurrentState == CurrentGameState.GS_EditMode)
		{
			//cleanup edit mode
			WorldEditor editor = gameObject.GetComponent<WorldEditor>();
			editor.Cleanup();
			Destroy(editor);
		}
		
		mCurrentState = state;
		mPlayer.GetComponent<RaceTheSunHUD>().SetState(state);
		mPlayer.mMusicGenerator.SetGameState(state);

	}
	
	private void StartEditMode()
	{
		gameObject.AddComponent<WorldEditor>();
		SetGameState(CurrentGameState.GS_EditMode);
	}

	public void GotoLaunchScreen()
	{
		SetGameState(CurrentGameState.GS_LaunchScreen);
	}

	private void GotoIntro()
	{
		
		mPlayer.ResetRound(mPlayerStartPoint);
		SetGameState(CurrentGameState.GS_IntroScreen);
		mSpawnManager.ResetGame();
		sunPivot.ResetRound();
		Camera.main.audio.Stop();
		mPlayer.MusicGenerator().StartRound();

		CleanupTempObjects();
	}
	
	private void RoundEnd()
	{
		// Makes repeated calls harmless: once in GS_GameOver, the player and sun are not ended
		// again.
		if(mCurrentState != CurrentGameState.GS_GameOver)
		{
			Debug.Log ("GameStae.RoundEnd()");

			SetGameState(CurrentGameState.GS_GameOver);
			mPlayer.EndRound();
			sunPivot.EndRound();
			StopCoroutine("DoRoundProgressionSequence");
		}
	}

	public void NotifyPlayerDied()
	{
		StopCoroutine("DoRoundProgressionSequence");
		RoundEnd();
	}

	public void NotifyPlayerRoundStart()
	{
		
		if(mCurrentState == CurrentGameState.GS_IntroScreen)
		{
			SetGameState(CurrentGameState.GS_Playing);
			StartCoroutine(DoRoundStartSequence());
		}

	}

	public void NotifyPlayerRestart()
	{
		// GotoIntro sets GS_IntroScreen, the state NotifyPlayerRoundStart needs before it switches
		// to GS_Playing and starts the round.
		if(mCurrentState == CurrentGameState.GS_GameOver)
		{
			GotoIntro();
			NotifyPlayerRoundStart();
		}
	}

	public void NotifyPlayerMainMenu()
	{
		GotoIntro();
	}
	
	
	public void NotifyPlayerEditMode()
	{
		StartEditMode();
	}

	public bool ShouldShowEmailSubscriptionPopup()
	{
		if( SaveGame.GetInt(emailDontAskKey, 0) == 1 )
		{
			return false;
		}

		// True from the sixth round started this session onward, unless the dialog was already
		// dismissed this session or the saved don't-ask flag is 1.
		return !bAskedForEmailThisSession && mRoundsPlayedThisSession > 5;
	}

	public void DismissEmailDialog(bool dontAskAgain)
	{
		if(dontAskAgain)
		{
			// Persisted so the popup stays suppressed in later sessions too.
			SaveGame.SetInt(emailDontAskKey, 1, true);
		}

		bAskedForEmailThisSession = true;
	}

	public static int GetDateSeed()
	{
		if(DateCode == -1)
		{
			// Computed once per run and cached, so the seed does not change if the game runs past
			// midnight.
			DateCode = DateTime.Now.DayOfYear;
		}
		return DateCode;
	}

	IEnumerator CheckForGameUpdate()
	{
		string url = "http://updates.example/Backend/GetGameVersion.php";
		
		WWWForm form = new WWWForm();
		form.AddField("game", "rts");
		string platform = "unknown";
		if(Application.platform == RuntimePlatform.OSXPlayer ) platform = "mac";
		if(Application.platform == RuntimePlatform.WindowsPlayer) platform = "pc";
		form.AddField("platform", platform);
		
		WWW www = new WWW(url, form);
		
		yield return www;
		
		float result;
		// A network error or non-numeric reply leaves bNewVersionAvailable false. Both sides parse
		// with the invariant culture, so a local 0.251 against a reply of 0.26 flags an update
		// under any locale.
		if(www.error == null && float.TryParse(www.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
		{
			if( float.Parse(VersionString, System.Globalization.CultureInfo.InvariantCulture) < result)
			{
				bNewVersionAvailable = true;
			}
		}
		
		// Set whether or not the check succeeded, so code polling it knows the request is over.
		bFinishedVersionCheck = true;
	}

	private void CleanupTempObjects()
	{
		foreach(GameObject j in mTempGameObjects)
		{
			// Skips objects that were already destroyed, which Unity's bool conversion reports as
			// false.
			if(j){
				DestroyImmediate(j);
			}
		}
		
		mTempGameObjects.Clear();
	}

	public void RegisterTempObject(GameObject spawnedObject)
	{
		mTempGameObjects.Add(spawnedObject);
	}
	public void UnregisterTempObject(GameObject spawnedObject)
	{
		mTempGameObjects.Remove(spawnedObject);
	}


	private static GameState m_Singleton = null;
		
	public List<GameTypeInfo> mAllGameTypes;
}



public class GameTypeInfo
{

	public string name;
	public string description;
	
    public GameTypeInfo(string Name, string Description)
    {
        this.name = Name;
        this.description = Description;
    }
}
