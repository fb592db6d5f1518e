/*
 * Flashes a colored square beside the connection button to show a device's slot. Only one instance
 * is kept. DisplaySlotColor picks the slot's color from a fixed 15-entry table and tweens its
 * alpha up, then down after five seconds, and OnGUI draws the square whenever alpha is above zero.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;

public class BMSlotDisplay : MonoBehaviour{

	protected static BMSlotDisplay _instance;
	protected Texture2D texture;

	private static uint[] colors = new uint[] { 
		0xff6600, 0xffcc00, 0xff3399, 0xff0066, 0xcc00ff, 0x999900, 0x9999cc, 0x00cc99, 0x009900, 0x00ccff, 0x003366, 0x99ff00, 0xcc0000, 0x80cd68, 0x6600ff 
	};
	public Color CurrentSlotColor;

	public static BMSlotDisplay Instance
	{
		get
		{
			if(_instance == null)
			{
				throw new Exception("No BMSlotDisplay Created yet");
			}
			return _instance;
		}
	}

	public void Awake()
	{
		if(_instance != null)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;

		// The texture is plain white, so GUI.color alone decides the drawn color.
		texture = new Texture2D(128,128,TextureFormat.RGBA32,false);
		int i, j;
		for(i=0;i< 128;i++)
		{
			for(j=0;j< 128;j++)
			{
				texture.SetPixel (i,j, Color.white);
			}
		}
		texture.Apply();


	}

	public static Color GetSlotColor(int slotId)
	{
		// Slots count from 1 and wrap every 15. Slots 0 and 1 give index 0, slot 15 gives 14, and
		// slot 16 gives 0 again.
		int colorId = (Mathf.Max (1, slotId) - 1)%15;
		return UIntToColor (colors [colorId]);
	}
	
	public void DisplaySlotColor(int slotId )
	{
		// Calls made while the current color is still visible are ignored, so one flash runs to
		// its end before another can start.
		if (CurrentSlotColor.a == 0) {
			CurrentSlotColor = GetSlotColor(slotId);
			CurrentSlotColor.a = 0;
			ObtaNo.BMiTween.ValueTo (gameObject, ObtaNo.BMiTween.Hash ("from", 0, 
			                                                                     "to", 1.0f, 
			                                                                     "onupdate", "updateAlpha"));
		
			// The fade-out starts after a five-second delay, counted from this call.
			ObtaNo.BMiTween.ValueTo (gameObject, ObtaNo.BMiTween.Hash ("from", 1.0f, 
			                                                                     "to", 0f, 
			                                                                     "onupdate", "updateAlpha", "delay", 5));
		}
	}

	public void updateAlpha(float value)
	{
		CurrentSlotColor.a = value;
	}
	
	public void OnGUI()
	{
		if (CurrentSlotColor.a > 0) {
			Rect buttonRect = BMConnection.getInstance().ButtonRect;
			// The square is the same size as the connection button and sits directly to its right.
			buttonRect.x += buttonRect.width;
			GUI.color = CurrentSlotColor;
			GUI.DrawTexture (buttonRect, texture);
		}
	}

	private static Color UIntToColor(uint color)
	{
		// Splits 0xRRGGBB into channels. For example, 0x336699 gives r = 51/255 = 0.2, g = 102/255
		// = 0.4 and b = 153/255 = 0.6.
		float r = (float)((color & 0xFF0000)>>16)/255.0f;
		float g = (float)((color & 0x00FF00)>>8)/255.0f;
		float b = (float)((color & 0x0000FF)>>0)/255.0f;
		return new Color(r,g,b,1);
	}
}
