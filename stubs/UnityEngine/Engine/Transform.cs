// Stand-in for Unity: Transform and RectTransform (hierarchy, local and world placement).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_transform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal void CopyInto(Transform other)
		{
			other.game_object = game_object;
			other.localPosition = localPosition; other.localRotation = localRotation; other.localScale = localScale;
			other.parent_transform = parent_transform;
			other.children.AddRange(children);
			foreach (var c in children) c.parent_transform = other;
			if (parent_transform != null) parent_transform.children[parent_transform.children.IndexOf(this)] = other;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parent_transform == null ? local : parent_transform.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 position
		{
			get { return parent_transform == null ? localPosition : parent_transform.TransformPoint(localPosition); }
			set { localPosition = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parent_transform == null ? localRotation : parent_transform.rotation * localRotation; }
			set { localRotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get { return parent_transform == null ? localScale : Vector3.Scale(parent_transform.lossyScale, localScale); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		/// <summary>
		/// Unlike Unity, where transform.up can also be set to turn the transform so its up axis
		/// points along a vector, this stub gives up a getter only.
		/// </summary>
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint(p); }
		public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }

		public Transform parent { get { return parent_transform; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.parent_transform != null) t = t.parent_transform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		/// <summary>
		/// A transform with no parent always reports index 0 here, and SetSiblingIndex does nothing
		/// for it. In Unity, root transforms are ordered among the scene's roots, and their sibling
		/// index can be read and changed.
		/// </summary>
		public int GetSiblingIndex() { return parent_transform == null ? 0 : parent_transform.children.IndexOf(this); }
		public void SetSiblingIndex(int i)
		{
			if (parent_transform == null) return;
			var list = parent_transform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(i, 0, list.Count), this);
			Loop.world_version++;
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool world_position_stays)
		{
			if (p == parent_transform) return;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			bool was_active = gameObject.activeInHierarchy;
			if (parent_transform != null) parent_transform.children.Remove(this);
			else if (p != null) Loop.Unregister(gameObject);
			parent_transform = p;
			Loop.world_version++;
			if (p != null) p.children.Add(this);
			else { gameObject.scene_handle = SceneManagement.SceneManager.active_scene_handle; Loop.Register(gameObject); }
			if (world_position_stays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
			}
			bool now_active = gameObject.activeInHierarchy;
			if (was_active != now_active) Loop.HierarchyActivationChanged(gameObject, now_active);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (var c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		// anchoredPosition is the pivot's offset from the anchors' reference point in the parent's rect (its pivot is the local origin).
		Vector3 AnchorReference()
		{
			var p = parent as RectTransform;
			if (p == null) return Vector3.zero;
			Rect r = p.rect;
			return new Vector3(r.xMin + Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) * r.width, r.yMin + Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) * r.height, 0f);
		}
		public Vector2 anchoredPosition { get { return anchoredPosition3D; } set { anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z); } }
		public Vector3 anchoredPosition3D { get { return localPosition - AnchorReference(); } set { localPosition = value + AnchorReference(); } }
		/// <summary>
		/// The size here comes from sizeDelta alone, and the anchor spread is ignored. In Unity,
		/// the rect's size is sizeDelta plus (anchorMax - anchorMin) times the parent's rect size.
		/// So stretched anchors give a smaller rect in this stub whenever anchorMin differs from
		/// anchorMax.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}
	}
}
