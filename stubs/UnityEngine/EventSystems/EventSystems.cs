// Stand-in for Unity: uGUI's event system (EventSystem, event data, pointer handler interfaces, ExecuteEvents, input modules).
// There is no UI raycaster: the host names the object under the pointer, and EventSystem.StandIn* send it the pointer events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem event_system) { eventSystem = event_system; }
		public EventSystem eventSystem { get; private set; }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem event_system) : base(event_system) { }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T>(T handler, BaseEventData eventData);
		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick(d as PointerEventData ?? new PointerEventData(d.eventSystem));

		static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
		{
			if (go == null || !go.activeInHierarchy) return new List<T>();
			return go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
		}
		/// <summary>Sends the event to the handlers on the object itself; true if there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData data, EventFunction<T> functor) where T : IEventSystemHandler
		{
			var handlers = Handlers<T>(target);
			foreach (T h in handlers)
			{
				try { functor(h, data); }
				catch (System.Exception ex) { Loop.Report(ex); }
			}
			return handlers.Count > 0;
		}
		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }
		/// <summary>The object itself or its nearest parent that handles the event.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			return null;
		}
		/// <summary>Sends the event to the object or, failing that, to its nearest parent that handles it (as Unity bubbles); returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData data, EventFunction<T> functor) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null) Execute(handler, data, functor);
			return handler;
		}
	}

	/// <summary>Where an input module reads the pointer; a component can replace it (inputOverride).</summary>
	public class BaseInput : MonoBehaviour
	{
		public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
		public virtual bool GetMouseButton(int button) { return Input.GetMouseButton(button); }
		public virtual bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
		public virtual bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
	}

	public abstract class BaseInputModule : MonoBehaviour
	{
		public BaseInput inputOverride;
		Vector2 last_pointer;
		/// <summary>UI here has no geometry: a pointer that an override moves (a replay) leaves the UI object it was over, as the host's mouse lines do.</summary>
		void Update()
		{
			if (inputOverride == null) return;
			Vector2 pointer = inputOverride.mousePosition;
			if (pointer != last_pointer) EventSystem.StandInExit();
			last_pointer = pointer;
		}
	}
	public class StandaloneInputModule : BaseInputModule { }

	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
			set { if (value != null) { systems.Remove(value); systems.Insert(0, value); } }
		}

		public GameObject firstSelectedGameObject;
		GameObject selected;
		public GameObject currentSelectedGameObject { get { return selected; } }
		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
		/// <summary>
		/// No deselect or select events are sent to the old or new object here, unlike Unity.
		/// </summary>
		public void SetSelectedGameObject(GameObject go) { selected = go; }

		void OnEnable() { if (!systems.Contains(this)) systems.Add(this); if (selected == null) selected = firstSelectedGameObject; }
		void OnDisable() { systems.Remove(this); }

		// ---- the pointer, as the host moves it over named objects
		static GameObject hovered, pressed;
		static PointerEventData Data()
		{
			return new PointerEventData(current);
		}
		/// <summary>False when the object is inactive or a CanvasGroup above it stops raycasts, so the pointer can't reach it.</summary>
		static bool Reachable(GameObject go)
		{
			if (go == null || !go.activeInHierarchy) return false;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group == null || !group.enabled) continue;
				if (!group.blocksRaycasts) return false;
				if (group.ignoreParentGroups) break;
			}
			return true;
		}
		static List<GameObject> Chain(GameObject go)
		{
			var list = new List<GameObject>();
			for (Transform t = go == null ? null : go.transform; t != null; t = t.parent) list.Add(t.gameObject);
			return list;
		}

		/// <summary>True while the pointer is over a UI object (one the host hovered or clicked and has not left).</summary>
		public bool IsPointerOverGameObject() { return hovered != null && hovered.activeInHierarchy && hovered.transform is RectTransform; }

		/// <summary>Stand-in only: the pointer moves onto target: exit to the objects it leaves, enter to the ones it reaches (target and its parents).</summary>
		public static void StandInHover(GameObject target)
		{
			if (!Reachable(target)) target = null;
			if (target == hovered) return;
			List<GameObject> old_chain = Chain(hovered), new_chain = Chain(target);
			var data = Data();
			foreach (GameObject go in old_chain) if (go != null && !new_chain.Contains(go)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
			hovered = target;
			foreach (GameObject go in Enumerable.Reverse(new_chain)) if (!old_chain.Contains(go)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
		}
		/// <summary>Stand-in only: the pointer leaves every UI object.</summary>
		public static void StandInExit() { StandInHover(null); }

		/// <summary>Stand-in only: the button goes down over target: pointer down to it or the nearest parent that handles it. Returns the pressed object.</summary>
		public static GameObject StandInPress(GameObject target)
		{
			if (!Reachable(target)) target = null;
			StandInHover(target);
			GameObject handler = ExecuteEvents.ExecuteHierarchy(target, Data(), ExecuteEvents.pointerDownHandler);
			pressed = handler ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			if (current != null) current.SetSelectedGameObject(pressed);
			return pressed;
		}
		/// <summary>Stand-in only: the button comes up over target: pointer up to the pressed object, then a click if target's click handler is the pressed object. True if a click was sent.</summary>
		public static bool StandInRelease(GameObject target)
		{
			if (!Reachable(target)) target = null;
			StandInHover(target);
			GameObject was_pressed = pressed;
			var data = Data();
			if (was_pressed != null) ExecuteEvents.Execute(was_pressed, data, ExecuteEvents.pointerUpHandler);
			pressed = null;
			GameObject click_handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			return click_handler != null && click_handler == was_pressed && ExecuteEvents.Execute(click_handler, data, ExecuteEvents.pointerClickHandler);
		}
		/// <summary>Stand-in only: a whole click on target (enter, down, up, click, as Unity bubbles them); a Button there runs onClick when interactable.
		/// An object that is inactive or under a CanvasGroup that doesn't block raycasts can't be reached. True if a click was sent.</summary>
		public static bool StandInClick(GameObject target)
		{
			StandInPress(target);
			return StandInRelease(target);
		}
	}
}
