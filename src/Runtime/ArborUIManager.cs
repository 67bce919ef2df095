/*
 * Runs one screen-space overlay canvas that opens, stacks and closes menus built at runtime from
 * ArborMenuConfig objects. Open menus are held as ArborMenuInfo entries in named stacks in a
 * static dictionary. RequestMenu builds each menu's objects and pushes its entry, while the Close*
 * methods and PopMenuStack take entries down again. The helper builders (SimpleNotification,
 * SimpleMenu and the coroutines) only fill a config and call RequestMenu. Awake must run first,
 * because the static getters and RequestMenu read fields of the singleton it sets.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using MoonSharp.Interpreter;

public class ArborUIManager : MonoBehaviour {

	/// <summary>
	/// Instantiated in Awake only when no object named "_ArborEventSystem" exists yet in the scene.
	/// </summary>
	public GameObject default_event_system_prefab;
	public Font text_font;
	public Sprite default_button_sprite;
	public AnimationCurve ease_in;
	public AnimationCurve ease_out;
	public Sprite reusable_square_shadow;
	private RectTransform canvas_root;
	/// <summary>
	/// Set by the first Awake to run; any later manager destroys itself, so every static accessor
	/// reads this one object.
	/// </summary>
	private static ArborUIManager instance;
	private Canvas canvas;
	/// <summary>
	/// Maps a stack name to its open menus, with the most recent on top; PopMenuStack removes a key
	/// once its stack is empty.
	/// </summary>
	private static Dictionary<string,Stack<ArborMenuInfo>> menus = new Dictionary<string, Stack<ArborMenuInfo>>();

	public static void CloseMenuStack (string stack_name) {
		if (!menus.ContainsKey(stack_name)) {
			return;
		}
		// Copies the stack so the loop runs over a snapshot that any change Close makes to menus
		// does not affect; Stack enumeration yields the topmost menu first.
		List<ArborMenuInfo> all_in_menu = new List<ArborMenuInfo>(menus[stack_name]);
		foreach (ArborMenuInfo info in all_in_menu) {
			info.Close();
		}
	}

	public static void CloseAllMenuStacks () {
		// Keys are copied for the same reason: closing entries may remove keys from menus during
		// the loop.
		List<string> keys = new List<string>(menus.Keys);
		foreach (string stack_name in keys) {
			List<ArborMenuInfo> all_in_menu = new List<ArborMenuInfo>(menus[stack_name]);
			foreach (ArborMenuInfo info in all_in_menu) {
				info.Close();
			}
		}
	}

	public static void CloseMenuStackTopmost (string stack_name) {
		if (!menus.ContainsKey(stack_name)) {
			ArborDebug.LogError("[ArborUIManager.CloseMenuStack] Failed to find menu stack [" + stack_name + "]");
			return;
		}
		// Only the top entry is closed; lower menus in the same stack stay open.
		menus[stack_name].Peek().Close();
	}

	public static ArborMenuInfo PopMenuStack (string stack_name) {
		if (!menus.ContainsKey(stack_name)) {
			ArborDebug.LogError("[ArborUIManager.PopMenuStack] Failed to find menu stack [" + stack_name + "]");
			return null;
		}
		ArborMenuInfo popped = menus[stack_name].Pop();
		// Dropping the empty stack makes NumMenusInStack return 0 and lets RequestMenu start a
		// fresh stack under that name.
		if (menus[stack_name].Count <= 0) {
			menus.Remove(stack_name);
		}
		return popped;
	}

	public static IEnumerator DoSimpleNotification (string message,string name="Note!",bool block_other_ui = true,string stack_name="default",bool allow_user_closing = true) {
		bool finished = false;
		ArborUIManager.SimpleNotification(message,name,block_other_ui,stack_name,() => {
			finished = true;
		},allow_user_closing);
		// Returns when the Gotcha callback fires or when the stack empties some other way, such as
		// CloseMenuStack or a scene change; if RequestMenu refused the menu because the stack was
		// occupied, this waits on the menu already there.
		while (!finished && ArborUIManager.NumMenusInStack(stack_name) > 0) {
			yield return null;
		}
	}

	public static ArborMenuConfig SimpleNotification (string message,
		string name = "Note!",
		bool block_other_ui = true,
		string stack_name = "default",
		Action closed_callback = null,
		bool allow_user_closing = true,
		bool small=false) {
		// Treats null and empty the same, so the closing lambda and the final config always agree
		// on "default".
		if (stack_name == "" || stack_name == null) {
			stack_name = "default";
		}
		// stack_name here is replaced by the caller's stack further down; stackable false makes
		// RequestMenu return without building anything when that stack already holds a menu.
		ArborMenuConfig config = new ArborMenuConfig{
			name = name,
			stackable = false,
			stack_name = "base_tutorial",
			block_all_other_ui = block_other_ui,
			corner_exit_possible = false,
			top_bar = false,
		};
		List<ArborMenuViewInfo> view_list = new List<ArborMenuViewInfo>();
		ArborMenuSimpleStringViewInfo header = new ArborMenuSimpleStringViewInfo(message,null);
		view_list.Add(header);
		if (allow_user_closing) {
			// The button closes the whole stack before invoking closed_callback, so the callback
			// sees the stack already closed.
			ArborMenuSimpleStringViewInfo exit = new ArborMenuSimpleStringViewInfo("Gotcha",() => {
				ArborUIManager.CloseMenuStack(stack_name);
				if (closed_callback != null) {
					closed_callback();
				}
			});
			exit.desired_dims = new Vector2(0,100);
			// RequestMenu only builds the corner exit button when top_bar is also true, and this
			// config keeps top_bar false, so the flag alone adds no button here.
			config.corner_exit_possible = true;
			view_list.Add(exit);
		} else {
			config.corner_exit_possible = false;
		}
		ArborVerticalListViewInfo content = new ArborVerticalListViewInfo(view_list,false);
		if (small) {
			// On a 1920x1080 canvas the small form is 960x216 and the normal form below is
			// 960x540.
			config.width = GetCanvasSizeDelta().x*(0.5f);
			config.height = GetCanvasSizeDelta().y*(0.2f);
			config.top_bar = false;
		} else {
			config.width = GetCanvasSizeDelta().x*(0.5f);
			config.height = GetCanvasSizeDelta().y*(0.5f);
		}
		config.content_view = content;
		config.stack_name = stack_name;
		ArborUIManager.RequestMenu(config);
		return config;
	}

	public static IEnumerator DoWaitingNotification (string message,DelegateBoolNoParam waiting_finished_callback,string name="Note!",bool block_other_ui = true,string stack_name="default") {
		// A null callback, or one already returning true, ends the coroutine without showing
		// anything.
		if (waiting_finished_callback == null || waiting_finished_callback()) {
			yield break;
		}
		// Shown in the small form with user closing off, so only the CloseMenuStack call below
		// removes it.
		ArborMenuConfig config = ArborUIManager.SimpleNotification(message,name,block_other_ui,stack_name,null,false,true);
		// Keeps the notice up for at least one second, even if the wait ends sooner.
		yield return new WaitForSeconds(1f);
		while (!waiting_finished_callback()) {
			yield return null;
		}
		ArborUIManager.CloseMenuStack(config.stack_name);
		yield return new WaitForSeconds(0.5f);
	}

	public static void SimpleMenu(string message,
		List<string> option_names,
		List<Action> option_callbacks,
		string stack_name,
		bool blocks_all_other_ui = true,
		bool allow_user_closing=true,
		float width=0f,
		float height=0f,
		bool persist_location = false,
		bool search_bar = false) {
		// The count check applies only when both lists are given; with option_callbacks null every
		// option is built with a null action.
		if (option_names != null && option_callbacks != null && option_names.Count != option_callbacks.Count) {
			Debug.LogWarning("[ArborUIManager.SimpleMenu] message [" + message + "] was accompanied with an unequal number of options and callbacks.");
			return;
		}
		ArborMenuConfig menu_config = new ArborMenuConfig();
		menu_config.stack_name = stack_name;
		menu_config.block_all_other_ui = blocks_all_other_ui;
		menu_config.name = stack_name;
		// Stackable, so calling this again with the same stack_name pushes another menu on top
		// instead of being refused.
		menu_config.stackable = true;
		if (persist_location) {
			menu_config.persist_location = true;
		}
		List<ArborMenuViewInfo> view_list = new List<ArborMenuViewInfo>();
		if (message != null && message != "") {
			ArborMenuSimpleStringViewInfo msg = new ArborMenuSimpleStringViewInfo(message,null);
			// The message row asks for 325 units of height and each option row below asks for 75.
			msg.desired_dims = new Vector2(0,325f);
			view_list.Add(msg);
		}
		for (int i = 0; option_names != null && i < option_names.Count; i++) {
			Action cb = null;
			if (option_callbacks != null && option_callbacks.Count > i) {
				cb = option_callbacks[i];
			}
			ArborMenuSimpleStringViewInfo view = new ArborMenuSimpleStringViewInfo(option_names[i],cb);
			view.desired_dims = new Vector2(0,75f);
			view_list.Add(view);
		}
		menu_config.corner_exit_possible = allow_user_closing;
		ArborVerticalListViewInfo content = new ArborVerticalListViewInfo(view_list,search_bar);
		// Zero means half the canvas in that dimension, for example 960 wide on a 1920-wide
		// canvas.
		if (width == 0) {
			menu_config.width = ArborUIManager.GetCanvasSizeDelta().x*(0.5f);
		} else {
			menu_config.width = width;
		}
		if (height == 0) {
			menu_config.height = ArborUIManager.GetCanvasSizeDelta().y*(0.5f);
		} else {
			menu_config.height = height;
		}
		menu_config.content_view = content;
		ArborUIManager.RequestMenu(menu_config);
	}

	/// <summary>
	/// These static getters read fields of the singleton, so calling them before any Awake has run
	/// throws a NullReferenceException.
	/// </summary>
	public static AnimationCurve GetEaseIn () {
		return instance.ease_in;
	}

	public static AnimationCurve GetEaseOut () {
		return instance.ease_out;
	}

	public static Font GetDefaultFont () {
		return instance.text_font;
	}

	public static Sprite GetDefaultButtonSprite () {
		return instance.default_button_sprite;
	}

	public static Sprite GetReusableSquareShadowSprite () {
		return instance.reusable_square_shadow;
	}

	public static int NumMenusInStack (string menu_stack_name="default") {
		// A null name counts as "default", matching the default parameter.
		if (menu_stack_name == null) {
			menu_stack_name = "default";
		}
		if (!menus.ContainsKey(menu_stack_name)) {
			return 0;
		}
		return menus[menu_stack_name].Count;
	}

	/// <summary>
	/// Empty stacks are normally removed by PopMenuStack, but counts are still checked rather than
	/// trusting that any key means an open menu.
	/// </summary>
	public static bool ExistsAnyView () {
		foreach (string key in menus.Keys) {
			if (menus[key].Count > 0) {
				return true;
			}
		}
		return false;
	}

	public static Vector2 GetCanvasSizeDelta () {
		return instance.canvas_root.sizeDelta;
	}

	public static RectTransform GetRootRT () {
		return instance.canvas_root;
	}

	void Awake () {
		// Keeps one manager alive across scenes; a copy loaded with a later scene removes its own
		// GameObject and skips the rest of setup.
		if (instance != null && instance != this)
		{
			GameObject.Destroy(this.gameObject);
			return;
		}
		ArborGameObject.DontDestroyOnLoad(this.gameObject);
		instance = this;
		if (GameObject.Find("_ArborEventSystem") == null) {
			GameObject.Instantiate(this.default_event_system_prefab).name = "_ArborEventSystem";
		}
		canvas_root = this.GetComponent<RectTransform>();
		canvas = canvas_root.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// 32767 is the largest sorting order Unity accepts, so these menus draw above other
		// overlay canvases with lower orders.
		canvas.sortingOrder = 32767;
		// Each active-scene change closes every open menu, so no menu carries over into the next
		// scene.
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += _OnSceneChanged;
	}

	void _OnSceneChanged (UnityEngine.SceneManagement.Scene s1, UnityEngine.SceneManagement.Scene s2) {
		CloseAllMenuStacks();
	}

	public static Camera GetMainCamera () {
		// Tries Camera.main, then an object named "Main Camera", then a "Main Camera" child of
		// "GameplayCamera"; if all three fail it logs an error and returns null.
		Camera cam = Camera.main;
		if (cam == null) {
			GameObject main_camera_go = GameObject.Find("Main Camera");
			if (main_camera_go != null) {
				cam = main_camera_go.GetComponent<Camera>();
			}
		}
		if (cam == null) {
			GameObject gameplay = GameObject.Find("GameplayCamera");
			if (gameplay != null) {
				Transform main_camera_transform = gameplay.transform.Find("Main Camera");
				if (main_camera_transform != null) {
					cam = main_camera_transform.GetComponent<Camera>();
				}
			}
		}
		if (cam == null) {
			ArborDebug.LogError("[ArborUIManager.GetMainCamera] Failed to locate a main camera in scene.");
		}
		return cam;
	}

	/// <summary>
	/// Shared between the title-bar pointer handlers in RequestMenu, which set it, and Update,
	/// which moves it; null means no drag is in progress.
	/// </summary>
	private static RectTransform dragged_rt;
	/// <summary>
	/// Distance in screen pixels from the dragged menu's anchored position to the cursor at the
	/// moment the press began.
	/// </summary>
	private static Vector2 dragged_cursor_offset;

	// Dragging pointer events subscribed within menu code.

	void Update () {
		// Each open menu in every stack gets its per-frame Update, and the same for LateUpdate
		// below.
		foreach (string key in menus.Keys) {
			foreach (ArborMenuInfo info in menus[key]) {
				info.Update();
			}
		}
		// World space dragging while canvas is screen space overlay.
		if(dragged_rt != null){
			// Canvas units per screen pixel on each axis; with a 1920-wide canvas on a 960-pixel
			// screen x is 2.
			Vector2 canvas_scale = new Vector2((float)this.GetComponent<RectTransform>().sizeDelta.x/Screen.width,(float)this.GetComponent<RectTransform>().sizeDelta.y/Screen.height);
			// Converts back to canvas units: if a press at mouse x 70 on a menu at screen x 50
			// stored offset 20, moving to 90 gives (90-20)*2 = 140.
			dragged_rt.anchoredPosition = (ArborInput.GetMousePosition() - dragged_cursor_offset)*canvas_scale;
			Debug.Log("WEBGL DIM COMPARISON " + Screen.width + " " + Screen.height + " " + this.GetComponent<RectTransform>().sizeDelta.x + " " + this.GetComponent<RectTransform>().sizeDelta.y);
		}
	}

	void LateUpdate () {
		foreach (string key in menus.Keys) {
			foreach (ArborMenuInfo info in menus[key]) {
				info.LateUpdate();
			}
		}
	}

	public static RectTransform RequestMenu(ArborMenuConfig config) {
		// Without a stack name the menu gets a stack of its own named after config.name.
		if (config.stack_name == "" || config.stack_name == null) {
			config.stack_name = config.name;
		}
		// A non-stackable request for an occupied stack builds nothing and returns null.
		if (menus.ContainsKey(config.stack_name) && menus[config.stack_name].Count > 0 && !config.stackable) {
			return null;
		}
		if (!menus.ContainsKey(config.stack_name)) {
			menus[config.stack_name] = new Stack<ArborMenuInfo>();
		}
		RectTransform base_rt = ArborUIManager.instance.canvas_root;
		GameObject go = new GameObject();
		if (config.name != "") {
			go.name = config.name;
		} else {
			go.name = "Menu";
		}
		CanvasGroup cg = go.AddComponent<CanvasGroup>();
		if (!config.interactible) {
			cg.interactable = false;
			cg.blocksRaycasts = false;
		}
		RectTransform rt = go.AddComponent<RectTransform>();
		rt.SetParent(base_rt,false);
		rt.anchoredPosition = config.position;
		// Loads a position saved under a key made from stack name and menu name, falling back to
		// config.position; the same key is written on title-bar release.
		if (config.persist_location) {
			Vector3 loaded_pos = ArborPlayerPrefs.GetVector3(
				"_arborui_menu_position_" + config.stack_name + "_" + config.name,
				rt.anchoredPosition);
			rt.anchoredPosition = loaded_pos;
			config.position = loaded_pos;
		}
		Image im = go.AddComponent<Image>();
		rt.sizeDelta = new Vector2(config.width,config.height);
		im.color = config.background_color;
		ArborUIIconShadowBackground shadow = go.AddComponent<ArborUIIconShadowBackground>();
		shadow.shadow_offset = new Vector2(10,-10);
		if (config.top_bar) {
			GameObject title_bar = new GameObject();
			ArborButton button = title_bar.AddComponent<ArborButton>();
			button.on_pointer_down += (ArborButton b) => {
				RectTransform part_rt = b.GetComponent<RectTransform>().parent.GetComponent<RectTransform>();
				// Scales the menu's anchored position into screen pixels (times Screen size over
				// canvas size) so the offset shares units with the mouse position.
				dragged_cursor_offset = (ArborInput.GetMousePosition() - new Vector2(part_rt.anchoredPosition.x*Screen.width/base_rt.sizeDelta.x,part_rt.anchoredPosition.y*Screen.height/base_rt.sizeDelta.y));
				dragged_rt = part_rt;
			};
			button.on_pointer_up += (ArborButton b) => {
				// Saves the position reached by the drag; this must run before dragged_rt is
				// cleared on the next line.
				if (config.persist_location) {
					ArborPlayerPrefs.SetVector3(
						"_arborui_menu_position_" + config.stack_name + "_" + config.name,
						dragged_rt.anchoredPosition);
				}
				dragged_rt = null;
			};
			title_bar.name = "Title Bar";
			RectTransform title_bar_rt = title_bar.AddComponent<RectTransform>();
			title_bar_rt.pivot = new Vector2(0,1);
			title_bar_rt.anchorMin = new Vector2(0,1);
			title_bar_rt.anchorMax = new Vector2(0,1);
			title_bar_rt.sizeDelta = new Vector2(config.width,50);
			title_bar_rt.SetParent(rt,false);
			title_bar_rt.anchoredPosition = Vector2.zero;
			Image title_bar_image = title_bar.AddComponent<Image>();
			// Adding 0.1 white brightens the bar against the body color; it raises alpha by 0.1 as
			// well.
			title_bar_image.color = config.background_color + (Color.white*(0.1f));
			GameObject title_bar_text_go = new GameObject();
			title_bar_text_go.name = "Title Bar Text";
			RectTransform title_bar_text_rt = title_bar_text_go.AddComponent<RectTransform>();
			title_bar_text_rt.SetParent(title_bar_rt,false);
			title_bar_text_rt.pivot = new Vector2(0,1);
			title_bar_text_rt.anchorMax = new Vector2(1,1);
			title_bar_text_rt.anchorMin = new Vector2(0,0);
			title_bar_text_rt.anchoredPosition3D = Vector3.zero;
			title_bar_text_rt.offsetMin = new Vector2(20,0);
			// The right inset of 70 keeps the title text away from the 50-wide corner exit button
			// anchored at the top right.
			title_bar_text_rt.offsetMax = new Vector2(-70,0);
			Text title_bar_text = title_bar_text_go.AddComponent<Text>();
			title_bar_text.text = config.name;
			title_bar_text.color = config.text_color;
			title_bar_text.font = ArborUIManager.instance.text_font;
			title_bar_text.resizeTextForBestFit = true;
			title_bar_text.alignment = TextAnchor.MiddleLeft;
			config.title_bar_text = title_bar_text;
		}
		GameObject content_pane = new GameObject();
		content_pane.name = "Content Pane";
		RectTransform content_pane_rt = content_pane.AddComponent<RectTransform>();
		content_pane_rt.pivot = new Vector2(0,1);
		content_pane_rt.anchorMin = new Vector2(0,1);
		content_pane_rt.anchorMax = new Vector2(0,1);
		// The content pane gets the height left under the 50-unit title bar, or the full height
		// when there is no bar.
		Vector2 content_dim = new Vector2(config.width,config.height-50);
		if (!config.top_bar) {
			content_dim = new Vector2(config.width,config.height);
		}
		content_pane_rt.sizeDelta = content_dim;
		content_pane_rt.SetParent(rt,false);
		if (config.top_bar) {
			content_pane_rt.anchoredPosition = new Vector2(0,-50);
		} else {
			content_pane_rt.anchoredPosition = new Vector2(0,0);
		}
		// Read before the push below, so the current Count is the new menu's index in its stack
		// and info_above is the menu it covers.
		ArborMenuInfo info_above = null;
		if (menus[config.stack_name].Count > 0) {
			info_above = menus[config.stack_name].Peek();
		}
		ArborMenuInfo new_info = new ArborMenuInfo(rt,config,config.stack_name,menus[config.stack_name].Count,info_above);
		// The exit button is added only when there is a title bar for it to sit in.
		if (config.corner_exit_possible && config.top_bar) {
			GameObject exit_button = new GameObject();
			exit_button.AddComponent<ArborButtonAesthetics>();
			exit_button.name = "Corner Exit Button";
			RectTransform exit_rt = exit_button.AddComponent<RectTransform>();
			exit_rt.SetParent(rt,false);
			exit_rt.pivot = new Vector2(1,1);
			exit_rt.anchorMax = new Vector2(1,1);
			exit_rt.anchorMin = new Vector2(1,1);
			exit_rt.sizeDelta = new Vector2(50,50);
			exit_rt.anchoredPosition = Vector2.zero;
			UnityEngine.UI.Button button = exit_button.AddComponent<Button>();
			button.onClick.AddListener(new UnityAction(()=>{new_info.Close();}));
			Image exit_image = exit_button.AddComponent<Image>();
			exit_image.color = new Color(232f/255f,63f/255f,111f/255f,1f);
			ArborDebug.Log("PERSIST POS F [" + rt.anchoredPosition.ToString() + "]");
		}
		if (config.block_all_other_ui) {
			GameObject click_blocker = new GameObject();
			click_blocker.name = "Click Blocker";
			RectTransform click_blocker_rt = click_blocker.AddComponent<RectTransform>();
			click_blocker_rt.SetParent(rt,false);
			// Five times the screen size covers the whole screen from wherever the menu sits; as
			// first sibling it draws before the menu's other children, so they stay on top of the
			// dark layer.
			click_blocker_rt.sizeDelta = new Vector2(Screen.width*5f,Screen.height*5f);
			Image click_blocker_im = click_blocker.AddComponent<Image>();
			click_blocker_im.color = new Color(0f,0f,0f,0.75f);
			click_blocker_rt.SetAsFirstSibling();
		}
		if (config.content_view != null) {
			GameObject cont_go = new GameObject();
			cont_go.name = config.content_view.GetName();
			RectTransform cont = cont_go.AddComponent<RectTransform>();
			// The content view is laid out inside the content pane, starting at its top-left
			// origin and using the pane's full size.
			config.content_view.Init(cont,content_pane_rt,content_pane_rt.sizeDelta,Vector2.zero,0,1);
		}
		// Pushed only after every object is built, so nothing is registered when an earlier step
		// leaves the method.
		menus[config.stack_name].Push(new_info);
		return rt;
	}
}
