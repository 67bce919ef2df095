// Stand-in for Unity: UnityEvent, the uGUI components (mostly data holders; Button clicks, InputField text, root canvases cover the screen, a vertical layout group stacks its children) and RectTransformUtility.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		/// <summary>
		/// Only listeners added in code are kept and called, while Unity's UnityEvent also calls
		/// the persistent listeners set up in the Inspector.
		/// </summary>
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) { listeners.Add(a); }
		public void RemoveListener(UnityAction a) { listeners.Remove(a); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		/// <summary>
		/// Unlike Unity's UnityEvent&lt;T0&gt;, this stub has no RemoveListener or
		/// RemoveAllListeners, so a listener added here stays for the life of the event.
		/// </summary>
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) { listeners.Add(a); }
		public void Invoke(T0 v) { foreach (var l in listeners.ToArray()) l(v); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	[RequireComponent(typeof(RectTransform))]
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public Material material;
		public bool raycastTarget = true;
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
		public float lineSpacing = 1f;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
	}
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite;
		public Type type;
		public FillMethod fillMethod;
		public float fillAmount = 1f;
		public bool preserveAspect, fillClockwise = true, fillCenter = true;
		public int fillOrigin;
		public float pixelsPerUnitMultiplier = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public struct ColorBlock
	{
		public Color highlightedColor, pressedColor;
		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f) }; }
		}
	}

	/// <summary>An interactable control: it takes the pointer press (and is selected) unless it or a CanvasGroup above it is not interactable.</summary>
	public class Selectable : Behaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
		public bool IsInteractable()
		{
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group == null || !group.enabled) continue;
				if (!group.interactable) return false;
				if (group.ignoreParentGroups) break;
			}
			return true;
		}
		public void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>
		/// The event data is ignored, so any pointer button selects the control, while Unity's
		/// Selectable handles only the left button here.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData d) { if (IsInteractable()) Select(); }
		public virtual void OnPointerUp(PointerEventData d) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// Any pointer button raises onClick in this stub, while Unity's Button ignores clicks that
		/// are not from the left button and also fires on a submit event.
		/// </summary>
		public void OnPointerClick(PointerEventData d) { if (isActiveAndEnabled && IsInteractable()) onClick.Invoke(); }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue = 0f, maxValue = 1f;
		public bool wholeNumbers;
		float current;
		/// <summary>
		/// Setting the value only clamps, rounds and raises the event, while Unity's Slider also
		/// moves its fill and handle rects.
		/// </summary>
		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A one-line text entry: setting text shows it in textComponent, hides the placeholder while there is text, and raises onValueChanged.</summary>
	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		/// <summary>
		/// Nothing in this stub raises onEndEdit, while Unity raises it when editing of the field
		/// ends.
		/// </summary>
		public SubmitEvent onEndEdit = new SubmitEvent();
		public Text textComponent;
		public Graphic placeholder;
		string current = "";
		/// <summary>
		/// The text is stored as given, while Unity's InputField also applies its character limit
		/// and content type and drops line breaks in single-line mode.
		/// </summary>
		public string text
		{
			get { return current; }
			set
			{
				string v = value ?? "";
				if (v == current) return;
				current = v;
				if (textComponent != null) textComponent.text = v;
				if (placeholder != null) placeholder.enabled = v == "";
				onValueChanged.Invoke(v);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : Behaviour { public float preferredHeight = -1f; }
	/// <summary>When its active children change (as Unity rebuilds a layout), stacks them down from its top edge, each taking its
	/// LayoutElement's preferred height or else its own; a ContentSizeFitter fitting its height makes it as tall as they are.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class VerticalLayoutGroup : Behaviour
	{
		readonly List<(Transform child, float height)> laid_out = new List<(Transform, float)>();
		static float Height(RectTransform rt)
		{
			var element = rt.GetComponent<LayoutElement>();
			return element != null && element.preferredHeight >= 0f ? element.preferredHeight : rt.rect.height;
		}
		/// <summary>
		/// Only heights and y positions are set here, with no padding, spacing or child alignment,
		/// and child widths and x positions are left as they are, while Unity's group can control
		/// all of these.
		/// </summary>
		void LateUpdate()
		{
			var rt = (RectTransform)transform;
			var children = new List<(Transform child, float height)>();
			foreach (Transform child in rt) if (child.gameObject.activeSelf && child is RectTransform child_rt) children.Add((child, Height(child_rt)));
			if (children.Count == laid_out.Count && System.Linq.Enumerable.SequenceEqual(children, laid_out)) return;
			laid_out.Clear();
			laid_out.AddRange(children);
			var fitter = GetComponent<ContentSizeFitter>();
			if (fitter != null && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) rt.sizeDelta = new Vector2(rt.sizeDelta.x, System.Linq.Enumerable.Sum(children, c => c.height));
			float top = rt.rect.yMax;
			foreach (var (child, height) in children)
			{
				var child_rt = (RectTransform)child;
				child_rt.localPosition = new Vector3(child_rt.localPosition.x, top - (1f - child_rt.pivot.y) * child_rt.rect.height, child_rt.localPosition.z);
				top -= height;
			}
		}
	}
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : Behaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit, verticalFit;
	}

	public class CanvasScaler : Behaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public ScaleMode uiScaleMode;
		public float scaleFactor = 1f;
		public Vector2 referenceResolution = new Vector2(800f, 600f);
		public float matchWidthOrHeight;
		/// <summary>The canvas scale for the current screen (ScaleWithScreenSize matches width and height in log space, as Unity does).</summary>
		internal float Factor()
		{
			// ConstantPhysicalSize falls back to scaleFactor here, while Unity computes it from
			// the screen's DPI, and ScaleWithScreenSize here always matches width or height,
			// without Unity's Expand and Shrink modes.
			if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0f || referenceResolution.y <= 0f) return scaleFactor;
			float w = Mathf.Log(Screen.width / referenceResolution.x, 2f), h = Mathf.Log(Screen.height / referenceResolution.y, 2f);
			return Mathf.Pow(2f, Mathf.Lerp(w, h, matchWidthOrHeight));
		}
	}
	public class GraphicRaycaster : Behaviour { }

	public class Shadow : Behaviour { public Color effectColor = new Color(0f, 0f, 0f, 0.5f); }
	public class Outline : Shadow { }
}

namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	/// <summary>A root screen-space canvas covers the screen: its world units are screen pixels, centred on the screen, sized to the screen over its scale factor.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public int sortingOrder;
		public float planeDistance = 100f;
		public float scaleFactor = 1f;
		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
		public Canvas rootCanvas { get { Canvas top = this; for (Transform t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) top = c; } return top; } }

		void OnEnable() { Place(); }
		void LateUpdate() { Place(); }
		void Place()
		{
			var rt = transform as RectTransform;
			// A ScreenSpaceCamera canvas that has a camera is left where it is, while Unity places
			// it in front of that camera at planeDistance.
			if (rt == null || renderMode == RenderMode.WorldSpace || (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null) || !isRootCanvas) return;
			var scaler = GetComponent<UI.CanvasScaler>();
			if (scaler != null) scaleFactor = scaler.Factor();
			rt.sizeDelta = new Vector2(Screen.width, Screen.height) / scaleFactor;
			rt.localScale = Vector3.one * scaleFactor;
			rt.localRotation = Quaternion.identity;
			rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		}
	}
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
	}

	/// <summary>Screen and rectangle conversions: a screen-space canvas's world units are screen pixels (see Canvas), so a null camera maps world to screen 1:1.</summary>
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 world_point)
		{
			return cam == null ? new Vector2(world_point.x, world_point.y) : (Vector2)cam.WorldToScreenPoint(world_point);
		}
		static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screen_point, Camera cam, out Vector3 world_point)
		{
			world_point = Vector3.zero;
			if (cam == null) { world_point = new Vector3(screen_point.x, screen_point.y, rect.position.z); return true; }
			Ray ray = cam.ScreenPointToRay(screen_point);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float distance)) return false;
			world_point = ray.GetPoint(distance);
			return true;
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen_point, Camera cam, out Vector2 local_point)
		{
			local_point = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screen_point, cam, out Vector3 world)) return false;
			local_point = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
