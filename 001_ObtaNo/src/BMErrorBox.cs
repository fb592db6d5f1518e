/*
 * Shows one error message in a dimmed full-screen overlay until its close button is pressed.
 * ShowError hides the device list and creates an object carrying this component, and Start fades
 * in the backdrop and, after a short delay, the box. Tween callbacks write bgAlpha and alpha,
 * which drawWindow reads on each GUI pass. The static textures and style must be set before a box
 * is shown.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

public class BMErrorBox : MonoBehaviour
{
	/// <summary>
	/// While this holds a box, ShowError drops new messages instead of showing them.
	/// </summary>
	protected static BMErrorBox instance;

	protected ObtaNo.BMDevice device;
	protected string message;

	public static Texture2D FullScreenBG;
	public static Texture2D background;
	public static Texture2D closeButton;

	public static Font font;
	public static GUIStyle style;

	protected float alpha=0;
	protected float bgAlpha=0;

	public static void ShowError(string msg)
	{
		if(instance != null)
			return;
		BMDevicesAvailable.Instance.hide ();
		GameObject go = new GameObject ();
		instance = go.AddComponent<BMErrorBox> ();
		instance.message = msg;
	}
	
	protected void Start()
	{
		ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash(   "from",bgAlpha,
		                                                                   "to", 1,
		                                                                   "onupdate","OnUpdateBG",
		                                                                   "name", "bgAlpha", 
		                                                                   "time", 0.5f, 
		                                                                   "ignoretimescale", true,
		                                                                   "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));
		
		
		// The box's fade starts 0.35 seconds after the backdrop's fade. Both last 0.5 seconds and
		// ignore the time scale.
		StartCoroutine(delayAlpha(0.35f,1));
	}
	
	
	protected void Hide()
	{

		BMConnection.getInstance().hasFatalError = false;
		Destroy(gameObject);

	}
	
	protected IEnumerator delayAlpha(float delay, float target)
	{
		// Real time keeps the delay running even when the time scale is zero, like the tweens it
		// starts.
		float st = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup < st+delay)
		{
			yield return new WaitForEndOfFrame();
		}
		
		ObtaNo.BMiTween.ValueTo(gameObject, ObtaNo.BMiTween.Hash(   "from",alpha,
		                                                                   "to", target,
		                                                                   "onupdate","OnUpdateAlpha",
		                                                                   "name", "alpha", 
		                                                                   "time", 0.5f, 
		                                                                   "ignoretimescale", true,
		                                                                   "oncomplete", "OnCompleteAlpha",
		                                                                   "easetype", ObtaNo.BMiTween.EaseType.easeOutSine));

		yield return null;
	}
	
	
	public void OnGUI()
	{
		// A lower depth draws in front of OnGUI calls with higher depth, keeping the overlay above
		// other immediate-mode GUI.
		GUI.depth = -1000;
		
		drawWindow (0);

	}
	
	protected void drawWindow(int id)
	{
		int width = background.width;
		int height = background.height;
		// Puts the close button 70 pixels in from the box's right edge and 25 below its top. A
		// 400x300 box on a 1024x768 screen gives xPos = 312 + 400 - 70 = 642 and yPos = 234 + 25 =
		// 259.
		float xPos = (Screen.width- width)*0.5f+width-70;
		float yPos = (Screen.height- height)*0.5f+25;
		if (alpha == 0 && bgAlpha == 0)
			return; 
		// Scale runs from 0.9 at alpha 0 to 1.0 at alpha 1, so the box grows slightly as it fades
		// in. At alpha 0.5 it is 0.95.
		float ourAlpha = alpha * 0.1f + 0.9f;
		GUI.color = new Color(1,1,1,bgAlpha);
		GUI.DrawTexture(new Rect(0,0, Screen.width, Screen.height), FullScreenBG);
		// This is applied after the backdrop is drawn, so only the box, its text and the close
		// button are scaled around the screen center.
		GUIUtility.ScaleAroundPivot(new Vector2(ourAlpha,ourAlpha), new Vector2(Screen.width *0.5f, Screen.height*0.5f));
		GUI.depth = -1001;
		GUI.color = new Color(1,1,1,alpha);
		GUI.BeginGroup(new Rect((Screen.width- width)*0.5f, (Screen.height- height)*0.5f, width, height));
		GUI.DrawTexture(new Rect(0, 0, width, height), background);
		
		GUI.Label(new Rect(30, 130, (width - 30), 200), message,style);
		GUI.EndGroup();
		
		if (GUI.Button(new Rect(xPos, yPos, closeButton.width, closeButton.height), closeButton,"label"))
		{
			Hide();
		}

	}
	
	protected void OnUpdateBG(float amt){
		
		bgAlpha = amt;
	}
	protected void OnUpdateAlpha(float amt){
		
		alpha = amt;
	}
	protected void OnCompleteAlpha(){

		// A box faded out to nothing is gone.
		if(alpha == 0)
			Destroy(gameObject);
	}
    
}
