// Stand-in for Unity: GameObject with its components, activation and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transform_component;
		internal int scene_handle;
		bool active_self = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] component_types)
		{
			this.name = name;
			scene_handle = SceneManager.active_scene_handle;
			bool rect = component_types.Contains(typeof(RectTransform));
			transform_component = rect ? new RectTransform() : new Transform();
			transform_component.game_object = this;
			components.Add(transform_component);
			Loop.Register(this);
			foreach (Type t in component_types)
				if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform { get { return transform_component; } }
		/// <summary>
		/// Any layer number and any tag string are accepted here, while Unity rejects layers
		/// outside 0 to 31 and throws for a tag not defined in its tag list.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform_component; t is not null; t = t.parent_transform)
					if (!t.gameObject.active_self) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (active_self == value) return;
			bool was = activeInHierarchy;
			active_self = value;
			Loop.active_version++;
			bool now = activeInHierarchy;
			if (was != now) Loop.HierarchyActivationChanged(this, now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (transform_component is RectTransform) return transform_component;
				var rt = new RectTransform();
				transform_component.CopyInto(rt);
				components[components.IndexOf(transform_component)] = rt;
				transform_component = rt;
				return rt;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			var c = (Component)Activator.CreateInstance(type, true);
			c.game_object = this;
			components.Add(c);
			Loop.ComponentAdded(c);
			return c;
		}

		static bool Usable(Component c) { return !c.destroyed; }
		public T GetComponent<T>() { foreach (var c in components) if (c is T t && Usable(c)) return t; return default(T); }
		public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && Usable(c)) return c; return null; }
		public Component GetComponent(string type) { foreach (var c in components) if (c.GetType().Name == type && Usable(c)) return c; return null; }
		public T[] GetComponents<T>() { return components.Where(c => c is T && Usable(c)).Cast<T>().ToArray(); }

		IEnumerable<GameObject> SelfAndDescendants(bool include_inactive)
		{
			if (!include_inactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in transform_component.children.ToList())
				foreach (var go in child.gameObject.SelfAndDescendants(include_inactive)) yield return go;
		}
		public T GetComponentInChildren<T>(bool include_inactive = false)
		{
			foreach (var go in SelfAndDescendants(include_inactive) ) { T t = go.GetComponent<T>(); if (t != null) return t; }
			return default(T);
		}
		public T[] GetComponentsInChildren<T>(bool include_inactive = false)
		{
			return SelfAndDescendants(include_inactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		}
		public T GetComponentInParent<T>()
		{
			// Parents are searched whether active or not, while Unity's parameterless
			// GetComponentInParent skips inactive objects.
			for (Transform t = transform_component; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] path = name.Trim('/').Split('/');
			// Loaded scenes are searched before the DontDestroyOnLoad scene, as in Unity.
			foreach (GameObject go in Loop.LiveGameObjects().OrderBy(g => g.transform.root.gameObject.scene_handle == SceneManagement.SceneManager.dont_destroy_scene ? 1 : 0))
			{
				if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = path.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == path[i]; }
				if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
			go.AddComponent<MeshRenderer>();
			// Cylinder, Plane and Quad get a BoxCollider here, whereas Unity gives a cylinder a
			// CapsuleCollider and a plane or quad a MeshCollider.
			if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
			else go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
