// Plain stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform) over the registry kept by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 13 }
	public enum Space { World = 0, Self = 1 }

	public class Object
	{
		internal bool destroyed;
		string objectName = "";
		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { EngineHost.DestroyLater(obj, 0f); }
		public static void Destroy(Object obj, float t) { EngineHost.DestroyLater(obj, t); }
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { EngineHost.KeepOnLoad(target); }
		public static Object Instantiate(Object original) { return EngineHost.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineHost.Clone(original, position, rotation); }
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static Object[] FindObjectsOfType(Type type) { return EngineHost.FindObjects(type); }

		// a copy of a non-scene object (material, texture, clip ...)
		internal virtual Object CloneAsset() { Object copy = (Object)MemberwiseClone(); return copy; }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool keepOnLoad;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			EngineHost.Register(this);
		}

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
		/// the project's tag list.
		/// </summary>
		public string tag { get { return tagName; } set { tagName = value; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t && !c.destroyed) return t;
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)EngineHost.AddComponent(this, typeof(T)); }

		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default(T); }

		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			CollectInChildren(found);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found)
		{
			if (!activeSelf) return;
			foreach (Component c in components)
				if (c is T t && !c.destroyed) found.Add(t);
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.CollectInChildren(found);
		}

		public void SetActiveRecursively(bool state) { EngineHost.SetActive(this, state); }

		public void SendMessage(string methodName) { EngineHost.SendMessage(this, methodName, null); }
		public void SendMessage(string methodName, object value) { EngineHost.SendMessage(this, methodName, value); }

		public static GameObject Find(string name) { return EngineHost.FindGameObject(g => g.name == name); }
		/// <summary>
		/// Here a tag is only compared as a string, so a tag that is not defined gives null, unlike
		/// Unity, which throws for it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return EngineHost.FindGameObject(g => g.tag == tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineHost.FindGameObjects(g => g.tag == tag); }
	}

	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;

		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		/// <summary>
		/// A plain string comparison, so an undefined tag just gives false here, whereas Unity
		/// reports an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return owner.tag == tag; }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				// Only switching on sends a message; switching off sends no OnDisable here, unlike
				// Unity, which calls OnDisable when a behaviour is disabled.
				if (value && awoken && EngineHost.ActiveInHierarchy(owner)) EngineHost.Send(this, "OnEnable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
		public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

		Coroutine StartCoroutine(string methodName, object value, bool withValue)
		{
			IEnumerator routine = EngineHost.Call(this, methodName, value, withValue, out bool found) as IEnumerator;
			if (!found || routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return new Coroutine(this, null, methodName) { done = true };
			}
			return EngineHost.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { EngineHost.Invoke(this, methodName, time); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			T instance = (T)Activator.CreateInstance(typeof(T), true);
			EngineHost.Send(instance, "Awake");
			EngineHost.Send(instance, "OnEnable");
			return instance;
		}
	}

	// Yield instructions of coroutines
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> routine = new Stack<IEnumerator>();
		internal bool done;
		internal object waitingFor;
		internal double resumeTime;
		internal int yieldFrame;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			if (routine != null) this.routine.Push(routine);
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;
		public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { types = new[] { requiredComponent, requiredComponent2 }; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The menu name is dropped, which does no harm here because in Unity it only places the
		/// component in the editor's Add Component menu.
		/// </summary>
		public AddComponentMenu(string menuName) { }
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = value != null ? value.lossyScale : Vector3.one;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
		}

		internal void SetParentLocal(Transform value)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}

		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		/// <summary>
		/// This is internal in this stub, though Unity exposes lossyScale as a public read-only
		/// property.
		/// </summary>
		internal Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

		/// <summary>
		/// This is internal here, while Unity's TransformPoint is public.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Divide(v.x, localScale.x), Divide(v.y, localScale.y), Divide(v.z, localScale.z));
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 forwardDirection = worldPosition - position;
			if (forwardDirection.sqrMagnitude > 1E-10f) rotation = Quaternion.LookRotation(forwardDirection, worldUp);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}
}
