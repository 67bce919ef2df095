// Stand-in for Unity: Instantiate (clones a GameObject tree with its serialized field values, references inside the tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Instantiate here copies public or SerializeField fields of user types and every instance
	/// field of engine types, with references to objects inside the cloned tree remapped to their
	/// clones.
	/// </summary>
	static class Cloner
	{
		static readonly Assembly engine = typeof(Object).Assembly;

		public static Object Clone(Object original, Transform parent, bool world_stays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CloneAsset(original);

			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			if (parent != null) root.transform.SetParent(parent, world_stays);
			if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
			root.SetActive(source.activeSelf);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.SetActive(false);
			if (src.transform is RectTransform srt)
			{
				var rt = go.AddComponent<RectTransform>();
				rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
			}
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			go.layer = src.layer; go.tag = src.tag;
			map[src] = go; map[src.transform] = go.transform;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.game_object = go;
				if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
				go.components.Add(copy);
				Loop.ComponentAdded(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cgo = CloneTree(child.gameObject, map);
				cgo.transform.SetParent(go.transform, false);
				if (child.gameObject.activeSelf) cgo.SetActive(true);
			}
			return go;
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly) return false;
			// Delegate and UnityEvent fields keep the value the copy's constructor gave them,
			// while Unity's Instantiate copies a UnityEvent's persistent listeners.
			if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) return false;
			if (f.DeclaringType.Assembly == engine) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in Fields(src.GetType()))
			{
				if (!Serialized(f)) continue;
				object v = f.GetValue(src);
				if (TryCopy(v, f.FieldType, map, depth, out object copy)) f.SetValue(dst, copy);
			}
		}

		static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = v;
			if (v == null || v is string || declared.IsEnum || v.GetType().IsPrimitive) return true;
			if (v is Object o) { copy = map.TryGetValue(o, out var m) ? m : o; return true; }
			Type t = v.GetType();
			if (t.IsValueType) return true;
			if (depth > 8) return false;
			if (v is Array arr)
			{
				var a = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), t.GetElementType(), map, depth + 1, out var e)) a.SetValue(e, i);
				copy = a; return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (var item in (IList)v) { TryCopy(item, et, map, depth + 1, out var e); list.Add(e); }
				copy = list; return true;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
			{
				copy = RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, copy, map, depth + 1);
				return true;
			}
			return false;
		}

		static Object CloneAsset(Object original)
		{
			var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			for (Type t = original.GetType(); t != null; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(copy, f.GetValue(original));
			copy.instance_id = new Object().instance_id;
			copy.destroyed = false; copy.destroy_pending = false;
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
