/*
 * Turns a hint type into a fixed message and shows it through the player's message display for
 * three seconds; types without a case show nothing.
 */
using UnityEngine;

public class HintManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	
	public static void TryHint(HintType type)
	{
		string text = null;
		switch(type)
		{
			case HintType.Steer:
				text = "Left/Right Keys To Steer";
			break;
			case HintType.Jump:
				text =  "[up arrow] Activate Jump";
			break;
			
			case HintType.AvoidClouds:
			text = "Avoid The Shadows!";
				break;
		}

		if(text!=null){
			float timeout = 3.0f;
			GameState.Instance().mPlayer.SetPlayerMessage(text,timeout,0,false);
		}
		
	}
}
