/*
 * On a key press, saves a PNG under Desktop/Screenshots/<yyyy-MM-dd>/, creating the folders as
 * needed. The image comes either from Unity's built-in capture scaled by builtinSizeMultiplier, or
 * from rendering this object's camera into a temporary render texture at customCaptureWidth and
 * reading it back.
 */
using UnityEngine;
using System.IO;
using System;

public class Screenshot : MonoBehaviour 
{
	public bool useCustomMode = false;
	public KeyCode key = KeyCode.Alpha0;
	public int customCaptureWidth = 4096;
	public int builtinSizeMultiplier = 2;

	Texture2D shotTexture;

	void Start()
	{
	
	}
	
	void Update () 
	{
		if(Input.GetKeyDown(key))
		{
			string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			path += "/Screenshots";
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			path += "/"+DateTime.Now.ToString("yyyy-MM-dd");
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			// Sub-second digits in the name keep quick repeated shots from overwriting each other.
			path += "/Screenshot_" + DateTime.Now.ToString("yyyy_MM_dd-hh_mm_ss.ffff") + ".png";

			if(useCustomMode)
			{
				CaptureCustom(path, customCaptureWidth);
			}
			else
			{
				Application.CaptureScreenshot(path, builtinSizeMultiplier);
			}
		}
	}

	void CaptureCustom(string path, float width)
	{
		// The height follows the camera's aspect: a width of 4096 at 16:9 gives 2304.
		int height = Mathf.FloorToInt((float) customCaptureWidth / camera.aspect);

		// The readback texture is reused across shots and rebuilt only when the size changes.
		if(!shotTexture || shotTexture.width != customCaptureWidth || shotTexture.height != height)
		{
			if(shotTexture)
			{
				Destroy(shotTexture);
			}
			shotTexture = new Texture2D(customCaptureWidth, height, TextureFormat.RGB24, false);
		}

		var tempRT = RenderTexture.GetTemporary(customCaptureWidth, height);
		// ReadPixels copies from the active render texture, so this must be set before the read
		// below.
		RenderTexture.active = tempRT;
		camera.targetTexture = tempRT;
		camera.Render();
		// Clearing the target returns the camera to drawing on screen.
		camera.targetTexture = null;

		shotTexture.ReadPixels(new Rect(0, 0, customCaptureWidth, height),0,0,false);

		byte[] bytes = shotTexture.EncodeToPNG();
		File.WriteAllBytes(path, bytes);

		// The temporary texture is released only after the pixels are copied out.
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(tempRT);
	}
}
