// Plain stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn: the texts that labels,
// boxes, buttons, text fields and windows draw are recorded per frame, and the start's clicks and
// typed text are handed to the matching button or text field.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode { StretchToFill = 0, ScaleToFit = 2 }
	public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
	public enum EventType { MouseDown = 0, mouseDown = 0, Repaint = 7 }

	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; set; }
	}

	public class Font : Object { }

	public class GUIContent
	{
		public string text;
		public Texture image;
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		internal string styleName = "";
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public bool wordWrap;
		public Font font;
		public RectOffset padding = new RectOffset(0, 0, 0, 0);
		public Vector2 contentOffset;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			styleName = other.styleName;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			font = other.font;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			contentOffset = other.contentOffset;
		}

		public static GUIStyle none { get; } = new GUIStyle();

		public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str); }

		// a plain size: 8 pixels a character, 20 a line
		public Vector2 CalcSize(GUIContent content)
		{
			string text = content.text ?? "";
			int lines = 1, longest = 0, current = 0;
			foreach (char ch in text) { if (ch == '\n') { lines++; current = 0; } else if (++current > longest) longest = current; }
			float w = longest * 8f + padding.left + padding.right, h = lines * 20f + padding.top + padding.bottom;
			if (content.image != null) { w += content.image.width; h = Mathf.Max(h, content.image.height); }
			return new Vector2(w, h);
		}
	}

	public class GUISkin : ScriptableObject
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUIStyle FindStyle(string styleName)
		{
			string key = styleName ?? "";
			if (!styles.TryGetValue(key.ToLowerInvariant(), out GUIStyle style))
				styles[key.ToLowerInvariant()] = style = new GUIStyle { styleName = key };
			return style;
		}
	}

	public sealed class GUILayoutOption { internal GUILayoutOption() { } }

	public static class GUIUtility
	{
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			Matrix4x4 m = Matrix4x4.TRS(new Vector3(pivotPoint.x, pivotPoint.y, 0), Quaternion.identity, new Vector3(scale.x, scale.y, 1))
				* Matrix4x4.TRS(new Vector3(-pivotPoint.x, -pivotPoint.y, 0), Quaternion.identity, Vector3.one);
			GUI.matrix = m * GUI.matrix;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		internal static string pendingClick, pendingText, pendingFrameClick, pendingFrameText;
		// which text field and slider (in draw order) the start's typing and sliding go to, and the value slid to
		internal static int pendingTextField, pendingFrameTextField, pendingSliderIndex = -1, pendingFrameSliderIndex = -1;
		internal static float pendingSlider, pendingFrameSlider;
		static int textFieldCount, sliderCount;
		internal static List<string> recorded = new List<string>();
		static readonly GUISkin defaultSkin = ScriptableObject.CreateInstance<GUISkin>();

		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static int depth { get; set; }
		public static GUISkin skin { get; set; } = defaultSkin;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		internal static void BeginFrame()
		{
			pendingFrameClick = pendingClick; pendingClick = null;
			pendingFrameText = pendingText; pendingText = null;
			pendingFrameTextField = pendingTextField; pendingTextField = 0;
			pendingFrameSliderIndex = pendingSliderIndex; pendingSliderIndex = -1;
			pendingFrameSlider = pendingSlider;
			textFieldCount = 0; sliderCount = 0;
		}

		// the GUI state each script's OnGUI starts with
		internal static void BeginScript(int scriptDepth)
		{
			depth = scriptDepth;
			color = Color.white; contentColor = Color.white;
			skin = defaultSkin;
			matrix = Matrix4x4.identity;
		}

		internal static void Record(string text) { if (!string.IsNullOrEmpty(text)) recorded.Add(text); }

		internal static bool Clicked(string text, Texture image)
		{
			string label = !string.IsNullOrEmpty(text) ? text : (image != null ? image.name : null);
			if (!string.IsNullOrEmpty(label)) recorded.Add("[" + label + "]");
			if (pendingFrameClick == null) return false;
			string wanted = pendingFrameClick.Trim();
			if ((text != null && text.Trim() == wanted) || (image != null && image.name == wanted)) { pendingFrameClick = null; return true; }
			return false;
		}

		internal static string Typed(string current)
		{
			if (textFieldCount++ != pendingFrameTextField || pendingFrameText == null) return current;
			string typed = pendingFrameText;
			pendingFrameText = null;
			return typed;
		}

		public static void Label(Rect position, string text) { Record(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Record(text); }
		public static void Label(Rect position, Texture image, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void Box(Rect position, string text) { Record(text); }
		public static void Box(Rect position, string text, GUIStyle style) { Record(text); }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
		public static bool Button(Rect position, string text) { return Clicked(text, null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(text, null); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Clicked(null, image); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(content.text, content.image); }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			Record(text);
			func(id);
			return clientRect;
		}

		public static void FocusWindow(int windowID) { }
		public static void BringWindowToFront(int windowID) { }
		public static void UnfocusWindow() { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }
		public static string TextArea(Rect position, string text) { return Typed(text); }
		public static string TextField(Rect position, string text) { Record(text); return Typed(text); }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return Slid(value, leftValue, rightValue); }

		internal static float Slid(float value, float leftValue, float rightValue)
		{
			if (sliderCount++ == pendingFrameSliderIndex) { value = Mathf.Clamp(pendingFrameSlider, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue)); pendingFrameSliderIndex = -1; }
			recorded.Add("<slider " + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ">");
			return value;
		}
	}

	public static class GUILayout
	{
		static GUILayoutOption Option() { return new GUILayoutOption(); }
		public static GUILayoutOption Width(float width) { return Option(); }
		public static GUILayoutOption Height(float height) { return Option(); }
		public static GUILayoutOption MinWidth(float minWidth) { return Option(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return Option(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return Option(); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Record(text); }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Record(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Clicked(text, null); }
		public static string TextField(string text, params GUILayoutOption[] options) { GUI.Record(text); return GUI.Typed(text); }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUI.Slid(value, leftValue, rightValue); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Clicked(text, null) ? !value : value; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
	}

	public static class GUILayoutUtility
	{
		public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			Vector2 size = style.CalcSize(content);
			return new Rect(0, 0, size.x, size.y);
		}
	}
}
