// Plain stand-in for the Unity engine: Input, fed by the start through EngineHost (held keys,
// one-frame presses, axis values, mouse).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Input holds pending presses and held items under one lock; BeginFrame copies them into
	/// per-frame sets, tagging mouse buttons and button names, so every query within a frame agrees
	/// until EndFrame.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Return = 13, Escape = 27, Minus = 45,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Equals = 61,
		C = 99, D = 100, E = 101, F = 102, J = 106, K = 107, L = 108, N = 110, Q = 113, R = 114, S = 115,
		T = 116, U = 117, X = 120,
		KeypadMinus = 269, KeypadPlus = 270, RightArrow = 275, LeftArrow = 276, LeftShift = 304
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public static class Input
	{
		internal static readonly object gate = new object();
		internal static readonly HashSet<object> keysHeld = new HashSet<object>(), keysPressed = new HashSet<object>();
		internal static readonly HashSet<object> buttonsHeld = new HashSet<object>(), buttonsPressed = new HashSet<object>();
		internal static readonly HashSet<object> mouseHeld = new HashSet<object>(), mousePressed = new HashSet<object>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		// what is down in the frame being run: "held" also holds this frame's presses
		static readonly HashSet<object> frameDown = new HashSet<object>(), frameHeld = new HashSet<object>();

		public static Vector3 mousePosition { get; internal set; }

		internal static void Press(HashSet<object> pressed, object what) { lock (gate) pressed.Add(what); }

		internal static void Hold(HashSet<object> held, HashSet<object> pressed, object what, bool state)
		{
			lock (gate)
			{
				if (state && held.Add(what)) pressed.Add(what);
				if (!state) held.Remove(what);
			}
		}

		internal static void BeginFrame()
		{
			lock (gate)
			{
				frameDown.Clear(); frameHeld.Clear();
				foreach (HashSet<object> set in new[] { keysPressed, buttonsPressed, mousePressed }) { frameDown.UnionWith(Tag(set)); frameHeld.UnionWith(Tag(set)); set.Clear(); }
				foreach (HashSet<object> set in new[] { keysHeld, buttonsHeld, mouseHeld }) frameHeld.UnionWith(Tag(set));
			}
		}

		// mouse buttons are ints: keep them apart from other values in the frame sets
		static IEnumerable<object> Tag(HashSet<object> set)
		{
			foreach (object o in set) yield return o is int i ? (object)("mouse" + i) : o is string s ? "button:" + s : o;
		}

		internal static void EndFrame() { lock (gate) { frameDown.Clear(); frameHeld.Clear(); } }

		internal static void Clear()
		{
			lock (gate)
			{
				keysHeld.Clear(); keysPressed.Clear(); buttonsHeld.Clear(); buttonsPressed.Clear();
				mouseHeld.Clear(); mousePressed.Clear(); axes.Clear(); frameDown.Clear(); frameHeld.Clear();
				mousePosition = Vector3.zero;
			}
		}

		static bool Down(object what) { lock (gate) return frameDown.Contains(what); }
		static bool Held(object what) { lock (gate) return frameHeld.Contains(what); }

		public static bool anyKey { get { lock (gate) return frameHeld.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return Down(key); }
		public static bool GetKey(KeyCode key) { return Held(key); }
		public static bool GetMouseButtonDown(int button) { return Down("mouse" + button); }
		public static bool GetMouseButton(int button) { return Held("mouse" + button); }
		public static bool GetButtonDown(string buttonName) { return Down("button:" + buttonName); }
		public static bool GetButton(string buttonName) { return Held("button:" + buttonName); }
		/// <summary>
		/// An axis never set gives 0 here, and GetAxisRaw gives the same value, whereas Unity
		/// throws for an axis that is not set up and smooths only GetAxis.
		/// </summary>
		public static float GetAxis(string axisName) { lock (gate) return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
	}
}
