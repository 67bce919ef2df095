// Stand-in for Unity: the player loop (Awake/OnEnable/Start/FixedUpdate/Update/coroutines/LateUpdate/end of frame/destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		public static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return cache[(type, name)] = m;
		}
	}

	public static class Loop
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pending_destroy = new List<Object>();
		static readonly List<(Object obj, float at)> timed_destroy = new List<(Object, float)>();
		static readonly Dictionary<Type, int> order_cache = new Dictionary<Type, int>();

		/// <summary>Runs at the start of each frame, before anything else; the host uses it for input.</summary>
		public static Action frame_start;
		public static Action<Exception> exception_hook;

		/// <summary>Counts changes to the tree: objects made, parented or destroyed, components added or destroyed.</summary>
		internal static int world_version;
		/// <summary>Counts objects (de)activated and colliders enabled or disabled.</summary>
		internal static int active_version;
		internal static void Register(GameObject go) { world_version++; if (!roots.Contains(go)) roots.Add(go); }
		internal static void Unregister(GameObject go) { roots.Remove(go); }

		/// <summary>Every live object, roots in creation order, each followed by its subtree (a snapshot: safe to change the world while iterating).</summary>
		public static IEnumerable<GameObject> LiveGameObjects()
		{
			var all = new List<GameObject>();
			foreach (GameObject root in roots.ToList()) Collect(root, all);
			return all;
		}
		/// <summary>The root objects in creation order (the list itself: not to be changed while read).</summary>
		internal static List<GameObject> RootObjects() { return roots; }
		static IEnumerable<GameObject> Walk(GameObject go)
		{
			var all = new List<GameObject>();
			Collect(go, all);
			return all;
		}
		static void Collect(GameObject go, List<GameObject> into)
		{
			if (go.destroyed) return;
			into.Add(go);
			foreach (Transform c in go.transform.children) Collect(c.gameObject, into);
		}
		internal static IEnumerable<GameObject> Roots(int scene_handle) { return roots.Where(r => !r.destroyed && r.scene_handle == scene_handle).ToList(); }

		public static void Call(Component c, string message, object arg = null)
		{
			MethodInfo m = Messages.Find(c.GetType(), message);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException); }
		}
		public static void Report(Exception ex)
		{
			Debug.LogException(ex);
			exception_hook?.Invoke(ex);
		}
		internal static void Send(Behaviour b, string message)
		{
			if (message == "OnDisable") StopCoroutines(b as MonoBehaviour, null, only_inactive: true);
			Call(b, message);
		}

		static void Wake(Behaviour b)
		{
			if (b.awoken || b.destroyed) return;
			b.awoken = true;
			Call(b, "Awake");
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void ComponentAdded(Component c)
		{
			world_version++;
			if (c is Behaviour b)
			{
				behaviours.Add(b);
				if (c.gameObject.activeInHierarchy) Wake(b);
			}
		}

		internal static void HierarchyActivationChanged(GameObject go, bool now_active)
		{
			var all = Walk(go).Where(g => g == go || g.activeSelf).ToList();
			foreach (GameObject g in all)
				foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
				{
					if (b.destroyed) continue;
					if (now_active) { if (!b.awoken) Wake(b); else if (b.enabled) Send(b, "OnEnable"); }
					else if (b.awoken && b.enabled) Send(b, "OnDisable");
				}
		}

		static int Order(Type t)
		{
			if (!order_cache.TryGetValue(t, out int o))
				order_cache[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
			return o;
		}
		static List<Behaviour> ordered = new List<Behaviour>();
		static int ordered_version = -1;
		/// <summary>The behaviours that run, in execution order; they are sorted again only after the tree changed.</summary>
		static List<Behaviour> Running()
		{
			if (ordered_version != world_version)
			{
				behaviours.RemoveAll(b => b.destroyed);
				ordered = behaviours.OrderBy(b => Order(b.GetType())).ToList();
				ordered_version = world_version;
			}
			return ordered.Where(b => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy).ToList();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				var todo = Running().Where(b => !b.started).ToList();
				if (todo.Count == 0) return;
				foreach (var b in todo)
					if (!b.started && !b.destroyed && !b.gameObject.destroy_pending && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
			}
		}

		static void RunMessage(string message)
		{
			foreach (var b in Running())
				if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, message);
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Step()
		{
			Time.Advance();
			InputState.BeginFrame();
			frame_start?.Invoke();
			SceneManager.ProcessPendingLoad();
			RunStarts();
			// FixedUpdate and the physics step run exactly once per frame, whereas Unity runs them
			// as many times as the elapsed time fits whole fixed steps, which can be zero or
			// several.
			RunMessage("FixedUpdate");
			Physics.Step();
			ProcessDestroys(); // as Unity's delayed calls after the fixed step: what a trigger destroyed is gone before Update and coroutines
			RunMessage("Update");
			ResumeCoroutines(end_of_frame: false);
			RunStarts();
			RunMessage("LateUpdate");
			ResumeCoroutines(end_of_frame: true);
			ProcessDestroys();
		}

		// ---- coroutines
		public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner == null ? "null" : owner.name) + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, bool only_inactive = false)
		{
			if (owner == null) return;
			if (only_inactive && owner.gameObject.activeInHierarchy && !owner.destroyed) return;
			foreach (var co in coroutines)
				if (co.owner == owner && (routine == null || co.root == routine)) co.stopped = true;
		}

		static bool Ready(Coroutine co, bool end_of_frame)
		{
			object w = co.waiting;
			if (w is WaitForEndOfFrame) return end_of_frame;
			if (end_of_frame) return false;
			if (co.last_frame == Time.frameCount) return false;
			switch (w)
			{
				case WaitForSeconds s: return Time.time >= co.resume_at;
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		static void ResumeCoroutines(bool end_of_frame)
		{
			foreach (var co in coroutines.ToList())
			{
				if (co.owner == null || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.stopped = true;
				if (co.done || co.stopped) continue;
				if (Ready(co, end_of_frame)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done || c.stopped);
		}

		static void Advance(Coroutine co)
		{
			co.last_frame = Time.frameCount;
			while (!co.stopped)
			{
				if (co.stack.Count == 0) { co.done = true; return; }
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Report(ex); co.done = true; return; }
				if (co.stopped) return;
				if (!moved) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waiting = y;
				if (y is WaitForSeconds s) co.resume_at = Time.time + s.seconds;
				else if (y is Coroutine other && other.done) continue;
				return;
			}
		}

		// ---- destroy
		internal static void MarkDestroy(Object obj) { if (!obj.destroy_pending) { obj.destroy_pending = true; pending_destroy.Add(obj); } }
		internal static void DestroyLater(Object obj, float at) { timed_destroy.Add((obj, at)); }

		public static void ProcessDestroys()
		{
			foreach (var t in timed_destroy.Where(t => Time.time >= t.at).ToList()) { timed_destroy.Remove(t); MarkDestroy(t.obj); }
			while (pending_destroy.Count > 0)
			{
				var list = pending_destroy.ToList();
				pending_destroy.Clear();
				foreach (var o in list) if (!o.destroyed) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			world_version++;
			if (obj is GameObject go)
			{
				var all = Walk(go).ToList();
				if (go.activeInHierarchy)
					foreach (var g in all) foreach (var b in g.components.OfType<Behaviour>().ToList())
						if (b.awoken && b.enabled && g.activeInHierarchy) Call(b, "OnDisable");
				foreach (var g in all) foreach (var b in g.components.OfType<Behaviour>().ToList())
					if (b.awoken) Call(b, "OnDestroy");
				foreach (var g in all)
				{
					foreach (var c in g.components) c.destroyed = true;
					g.destroyed = true;
				}
				if (go.transform.parent_transform != null) go.transform.parent_transform.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform is silently ignored here, whereas Unity logs an error
				// saying the game object should be destroyed instead.
				if (c is Transform) return;
				if (c is Behaviour b && b.awoken)
				{
					if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		/// <summary>Clears the whole world (a fresh start in the same process).</summary>
		public static void Reset()
		{
			foreach (var r in roots.ToList()) DestroyNow(r);
			roots.Clear(); behaviours.Clear(); coroutines.Clear(); pending_destroy.Clear(); timed_destroy.Clear();
		}
	}
}
