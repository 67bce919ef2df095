// Stand-in for Unity: colliders with world bounds, raycasts against them and trigger messages between overlapping colliders. No rigid-body solver beyond moving by velocity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
	public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotation = 112, FreezeAll = 126 }

	public class Collider : Component
	{
		bool enabled_self = true;
		public bool enabled { get { return enabled_self; } set { enabled_self = value; Loop.active_version++; } }
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		/// <summary>
		/// The base collider has zero-size bounds at its position; only box and sphere colliders
		/// give a real extent.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Vector3 ClosestPoint(Vector3 p) { return bounds.ClosestPoint(p); }
		public Vector3 ClosestPointOnBounds(Vector3 p) { return bounds.ClosestPoint(p); }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				// the world box of the collider: its centre, and the extent of the transformed box along each axis
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 extent = new Vector3(
					Mathf.Abs(m.m00) * size.x + Mathf.Abs(m.m01) * size.y + Mathf.Abs(m.m02) * size.z,
					Mathf.Abs(m.m10) * size.x + Mathf.Abs(m.m11) * size.y + Mathf.Abs(m.m12) * size.z,
					Mathf.Abs(m.m20) * size.x + Mathf.Abs(m.m21) * size.y + Mathf.Abs(m.m22) * size.z);
				return new Bounds(m.MultiplyPoint(center), extent);
			}
		}
	}
	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 ls = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(ls.x), Mathf.Max(Mathf.Abs(ls.y), Mathf.Abs(ls.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * r * 2f);
			}
		}
	}
	/// <summary>
	/// The capsule is treated as a sphere with no height or axis, whereas Unity's capsule extends
	/// along its height.
	/// </summary>
	public class CapsuleCollider : SphereCollider { }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic, useGravity = true;
		public float drag, angularDrag = 0.05f;
		public RigidbodyConstraints constraints;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static bool autoSimulation = true;
		public static bool queriesHitTriggers = true;
		public static bool queriesHitBackfaces;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static List<Collider> colliders = new List<Collider>(), live = new List<Collider>();
		static List<Rigidbody> bodies = new List<Rigidbody>();
		static int colliders_version = -1;
		static (int, int) live_version = (-1, -1);
		/// <summary>Walks the tree for its colliders and bodies again only after an object, a component or a parent changed.</summary>
		static void Refresh()
		{
			if (colliders_version == Loop.world_version) return;
			colliders = new List<Collider>();
			bodies = new List<Rigidbody>();
			foreach (GameObject root in Loop.RootObjects()) Collect(root);
			colliders_version = Loop.world_version;
		}
		/// <summary>The live colliders in hierarchy order: roots in creation order, each followed by its subtree; filtered
		/// again after something was made, destroyed, (de)activated or enabled.</summary>
		static List<Collider> All()
		{
			Refresh();
			if (live_version != (Loop.world_version, Loop.active_version))
			{
				live = colliders.Where(c => c.enabled && !c.destroyed && c.gameObject.activeInHierarchy).ToList();
				live_version = (Loop.world_version, Loop.active_version);
			}
			return live;
		}
		static void Collect(GameObject g)
		{
			if (g.destroyed) return;
			foreach (Component c in g.components)
				if (c is Collider collider) colliders.Add(collider);
				else if (c is Rigidbody body) bodies.Add(body);
			foreach (Transform t in g.transform.children) Collect(t.gameObject);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float max_distance = Mathf.Infinity, int layer_mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			var hits = new List<RaycastHit>();
			foreach (var c in All())
			{
				if ((layer_mask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
				Bounds b = c.bounds;
				// Every collider is hit as its world-aligned bounding box, so a sphere or a
				// rotated box is hit in its box's corners, whereas Unity tests the true shape; the
				// normal is the box face nearest the hit point.
				if (!b.IntersectRay(ray, out float d) || d > max_distance) continue;
				Vector3 p = ray.GetPoint(d);
				Vector3 n = p - b.center;
				Vector3 e = b.extents;
				Vector3 rel = new Vector3(e.x == 0 ? 0 : n.x / e.x, e.y == 0 ? 0 : n.y / e.y, e.z == 0 ? 0 : n.z / e.z);
				Vector3 normal = Mathf.Abs(rel.x) >= Mathf.Abs(rel.y) && Mathf.Abs(rel.x) >= Mathf.Abs(rel.z) ? new Vector3(Mathf.Sign(rel.x), 0, 0)
					: Mathf.Abs(rel.y) >= Mathf.Abs(rel.z) ? new Vector3(0, Mathf.Sign(rel.y), 0) : new Vector3(0, 0, Mathf.Sign(rel.z));
				hits.Add(new RaycastHit { collider = c, point = p, normal = normal, distance = d });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float max_distance = Mathf.Infinity, int layer_mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var all = RaycastAll(ray, max_distance, layer_mask, q);
			hit = all.FirstOrDefault();
			return all.Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float max_distance = Mathf.Infinity, int layer_mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hit, max_distance, layer_mask, q);
		}
		/// <summary>The nearest hits that fit, the nearest last: Unity gives no order, and the game's loops let the last hit win.</summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float max_distance = Mathf.Infinity, int layer_mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var all = RaycastAll(ray, max_distance, layer_mask, q);
			int n = Mathf.Min(all.Length, results.Length);
			for (int i = 0; i < n; i++) results[i] = all[n - 1 - i];
			return n;
		}
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float max_distance = Mathf.Infinity, int layer_mask = DefaultRaycastLayers)
		{
			return RaycastNonAlloc(new Ray(origin, direction), results, max_distance, layer_mask);
		}

		/// <summary>Moves bodies by their velocity and sends trigger messages for pairs that start, stay and stop overlapping.</summary>
		public static void Simulate(float step)
		{
			Refresh();
			// Bodies only fall under gravity and slow by linear drag; angular velocity, angular
			// drag and constraints are ignored, and bodies never collide or push each other,
			// unlike Unity's solver.
			foreach (var rb in bodies.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList())
			{
				if (rb.isKinematic) continue;
				if (rb.useGravity) rb.velocity += gravity * step;
				rb.velocity *= Mathf.Max(0f, 1f - rb.drag * step);
				if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * step;
			}
			// bounds and bodies read once per step; a pair holds a trigger and a body, so only the colliders on a body are
			// tested against the rest, and the pairs are kept in the order an all-pairs loop finds them
			var cols = All().Select(c => (collider: c, bounds: c.bounds, body: c.attachedRigidbody != null)).ToList();
			var found = new SortedSet<(int, int)>();
			for (int k = 0; k < cols.Count; k++)
			{
				if (!cols[k].body) continue;
				for (int o = 0; o < cols.Count; o++)
				{
					int i = System.Math.Min(k, o), j = System.Math.Max(k, o);
					Collider a = cols[i].collider, b = cols[j].collider;
					// Only pairs with a trigger are found, so two solid colliders never get
					// OnCollision messages, which Unity sends.
					if (!a.isTrigger && !b.isTrigger) continue;
					if (a.gameObject == b.gameObject || !cols[i].bounds.Intersects(cols[j].bounds)) continue;
					found.Add((i, j));
				}
			}
			var now = new HashSet<(Collider, Collider)>();
			foreach (var (i, j) in found) now.Add((cols[i].collider, cols[j].collider));
			foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
				if (pair.Item1 != null && pair.Item2 != null) Notify(pair, "OnTriggerExit");
			touching.Clear();
			touching.UnionWith(now);
		}
		static void Notify((Collider a, Collider b) pair, string message)
		{
			foreach (var c in pair.a.gameObject.components.ToList()) if (c is MonoBehaviour && !c.destroyed) Loop.Call(c, message, pair.b);
			if (pair.a == null || pair.b == null) return;
			foreach (var c in pair.b.gameObject.components.ToList()) if (c is MonoBehaviour && !c.destroyed) Loop.Call(c, message, pair.a);
		}
		internal static void Step() { if (autoSimulation) Simulate(Time.fixedDeltaTime); }
	}
}
