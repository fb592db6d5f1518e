using UnityEngine;
using System.Collections;

/// <summary>
/// The rocket game's background music: fades its AudioSource in from silence to full volume, or
/// out to a stop.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Music : MonoBehaviour
{
	public float fadeTime = 1;

	public void FadeIn()
	{
		// A new fade cancels the running one.
		StopAllCoroutines();
		if (!audio.isPlaying)
		{
			audio.volume = 0;
			audio.Play();
		}
		StartCoroutine(DoFade(1));
	}

	public void FadeOut()
	{
		StopAllCoroutines();
		StartCoroutine(DoFade(0));
	}

	IEnumerator DoFade(float toVolume)
	{
		float fromVolume = audio.volume;
		float lerp = 0;
		while (lerp < 1)
		{
			lerp = Mathf.Min(1, lerp + Time.deltaTime / fadeTime);
			audio.volume = Mathf.Lerp(fromVolume, toVolume, lerp);
			yield return 0;
		}

		if (toVolume == 0)
		{
			audio.Stop();
		}
	}
}
