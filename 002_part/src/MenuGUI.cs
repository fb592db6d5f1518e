/*
 * Title screen. L loads scene 1, and starting a game goes through Game.LoadGameStart, which resets
 * lives. The prompt text depends on window focus and input config, checked in the order focus,
 * ObtaNo, then OSC. That order differs from LevelGUI, where OSC text replaces ObtaNo text.
 */
using UnityEngine;

public class MenuGUI : MonoBehaviour {

	public GUISkin skin;
	public TextAsset info;
	public TextAsset infoObtano;
	public TextAsset infoOsc;
	public TextAsset infoNoFocus;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.L))
			Game.instance.LoadLevel(1);
		
		// With OSC or ObtaNo input, any input starts the game; otherwise only Return does.
		if (Config.Get<bool>(Config.Property.OscInputEnabled) || Config.Get<bool>(Config.Property.ObtaNoEnabled))
		{
			if (InputManager.anyKey)
				Game.instance.LoadGameStart();
		}
		else
		{
			// GetKey fires every frame the key is held. LoadGameStart resets lives each time, but
			// LoadLevel ignores the repeats while fading.
			if (Input.GetKey(KeyCode.Return))
				Game.instance.LoadGameStart();
		}
	}
	
	void OnGUI ()
	{
		GUI.skin = skin;

		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Rakete".ToUpper(), "MenuTitle");

		// Without focus, the no-focus text overrides every input-specific text.
		if (!Game.focus)
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), infoNoFocus.text, "MenuText");
		else if (Config.Get<bool>(Config.Property.ObtaNoEnabled))
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), infoObtano.text, "MenuText");
		else if (Config.Get<bool>(Config.Property.OscInputEnabled))
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), infoOsc.text, "MenuText");
		else
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), info.text, "MenuText");
	}
}
