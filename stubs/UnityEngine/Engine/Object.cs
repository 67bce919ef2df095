// Stand-in for Unity: the object model (Object, Component, Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int next_id = 1;
		internal int instance_id = next_id++;
		internal bool destroyed;
		internal bool destroy_pending;
		string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return instance_id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return instance_id; }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			if (t > 0f) Loop.DestroyLater(obj, Time.time + t);
			else Loop.MarkDestroy(obj);
		}
		public static void DestroyImmediate(Object obj, bool allow_assets = false) { if (!IsNull(obj)) Loop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.scene_handle = SceneManagement.SceneManager.dont_destroy_scene;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool world_position_stays) where T : Object { return (T)Cloner.Clone(original, parent, world_position_stays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, false, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, position, rotation); }
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, position, rotation); }

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static T[] FindObjectsOfType<T>(bool include_inactive) where T : Object { return FindObjectsOfType<T>(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Loop.LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed && (!(c is Behaviour b) || b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

	public class Component : Object
	{
		internal GameObject game_object;
		public GameObject gameObject { get { return game_object; } }
		public Transform transform { get { return game_object == null ? null : game_object.transform; } }
		public override string name { get { return game_object == null ? base.name : game_object.name; } set { if (game_object != null) game_object.name = value; } }
		public string tag { get { return game_object.tag; } set { game_object.tag = value; } }
		public bool CompareTag(string t) { return game_object.CompareTag(t); }
		public T GetComponent<T>() { return game_object.GetComponent<T>(); }
		public Component GetComponent(Type t) { return game_object.GetComponent(t); }
		public Component GetComponent(string t) { return game_object.GetComponent(t); }
		public bool TryGetComponent<T>(out T c) { return game_object.TryGetComponent(out c); }
		public T[] GetComponents<T>() { return game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool include_inactive = false) { return game_object.GetComponentInChildren<T>(include_inactive); }
		public T[] GetComponentsInChildren<T>(bool include_inactive = false) { return game_object.GetComponentsInChildren<T>(include_inactive); }
		public T GetComponentInParent<T>() { return game_object.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool include_inactive = false) { return game_object.GetComponentsInParent<T>(include_inactive); }
		public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { game_object.SendMessage(method, value, options); }
		public void SendMessage(string method, SendMessageOptions options) { game_object.SendMessage(method, null, options); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (game_object != null && game_object.activeInHierarchy && awoken)
					Loop.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && game_object != null && game_object.activeInHierarchy; } }
		internal bool awoken, started;
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Loop.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string method_name, object value = null)
		{
			var m = Messages.Find(GetType(), method_name);
			return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
		public void StopCoroutine(IEnumerator routine) { Loop.StopCoroutines(this, routine); }
		public void StopAllCoroutines() { Loop.StopCoroutines(this, null); }

		public void Invoke(string method_name, float time) { Loop.Invoke(this, method_name, time, -1f); }
		public void InvokeRepeating(string method_name, float time, float repeat_rate) { Loop.Invoke(this, method_name, time, repeat_rate); }
		public void CancelInvoke() { Loop.CancelInvoke(this, null); }
		public void CancelInvoke(string method_name) { Loop.CancelInvoke(this, method_name); }
		public bool IsInvoking(string method_name) { return Loop.IsInvoking(this, method_name); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			var so = new T();
			Messages.Find(typeof(T), "Awake")?.Invoke(so, null);
			return so;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
		public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) { this.order = order; } }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
}

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All)] public class PreserveAttribute : Attribute { }
}
