// Plain stand-in for the Unity engine: box physics. A collider is the axis-aligned box of its
// transform (position and scale); a CapsuleCollider is a trigger box of its radius. CharacterController.Move
// stops at solid boxes and raises OnControllerColliderHit; a controller overlapping a trigger raises
// OnTriggerEnter/Stay/Exit; Raycast tests the solid boxes. Rigidbody and collisions are data only.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		internal virtual bool isTrigger { get { return false; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		internal bool Usable { get { return !destroyed && enabled && EngineHost.ActiveInHierarchy(gameObject); } }
	}

	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		/// <summary>
		/// Every CapsuleCollider counts as a trigger and cannot be made solid, unlike Unity, where
		/// isTrigger is a settable property that is false by default.
		/// </summary>
		internal override bool isTrigger { get { return true; } }
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))) * 2f;
				return new Bounds(transform.position, new Vector3(r, r, r));
			}
		}
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 velocity { get; private set; }
		public bool isGrounded { get; private set; }

		public override Bounds bounds { get { return new Bounds(transform.position + transform.rotation * center, transform.lossyScale); } }

		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			transform.position = start + motion;
			CollisionFlags flags = CollisionFlags.None;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			foreach (Collider other in Physics.Solids())
			{
				if (other == this || other.gameObject == gameObject) continue;
				Bounds me = bounds, box = other.bounds;
				if (!me.Intersects(box)) continue;
				// push out along the axis of least overlap
				Vector3 push = Vector3.zero;
				float[] overlaps = {
					box.max.x - me.min.x, me.max.x - box.min.x,
					box.max.y - me.min.y, me.max.y - box.min.y,
					box.max.z - me.min.z, me.max.z - box.min.z };
				int axis = 0;
				for (int i = 1; i < 6; i++) if (overlaps[i] < overlaps[axis]) axis = i;
				float d = overlaps[axis] * (axis % 2 == 0 ? 1f : -1f);
				if (axis < 2) { push.x = d; flags |= CollisionFlags.Sides; }
				else if (axis < 4) { push.y = d; flags |= d > 0 ? CollisionFlags.Below : CollisionFlags.Above; }
				else { push.z = d; flags |= CollisionFlags.Sides; }
				Vector3 c = me.center;
				Vector3 point = new Vector3(Mathf.Clamp(c.x, box.min.x, box.max.x), Mathf.Clamp(c.y, box.min.y, box.max.y), Mathf.Clamp(c.z, box.min.z, box.max.z));
				transform.position = transform.position + push;
				hits.Add(new ControllerColliderHit { gameObject = other.gameObject, point = point, collider = other });
			}
			isGrounded = (flags & CollisionFlags.Below) != 0;
			velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit hit in hits)
				foreach (Component c in gameObject.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed) EngineHost.Send(c, "OnControllerColliderHit", hit);
			return flags;
		}
	}

	public class ControllerColliderHit
	{
		public GameObject gameObject { get; internal set; }
		public Vector3 point { get; internal set; }
		internal Collider collider;
	}

	public struct ContactPoint
	{
		public Collider otherCollider { get; internal set; }
		public Collider thisCollider { get; internal set; }
	}

	public class Collision
	{
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;
		/// <summary>
		/// Mass is not taken into account, while Unity's default force mode divides the force by
		/// the body's mass before scaling it by the step.
		/// </summary>
		public void AddForce(Vector3 force) { velocity = velocity + force * Time.fixedDeltaTime; }
		/// <summary>
		/// The position is ignored, so no spin results, whereas Unity also applies torque when the
		/// point is off the centre of mass.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForce(force); }
	}

	public static class Physics
	{
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

		internal static void Clear() { touching.Clear(); }

		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		/// <summary>
		/// The pairs are recorded, but no collision, trigger or ray test here reads them, so
		/// ignored layers still collide, unlike Unity.
		/// </summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
			else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
		}

		internal static IEnumerable<Collider> All() { return EngineHost.FindObjects(typeof(Collider)).Cast<Collider>().Where(c => c.Usable); }
		internal static IEnumerable<Collider> Solids() { return All().Where(c => !c.isTrigger); }

		// layers are not kept: the mask is not applied. A box holding the ray's origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float best = float.MaxValue;
			foreach (Collider c in Solids())
			{
				Bounds b = c.bounds;
				if (b.Contains(ray.origin)) continue;
				if (Slab(ray, b, out float t) && t <= distance && t < best)
				{
					best = t;
					hitInfo.point = ray.origin + ray.direction * t;
					hitInfo.collider = c;
				}
			}
			return best != float.MaxValue;
		}

		static bool Slab(Ray ray, Bounds b, out float hit)
		{
			float tMin = 0f, tMax = float.MaxValue;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			hit = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				tMin = Mathf.Max(tMin, t1); tMax = Mathf.Min(tMax, t2);
				if (tMin > tMax) return false;
			}
			hit = tMin;
			return true;
		}

		// each physics step: controllers against trigger boxes
		internal static void Step()
		{
			List<Collider> all = All().ToList();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach (Collider mover in all.Where(c => c is CharacterController))
				foreach (Collider trigger in all.Where(c => c.isTrigger && c.gameObject != mover.gameObject))
					if (mover.bounds.Intersects(trigger.bounds)) now.Add((mover, trigger));
			foreach ((Collider, Collider) pair in now)
				Tell(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach ((Collider, Collider) pair in touching.ToArray())
				if (!now.Contains(pair)) { if (!pair.Item1.destroyed && !pair.Item2.destroyed) Tell(pair, "OnTriggerExit"); }
			touching.Clear();
			touching.UnionWith(now);
		}

		static void Tell((Collider mover, Collider trigger) pair, string message)
		{
			Send(pair.trigger.gameObject, message, pair.mover);
			Send(pair.mover.gameObject, message, pair.trigger);
		}

		static void Send(GameObject go, string message, Collider other)
		{
			if (go.destroyed) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) EngineHost.Send(c, message, other);
		}
	}
}
