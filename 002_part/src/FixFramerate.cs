using UnityEngine;

public class FixFramerate : MonoBehaviour
{
	int targetRate = 30;
	KeyCode key = KeyCode.F;


	float lastChange = -99;

	private void Start()
	{
	}

	private void Update()
	{
		if(Input.GetKeyDown(key))
		{
			// 0 or less means unlimited here, so each press toggles between 30 fps and uncapped.
			if(Application.targetFrameRate <= 0)
			{
				Application.targetFrameRate = targetRate;
			}

			else
			{
				Application.targetFrameRate = 0;
			}

			lastChange = Time.time;
		}
	}

	void OnGUI()
	{
		// Shows the new rate for half a second after each toggle.
		if(Time.time - lastChange < 0.5f)
		{
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Target Framerate: "+Application.targetFrameRate);
		}
	}	
}
