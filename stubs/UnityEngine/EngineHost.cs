// Plain stand-in for the Unity engine: the player loop. It keeps the live objects, sends the engine
// messages by reflection, runs frames at a fixed step (coroutines, Invoke, destroys, level loads) and
// is the start's handle on input, GUI, log and settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> behaviours = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<double, Object>> destroyQueue = new List<KeyValuePair<double, Object>>();
		static readonly List<Tuple<double, MonoBehaviour, string>> invokes = new List<Tuple<double, MonoBehaviour, string>>();
		static readonly Dictionary<Component, int> guiDepths = new Dictionary<Component, int>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static Action sceneBuilder;
		static int pendingLevel = -1;
		static bool quitSent, focusSent;
		internal static int frameCount;
		internal static double time, unscaledTime, fixedAccumulator;

		static readonly object logGate = new object();
		static List<string> log = new List<string>();
		public static event Action<string> LogWritten;

		static string prefsPath = "PlayerPrefs.txt";

		public static List<string> LastGUI { get; private set; } = new List<string>();
		public static List<string> OpenedURLs { get; } = new List<string>();
		public static bool QuitRequested { get; internal set; }
		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool IsDebugBuild { get; set; }
		public static string ResourcesRoot { get; set; } = "Assets/Resources";
		public static string PlayerPrefsPath { get { return prefsPath; } set { prefsPath = value; PlayerPrefs.Load(); } }

		public static void RegisterScene(Action build) { sceneBuilder = build; }
		public static void LoadScene() { sceneBuilder?.Invoke(); }

		// ---- input and GUI, as the start sets them ----
		public static void PressKey(KeyCode k) { Input.Press(Input.keysPressed, k); }
		public static void HoldKey(KeyCode k, bool held) { Input.Hold(Input.keysHeld, Input.keysPressed, k, held); }
		public static void PressButton(string name) { Input.Press(Input.buttonsPressed, name); }
		public static void HoldButton(string name, bool held) { Input.Hold(Input.buttonsHeld, Input.buttonsPressed, name, held); }
		public static void SetAxis(string name, float value) { lock (Input.gate) Input.axes[name] = value; }
		public static void SetMouse(float x, float y) { Input.mousePosition = new Vector3(x, y, 0); }
		public static void PressMouse(int button) { Input.Press(Input.mousePressed, button); }
		public static void Click(string textOrTextureName) { GUI.pendingClick = textOrTextureName; }
		public static void Type(string text, int field = 0) { GUI.pendingText = text; GUI.pendingTextField = field; }
		public static void Slide(int slider, float value) { GUI.pendingSliderIndex = slider; GUI.pendingSlider = value; }

		public static List<string> TakeLog()
		{
			lock (logGate) { List<string> taken = log; log = new List<string>(); return taken; }
		}

		internal static void WriteLog(string line)
		{
			lock (logGate) log.Add(line);
			LogWritten?.Invoke(line);
		}

		public static void Reset()
		{
			// Objects made HideAndDontSave (engine-side singletons) outlive a reset, as they outlive level loads.
			foreach (GameObject go in objects.ToArray()) { if (go.hideFlags == HideFlags.HideAndDontSave) continue; go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			objects.RemoveAll(go => go.destroyed); behaviours.RemoveAll(c => c.destroyed); coroutines.Clear(); destroyQueue.Clear(); invokes.Clear();
			guiDepths.Clear(); started.RemoveWhere(c => c.destroyed);
			pendingLevel = -1; quitSent = false; focusSent = false;
			frameCount = 0; time = 0; unscaledTime = 0; fixedAccumulator = 0;
			Time.timeScale = 1f; Time.fixedDeltaTime = 1f / 60f;
			Input.Clear();
			Physics.Clear();
			GUI.pendingClick = null; GUI.pendingText = null; GUI.depth = 0;
			LastGUI = new List<string>();
			TakeLog();
			OpenedURLs.Clear();
			QuitRequested = false;
			PlayerPrefs.Load();
		}

		// ---- the frame ----
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

		public static void RunFrame()
		{
			float step = Time.fixedDeltaTime;
			WWW.PaceFrame(step);
			frameCount++;
			Time.deltaTime = step * Time.timeScale;
			unscaledTime += step;
			time += Time.deltaTime;
			Input.BeginFrame();
			GUI.BeginFrame();

			if (!focusSent) { focusSent = true; foreach (Component c in Live()) Send(c, "OnApplicationFocus", true); }

			CallStarts();
			fixedAccumulator += Time.deltaTime;
			float realDelta = Time.deltaTime;
			while (fixedAccumulator >= step - 1e-6 && step > 0)
			{
				fixedAccumulator -= step;
				Time.deltaTime = step;
				foreach (Component c in Running()) Send(c, "FixedUpdate");
				Physics.Step();
				ResumeCoroutines(typeof(WaitForFixedUpdate));
			}
			Time.deltaTime = realDelta;

			CallStarts();
			foreach (Component c in Running()) Send(c, "Update");
			ResumeCoroutines(null);
			RunInvokes();
			foreach (Component c in Running()) Send(c, "LateUpdate");
			DrawGUI();
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			RunDestroys();
			Input.EndFrame();
			GUI.pendingFrameClick = null;
			GUI.pendingFrameText = null;

			if (QuitRequested && !quitSent)
			{
				quitSent = true;
				foreach (Component c in Live()) Send(c, "OnApplicationQuit");
			}
			if (pendingLevel >= 0) LoadLevelNow();
		}

		static IEnumerable<Component> Live()
		{
			foreach (Component c in behaviours.ToArray())
				if (!c.destroyed && c.awoken && ActiveInHierarchy(c.gameObject)) yield return c;
		}

		static IEnumerable<Component> Running()
		{
			foreach (Component c in Live())
				if (started.Contains(c) && (!(c is Behaviour b) || b.enabled) && !c.destroyed && ActiveInHierarchy(c.gameObject)) yield return c;
		}

		static void CallStarts()
		{
			foreach (Component c in Live())
			{
				if (started.Contains(c) || (c is Behaviour b && !b.enabled)) continue;
				started.Add(c);
				object result = Send(c, "Start");
				if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
			}
		}

		static void DrawGUI()
		{
			GUI.recorded = new List<string>();
			List<Component> drawers = Running().Where(c => FindMethod(c.GetType(), "OnGUI") != null).ToList();
			drawers = drawers.OrderByDescending(c => guiDepths.TryGetValue(c, out int d) ? d : 0).ToList();
			Event.current = new Event { type = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) ? EventType.MouseDown : EventType.Repaint };
			foreach (Component c in drawers)
			{
				if (c.destroyed) continue;
				GUI.BeginScript(guiDepths.TryGetValue(c, out int d) ? d : 0);
				Send(c, "OnGUI");
				guiDepths[c] = GUI.depth;
			}
			Event.current = null;
			LastGUI = GUI.recorded;
		}

		// ---- registry ----
		internal static void Register(GameObject go) { objects.Add(go); }

		internal static bool ActiveInHierarchy(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (!t.gameObject.activeSelf) return false;
			return true;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in rc.types)
					if (go.components.All(c => !required.IsInstanceOfType(c) || c.destroyed)) AddComponent(go, required);
			Component component = CreateComponent(go, type);
			if (ActiveInHierarchy(go)) Wake(component);
			return component;
		}

		static Component CreateComponent(GameObject go, Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = go;
			go.components.Add(component);
			behaviours.Add(component);
			return component;
		}

		static void Wake(Component c)
		{
			if (c.awoken || c.destroyed) return;
			c.awoken = true;
			Send(c, "Awake");
			if (!c.destroyed && (!(c is Behaviour b) || b.enabled)) Send(c, "OnEnable");
		}

		// SetActiveRecursively: objects that become active wake or get OnEnable; those that go
		// inactive lose their coroutines
		internal static void SetActive(GameObject go, bool state)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			List<GameObject> changed = tree.Where(g => ActiveInHierarchy(g) != state).ToList();
			foreach (GameObject g in tree) g.activeSelf = state;
			foreach (GameObject g in changed)
			{
				if (!state) { coroutines.RemoveAll(co => co.owner.gameObject == g); continue; }
				foreach (Component c in g.components.ToArray())
				{
					if (!c.awoken) Wake(c);
					else if (!(c is Behaviour b) || b.enabled) Send(c, "OnEnable");
				}
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, tree);
		}

		internal static GameObject FindGameObject(Func<GameObject, bool> match) { return FindGameObjects(match).FirstOrDefault(); }
		internal static GameObject[] FindGameObjects(Func<GameObject, bool> match)
		{
			return objects.Where(g => !g.destroyed && ActiveInHierarchy(g) && match(g)).ToArray();
		}

		internal static Object[] FindObjects(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !ActiveInHierarchy(go)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			// an array of the type asked for, as Unity's is (callers cast it)
			Object[] result = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Count) : new Object[found.Count];
			found.CopyTo(result);
			return result;
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- destroying ----
		internal static void DestroyLater(Object obj, float delay)
		{
			if ((object)obj == null) return;
			destroyQueue.Add(new KeyValuePair<double, Object>(time + delay, obj));
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<double, Object> entry in destroyQueue.ToArray())
			{
				if (entry.Key > time + 1e-6) continue;
				destroyQueue.Remove(entry);
				DestroyNow(entry.Value);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				go.transform.SetParentLocal(null);
				objects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c.awoken) Send(c, "OnDestroy");
			c.destroyed = true;
			behaviours.Remove(c);
			started.Remove(c);
			guiDepths.Remove(c);
			coroutines.RemoveAll(co => co.owner == c);
			invokes.RemoveAll(i => i.Item2 == c);
		}

		// ---- cloning (Instantiate) ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.destroyed) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(source, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs) CopyFields(pair.Key, pair.Value, map);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = rotation ?? source.transform.rotation;
			root.transform.localScale = source.transform.lossyScale;
			// a clone starts active, as an instance of a prefab does
			root.activeSelf = true;
			WakeTree(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.activeSelf = source.activeSelf;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = CreateComponent(go, c.GetType());
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CloneTree(child.gameObject, map, pairs);
				childCopy.transform.SetParentLocal(go.transform);
			}
			return go;
		}

		static void WakeTree(GameObject go)
		{
			if (!ActiveInHierarchy(go)) return;
			foreach (Component c in go.components.ToArray()) Wake(c);
			foreach (Transform child in go.transform.children.ToArray()) WakeTree(child.gameObject);
		}

		// the game's own fields are copied as Unity serializes them (public ones); the engine's own
		// components copy all their data
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Component).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!engineType && !f.IsPublic)) continue;
					object value = f.GetValue(from);
					if (engineType || Serialized(value)) f.SetValue(to, CopyValue(value, map, 0));
				}
			}
			if (to is Renderer r) r.ClearInstance();
		}

		// what Unity would serialize; other fields keep the value the new instance starts with
		static bool Serialized(object value)
		{
			if (value == null || value.GetType().IsValueType || value is string || value is Object || value is Array) return true;
			if (value is Delegate) return false;
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return true;
			if (type.Assembly == typeof(object).Assembly) return false;
			return type.Assembly == typeof(Object).Assembly || type.IsSerializable;
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null || depth > 8) return value;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (value is string || value.GetType().IsValueType || value is Delegate) return value;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			Type type = value.GetType();
			if (type.IsSerializable && type.Assembly != typeof(object).Assembly)
			{
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name)
		{
			(Type, string) key = (type, name);
			lock (methods)
			{
				if (methods.TryGetValue(key, out MethodInfo cached)) return cached;
				MethodInfo found = null;
				for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && found == null; t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
				methods[key] = found;
				return found;
			}
		}

		// calls a message with no argument
		internal static object Send(Object target, string name) { return Call(target, name, null, false, out _); }
		internal static object Send(Object target, string name, object arg) { return Call(target, name, arg, true, out _); }

		internal static object Call(Object target, string name, object arg, bool withArg, out bool found)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			found = m != null;
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { withArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
			catch (ArgumentException e) { Debug.LogError(target.GetType().Name + "." + name + ": " + e.Message); }
			return null;
		}

		internal static void SendMessage(GameObject go, string name, object value)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (c.destroyed || FindMethod(c.GetType(), name) == null) continue;
				any = true;
				Send(c, name, value);
			}
			if (!any) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine(owner, routine, methodName);
			if (owner.destroyed || !ActiveInHierarchy(owner.gameObject))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.owner == owner && (methodName == null || co.methodName == methodName)) { co.done = true; coroutines.Remove(co); }
		}

		static void Step(Coroutine co)
		{
			while (true)
			{
				if (co.routine.Count == 0) { Finish(co); return; }
				IEnumerator top = co.routine.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e.ToString()); Finish(co); return; }
				if (!more) { co.routine.Pop(); if (co.routine.Count == 0) { Finish(co); return; } continue; }
				object current = top.Current;
				if (current is IEnumerator nested) { co.routine.Push(nested); continue; }
				co.waitingFor = current;
				co.yieldFrame = frameCount;
				if (current is WaitForSeconds ws) co.resumeTime = time + ws.seconds;
				return;
			}
		}

		static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

		// kind: WaitForFixedUpdate, WaitForEndOfFrame, or null for the others (after Update)
		static void ResumeCoroutines(Type kind)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed) { coroutines.Remove(co); continue; }
				object w = co.waitingFor;
				bool ready;
				if (kind != null) ready = w != null && w.GetType() == kind;
				else if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) ready = false;
				else if (w is WaitForSeconds) ready = time >= co.resumeTime - 1e-6 && co.yieldFrame < frameCount;
				else if (w is WWW www) ready = www.isDone && co.yieldFrame < frameCount;
				else if (w is Coroutine inner) ready = inner.done;
				else ready = co.yieldFrame < frameCount;
				if (ready) Step(co);
			}
		}

		// ---- Invoke ----
		internal static void Invoke(MonoBehaviour owner, string methodName, float delay)
		{
			if (FindMethod(owner.GetType(), methodName) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			invokes.Add(Tuple.Create(time + delay, owner, methodName));
		}

		static void RunInvokes()
		{
			foreach (var entry in invokes.OrderBy(i => i.Item1).ToArray())
			{
				if (entry.Item1 > time + 1e-6) continue;
				invokes.Remove(entry);
				if (!entry.Item2.destroyed) Send(entry.Item2, entry.Item3);
			}
		}

		// ---- levels ----
		internal static void RequestLoadLevel(int level) { pendingLevel = level; }

		static void LoadLevelNow()
		{
			int level = pendingLevel;
			pendingLevel = -1;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			destroyQueue.Clear();
			LoadScene();
			foreach (Component c in Live())
			{
				object result = Send(c, "OnLevelWasLoaded", level);
				if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
			}
		}
	}
}
