/*
 * Shows the end screen: a title, plus a text that becomes a format string when no lives remain.
 * Any input returns to scene 0.
 */
using UnityEngine;

public class EndGUI : MonoBehaviour {

	public GUISkin skin;
	public TextAsset info;
	public TextAsset infoTitle;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Polled every frame; Game.LoadLevel ignores repeat calls while a transition is running,
		// so a held key loads only once.
		if (InputManager.anyKey)
			Game.instance.LoadLevel(0);
	}
	
	void OnGUI ()
	{
		GUI.skin = skin;
		
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), infoTitle.text.ToUpper(), "MenuTitle");
		
		string text = string.Empty;
		// With no lives left, the info text's {0} is filled with reachedLevel+1. For example,
		// reachedLevel 4 shows 5.
		if (Game.lives == 0)
			text = string.Format(info.text, Game.reachedLevel+1);
		else
			text = info.text;
		
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), text, "MenuText");
	}
}
