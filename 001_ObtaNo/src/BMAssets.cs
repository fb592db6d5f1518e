/*
 * Copies the inspector-assigned font and textures into the static fields of BMErrorBox and
 * BMInfoBox on Awake, and builds a centered, white, word-wrapping text style for BMErrorBox.
 */
using UnityEngine;

public class BMAssets : MonoBehaviour {

	public Font font;
    public Texture2D FullScreenBG;
    public Texture2D closeButton;
	public Texture2D errorBackground;
    public Texture2D infoBackground;
	
	GUIStyle deviceCountStyle;
	 
	public void Awake () {
		BMErrorBox.font = font;
        BMErrorBox.closeButton = closeButton;
		BMErrorBox.background = errorBackground;
        BMErrorBox.FullScreenBG = FullScreenBG;
        BMInfoBox.FullScreenBG = FullScreenBG;
        BMInfoBox.closeButton = closeButton;
		BMInfoBox.background = infoBackground;
		deviceCountStyle = new GUIStyle();
		
		deviceCountStyle.alignment = TextAnchor.MiddleCenter;
		deviceCountStyle.font = font;
		
		deviceCountStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
		deviceCountStyle.wordWrap = true;
		// Only BMErrorBox gets this style; BMInfoBox.style and BMInfoBox.font are not assigned
		// here.
		BMErrorBox.style = deviceCountStyle;
	}
	
	
}
