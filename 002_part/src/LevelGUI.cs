/*
 * Runs one game level. It makes sure a Game exists and loads input-specific help text. It hooks
 * the rocket's death and the finish line's events, times the run, and stores best times in
 * PlayerPrefs under level_n, where n is the scene index minus 3. It also handles pause, restart
 * and continue keys, restarts when the rocket is stuck, and draws the HUD.
 */
using UnityEngine;
using System.Collections;

public class LevelGUI : MonoBehaviour {

	public GameObject gamePrefab;
	public GUISkin skin;

	public Texture2D livesTex;
	public AudioClip dieSound;
	
	bool isBestTime = false;
	bool showPause = false;
	bool showEnd = false;
	bool restarting = false;
	Finish finish;
	Rocket rocket;
	
	float startTime;
	/// <summary>
	/// -1 is the "still running" marker that levelTime checks.
	/// </summary>
	float endTime = -1;

	float levelTime {
		get {
			if (endTime == -1)
				return Time.time-startTime;
			else
				return endTime-startTime;
		}
	}

	TextAsset info;

	void Awake ()
	{
		// Lets a level scene started directly create the persistent Game.
		if (!Game.instance)
			Instantiate(gamePrefab);
	}

	// Use this for initialization
	void Start () {
		// Input-specific help text is tried first; OSC wins over ObtaNo when both are
		// enabled, and the plain level text is the fallback.
		if (Config.Get<bool>(Config.Property.ObtaNoEnabled))
			info = Resources.Load("LevelInfo/" + Application.loadedLevelName + "_obtano") as TextAsset;
		if (Config.Get<bool>(Config.Property.OscInputEnabled))
			info = Resources.Load("LevelInfo/" + Application.loadedLevelName + "_osc") as TextAsset;

		if (!info)
			info = Resources.Load("LevelInfo/" + Application.loadedLevelName) as TextAsset;
		
		rocket = FindObjectOfType(typeof(Rocket)) as Rocket;
		finish = FindObjectOfType(typeof(Finish)) as Finish;
		
		if (rocket)
			Camera.main.GetComponent<Follow>().target = rocket.cameraTarget;

		// Unlike the camera setup, these subscriptions assume both a Finish and a Rocket exist in
		// the scene.
		finish.OnFinish += OnFinish;
		rocket.OnDie += OnDie;

		startTime = Time.time;
	}

	void OnDestroy ()
	{
		if (finish)
			finish.OnFinish -= OnFinish;
		if (rocket)
			rocket.OnDie -= OnDie;
	}

	void OnFinish ()
	{
		showEnd = true;
		
		endTime = Time.time;
		string key = "level_" + (Application.loadedLevel-3);
		// A stored 0 (unlocked, never finished) or a missing key (GetFloat returns 0) always
		// saves. For example, stored 42.5 and a run of 40 saves 40 with isBestTime true; stored 0
		// saves 40 with isBestTime false.
		if (PlayerPrefs.GetFloat(key) > levelTime || PlayerPrefs.GetFloat(key) < 0.00001f)
		{
			if (PlayerPrefs.GetFloat(key) > 0.00001f)
				isBestTime = true;
			PlayerPrefs.SetFloat(key, levelTime);
		}

		// In lives mode, finishing a level grants a life.
		if (Config.Get<int>(Config.Property.InitialLifeCount) > 0)
			Game.lives++;
	}

	void OnDie ()
	{
		StartCoroutine(Die());
	}

	IEnumerator Die ()
	{
		InputManager.VibrateAll();
		Game.Flash();
		AudioSource.PlayClipAtPoint(dieSound, Vector3.zero, 0.2f);

		// Waits for the clip length minus the fade time, so the fade ends as the sound does. A
		// 44100-sample clip at 44100 Hz with fadeTime 0.5 waits 0.51 s.
		yield return new WaitForSeconds((float)dieSound.samples/dieSound.frequency + 0.01f - Game.fade.fadeTime);
		// Out of lives in lives mode loads scene 2; otherwise RestartLevel reloads and takes a
		// life.
		if (Game.lives == 0 && Config.Get<int>(Config.Property.InitialLifeCount) > 0)
			Game.instance.LoadLevel(2);
		else
			Game.instance.RestartLevel();
	}
	
	// Update is called once per frame
	void Update () {
		// Once this screen has requested a transition, its keys are ignored.
		if (!restarting)
		{
			if (Input.GetKeyDown(KeyCode.Escape) && !Game.fade.isFading)
				showPause = !showPause;

			if (Input.GetKeyDown(KeyCode.Q) && showPause)
			{
				restarting = true;
				Game.instance.RestartGame();
			}

			if (Input.GetKeyDown(KeyCode.R) && showEnd)
			{
				restarting = true;
				Game.instance.RestartLevel();
			}

			// Return restarts the level while it is unfinished. After finishing, Return or 2
			// seconds moves to the next level.
			if (Input.GetKeyDown(KeyCode.Return) || (showEnd && Time.time-endTime > 2))
			{
				if (showEnd)
					Game.instance.NextLevel();
				else
					Game.instance.RestartLevel();
				restarting = true;
			}
		}

		if (!Game.instance.isRestarting)
		{
			// If the rocket is stuck for over 1 s and nobody has pressed anything for 30 s, it
			// returns to the start screen.
			if (rocket.stuckTime > 1 && Game.instance.noInputTime > 30)
				Game.instance.RestartGame();

			// If the rocket is stuck and tilted more than 45° from upright, the level restarts.
			if (rocket.stuckTime > 1 && Vector3.Angle(rocket.transform.up, Vector3.up) > 45)
				Game.instance.RestartLevel();
		}

		// Pausing sets a near-zero time scale instead of 0; Update keeps running and restores 1 on
		// unpause.
		if (showPause)
			Time.timeScale = 0.00000000001f;
		else
			Time.timeScale = 1;
	}
	
	void OnGUI ()
	{
		GUI.skin = skin;

		string key = "level_" + (Application.loadedLevel - 3);
		bool hasBests = PlayerPrefs.HasKey(key);
		float best = -1;
		if (hasBests)
			best = PlayerPrefs.GetFloat(key);

		if (!restarting)
		{
			if (showPause)
				GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "ESC - Return to game\nRETURN - Restart level\nQ - Start screen", "IngameText");
			else if (showEnd)
				GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Well done!", "IngameText");
			else if (info)
				GUI.Label(new Rect(0, 0, Screen.width, Screen.height), info.text, "IngameText");
		}
		
		string time = null;
		// The timer shows only once a best time above 0 exists. It formats as mm:ss, so 75.3 s
		// gives 01:15.
		if (hasBests && best > 0)
		{
			int mins = Mathf.FloorToInt(levelTime/60);
			int secs = Mathf.FloorToInt(levelTime-mins*60);
			
			string minsStr = mins.ToString();
			if (mins < 10) minsStr = "0" + minsStr;
			string secsStr = secs.ToString();
			if (secs < 10) secsStr = "0" + secsStr;
			
			time = (minsStr) + ":" + (secsStr);
			if (isBestTime)
				time = "Best Time! " + time;
		}
		
		GUIStyle timeStyle = new GUIStyle("IngameTime");
		// In lives mode the lives count and icon replace the timer, unless a new best was just
		// set. The number is then drawn 40 pixels left.
		if (!isBestTime && Config.Get<int>(Config.Property.InitialLifeCount) > 0)
		{
			time = Game.lives.ToString();
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), livesTex, timeStyle);
			timeStyle.contentOffset = new Vector2(-40, 0);
		}

		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), time, timeStyle);
		
	}
}
