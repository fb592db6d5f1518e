/*
 * A single Game object persists across scene loads and owns the shared Fade and Music children. It
 * holds static run state: lives, the highest level reached, menu and focus flags. Every scene
 * change goes through fade.FadeOut with a callback that loads the scene and clears isRestarting.
 * Until that callback runs, further load requests are ignored. After each load it waits three
 * frames, fades in, and picks the music state for that scene.
 */
using UnityEngine;
using System.Collections;

public class Game : MonoBehaviour {

	public static Game instance;
	public static Fade fade;
	public static Music music;
	public bool isRestarting { get; private set; }
	
	public float lastInputTime { get; private set; }
	/// <summary>
	/// Seconds since the last input, counted from the frame-time clock.
	/// </summary>
	public float noInputTime {
		get {
			return Time.time - lastInputTime;
		}
	}
	public static bool isMenu { get; private set; }

	public static int lives { get; set; }
	public static int reachedLevel { get; private set; }
	public static bool focus { get; private set; }

	void Awake ()
	{
		// We're already there? (menu and such)
		if (instance) {
			Destroy(gameObject);
			return;
		}
		instance = this;

		// Do not destroy yourself
		DontDestroyOnLoad(gameObject);

		fade = GetComponentInChildren<Fade>();
		music = GetComponentInChildren<Music>();
	}
		
	void OnApplicationFocus (bool newFocus)
	{
		focus = newFocus;
		// The cursor is shown only while the window lacks focus.
		Screen.showCursor = !focus;
	}

	// Use this for initialization
	IEnumerator Start () {
		// Dirty version stuff
		PlayerPrefs.SetInt("version", 1);

		// In a menu scene, Update counts every frame as input, so noInputTime stays near zero
		// there.
		isMenu = FindObjectOfType(typeof(MenuGUI)) != null;

		yield return 0;
		yield return 0;
		yield return 0;

		fade.FadeIn();
	}
	
	IEnumerator OnLevelWasLoaded (int levelId) {
		isMenu = FindObjectOfType(typeof(MenuGUI)) != null;

		yield return 0;
		yield return 0;
		yield return 0;
		
		fade.FadeIn();

		// Scenes 0 and 1 fade the music out; every other scene fades it in.
		if (levelId == 0 || levelId == 1)
			music.FadeOut();
		else
			music.FadeIn();

		// Clears any pause time scale left by the previous scene.
		Time.timeScale = 1;

		// Game levels start at scene 3, so scene 7 gives 4. Max keeps the highest value, and menu
		// scenes give negatives that never lower it.
		reachedLevel = Mathf.Max(Application.loadedLevel-3, reachedLevel);
	}
	
	// Update is called once per frame
	void Update () {
		if (InputManager.anyKey || isMenu)
			lastInputTime = Time.time;

		// Holding N, E, X and T together skips to the next level.
		if (Input.GetKey(KeyCode.N) && Input.GetKey(KeyCode.E) && Input.GetKey(KeyCode.X) && Input.GetKey(KeyCode.T))
			NextLevel();

		// Eases the background back to black at a rate of deltaTime*3, undoing Flash.
		Camera.main.backgroundColor = Color.Lerp(Camera.main.backgroundColor, Color.black, Time.deltaTime*3);
	}

	public void LoadLevel (int levelId)
	{
		if (isRestarting)
			return;

		isRestarting = true;
		// Stops fade-in coroutines still pending from OnLevelWasLoaded before the new transition
		// starts.
		StopAllCoroutines();

		fade.FadeOut(delegate { Application.LoadLevel(levelId); instance.isRestarting = false; });
	}
	
	public void NextLevel ()
	{
		if (isRestarting)
			return;

		isRestarting = true;
		StopAllCoroutines();

		// After the last scene it wraps to scene 0.
		fade.FadeOut(delegate { if (Application.loadedLevel < Application.levelCount-1) Application.LoadLevel(Application.loadedLevel+1); else Application.LoadLevel(0); instance.isRestarting = false; });
	}

	public void RestartLevel ()
	{
		if (isRestarting)
			return;

		isRestarting = true;
		StopAllCoroutines();

		// Each restart costs a life, decremented just before the reload.
		fade.FadeOut(delegate { lives--; Application.LoadLevel(Application.loadedLevel); instance.isRestarting = false; });
	}
	
	public void LoadGameStart ()
	{
		// Lives and reachedLevel are reset even during a running transition, because only
		// LoadLevel checks isRestarting.
		lives = Config.Get<int>(Config.Property.InitialLifeCount);
		reachedLevel = 0;

		LoadLevel(3);
	}

	public void RestartGame ()
	{
		if (isRestarting)
			return;

		isRestarting = true;
		StopAllCoroutines();

		fade.FadeOut(delegate { Application.LoadLevel(0); instance.isRestarting = false; });
	}

	public static void Flash ()
	{
		Camera.main.backgroundColor = Color.white * 0.3f;
	}
}
