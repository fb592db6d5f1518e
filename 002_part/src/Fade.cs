/*
 * Draws a full-screen black texture whose alpha is driven by coroutines. Elapsed time comes from
 * realtimeSinceStartup deltas measured in Update, so Time.timeScale does not scale the fade. The
 * alpha starts at 1, so the screen stays black until FadeIn is called. FadeOut runs its callback
 * only after it reaches full black.
 */
using UnityEngine;
using System.Collections;

public class Fade : MonoBehaviour
{
	public Texture2D black;
	float realDeltaTime = 0;

	float lastRealtimeSinceStartup = 0;

	float fadeAlpha = 1;
	public float fadeTime = 0.3f;

	public bool isFading { get; private set; }

	private void Start()
	{
		lastRealtimeSinceStartup = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		realDeltaTime = Time.realtimeSinceStartup - lastRealtimeSinceStartup;
		lastRealtimeSinceStartup = Time.realtimeSinceStartup;
	}

	void OnGUI()
	{
		// The lower depth draws this overlay above OnGUI layers that have a higher depth.
		GUI.depth = -2;
		GUI.color = new Color(0,0,0,fadeAlpha);
		GUIStyle gs = new GUIStyle();
		gs.normal.background = black;
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "", gs);
	}

	public void FadeIn()
	{
		// Cancelling the running fade stops two coroutines from fighting over fadeAlpha. A
		// cancelled FadeOut never invokes its callback.
		StopAllCoroutines();
		StartCoroutine(DoFade(0));
	}

	public void FadeOut(System.Action callback)
	{
		StopAllCoroutines();
		StartCoroutine(DoFade(1, callback));
	}

	IEnumerator DoFade(float toAlpha)
	{
		return DoFade(toAlpha, null);
	}

	IEnumerator DoFade(float toAlpha, System.Action callback)
	{
		isFading = true;

		float lerp = 0;
		while(lerp < 1)
		{
			// With fadeTime 0.3 at 60 fps, lerp grows by about 0.056 per frame, so the fade
			// finishes in about 18 frames.
			lerp += realDeltaTime / fadeTime;
			// Lerping from the current alpha rather than the start value eases the curve. The
			// alpha lands exactly on toAlpha once lerp reaches 1.
			fadeAlpha = Mathf.Lerp(fadeAlpha, toAlpha, lerp);
			yield return 0;
		}

		isFading = false;

		if(callback != null)
		{
			callback();
		}
	}
}
