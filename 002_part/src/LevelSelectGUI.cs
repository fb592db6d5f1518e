/*
 * Picks a level using PlayerPrefs keys level_n. A key's presence unlocks level n, and a value
 * above 0 is its best time. Selection n loads scene n+3, matching the offset LevelGUI uses when
 * saving.
 */
using UnityEngine;

public class LevelSelectGUI : MonoBehaviour {

	public GUISkin skin;
	
	int selection;
	int levelCount;

	// Use this for initialization
	void Start () {
		// Counts selectable levels as the number of scenes minus 4.
		levelCount = Application.levelCount-4;
		
		SetDefaultUnlocks();
	}
	
	// Update is called once per frame
	void Update () {
	
		if (Input.GetKeyDown(KeyCode.RightArrow))
			selection++;

		if (Input.GetKeyDown(KeyCode.LeftArrow))
			selection--;

		if (Input.GetKeyDown(KeyCode.Escape))
			Game.instance.RestartGame();

		if (Input.GetKeyDown(KeyCode.Return))
		{
			// A level opens if its own key or the previous level's key exists, so saving level n
			// unlocks level n+1.
			if (PlayerPrefs.HasKey("level_" + (selection-1)) ||
				PlayerPrefs.HasKey("level_" + (selection)))
			{
				Game.instance.LoadLevel(selection+3);
			}
		}
		
		// Keeps the selection between 0 and levelCount-1.
		selection = Mathf.Clamp(selection, 0, levelCount-1);

		// Holding U, L and K marks every level unlocked with a 0 time.
		if (Input.GetKey(KeyCode.U) && Input.GetKey(KeyCode.L) && Input.GetKey(KeyCode.K))
		{
			for (int a = 0; a < levelCount; a++)
			{
				string key = "level_" + (a);
				
				if (!PlayerPrefs.HasKey(key))
					PlayerPrefs.SetFloat(key, 0);
			}
		}
		
		// Holding C, L and R wipes all saved prefs, then restores the default unlocks.
		if (Input.GetKey(KeyCode.C) && Input.GetKey(KeyCode.L) && Input.GetKey(KeyCode.R))
		{
			PlayerPrefs.DeleteAll();
			SetDefaultUnlocks();
		}
	}
	
	void OnGUI ()
	{
		GUI.skin = skin;
		
		string levelstr = (selection+1).ToString();
		
		string text = "Select level: " + levelstr;
		
		string key = "level_" + (selection);
		if (PlayerPrefs.HasKey(key))
		{
			float best = PlayerPrefs.GetFloat(key);
			
			if (best > 0.0001f)
			{
				// For 75.25 s this gives mins 1, secsFloat 15.25, secs 15 and millisecs 250, shown
				// as 01:15:250.
				int mins = Mathf.FloorToInt(best/60);
				float secsFloat = best-mins*60;
				int secs = Mathf.FloorToInt(secsFloat);
				int millisecs = Mathf.FloorToInt((secsFloat-secs)*1000);
				
				string minsStr = mins.ToString();
				if (mins < 10) minsStr = "0" + minsStr;
				string secsStr = secs.ToString();
				if (secsFloat < 10) secsStr = "0" + secsStr;
				string millisecsStr = millisecs.ToString();
				// Pads milliseconds to three digits, so 5 becomes 005.
				if (millisecs < 10) millisecsStr = "0" + millisecsStr;
				if (millisecs < 100) millisecsStr = "0" + millisecsStr;
				
				text += "\nBest Time: " + (minsStr) + ":" + (secsStr) + ":" + (millisecsStr);
			}
			else
				text += "\n";
		}
		else
		{
			// Shown as LOCKED unless the previous level has a key.
			if (PlayerPrefs.HasKey("level_" + (selection-1)))
				text += "\n";
			else
				text += "\nLOCKED";
		}
		
		text += "\n\nLEFT / RIGHT - Select\nRETURN - Start\nESC - Back";
		
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), text, "MenuTextCenter");
	}

	void SetDefaultUnlocks ()
	{
		// The first ten levels always stay unlocked.
		for (int a = 0; a < 10; a++)
		{
			string key = "level_" + (a);
			
			if (!PlayerPrefs.HasKey(key))
				PlayerPrefs.SetFloat(key, 0);
		}
	}
}
