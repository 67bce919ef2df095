// The first scene's UI managers: menus and notifications, popups, speech bubbles, center text, toasts, splashes,
// the frame and the continue screen; the UI prefabs their scripts instantiate (and the homing flier); and the loading scene's camera.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>A root screen-space canvas (a GameObject with RectTransform and Canvas, scaled for 1920x1080).</summary>
		static GameObject UICanvas(string name, params System.Type[] components)
		{
			// No render mode is set, so Unity's default screen-space overlay applies. With
			// ScaleWithScreenSize, a 3840x2160 screen doubles every size.
			var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
			var scaler = go.GetComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1920f, 1080f);
			// Extra components are added on an active object, so their Awakes run immediately;
			// callers that need children first deactivate the canvas and add them later.
			foreach (var t in components) go.AddComponent(t);
			return go;
		}

		static Text UIText(GameObject parent, string name, string text = "", params System.Type[] components)
		{
			GameObject go = Child(parent, name, typeof(RectTransform), typeof(Text));
			foreach (var t in components) go.AddComponent(t);
			var label = go.GetComponent<Text>();
			label.text = text;
			return label;
		}

		static void BuildUI()
		{
			// The loading scene's camera (every scene has one; ArborFrameManager fits it on load).
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			camera.GetComponent<Camera>().orthographic = true;
			camera.transform.position = new Vector3(0f, 0f, -10f);

			// ArborUIManager: the overlay canvas that holds the menus; it makes `_ArborEventSystem` from its prefab.
			GameObject event_system = NewPrefab("_ArborEventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
			GameObject ui = UICanvas("ArborUIManager");
			// Inactive so ArborUIManager's fields are all assigned before its Awake at the
			// SetActive(true) below.
			ui.SetActive(false);
			var ui_manager = ui.AddComponent<ArborUIManager>();
			ui_manager.default_event_system_prefab = event_system;
			ui_manager.text_font = new Font("Arial");
			ui_manager.default_button_sprite = Blank("default_button_sprite");
			ui_manager.reusable_square_shadow = Blank("reusable_square_shadow");
			// The curve named "out" ends slow, so it is used for easing in; "in" is used for
			// easing out.
			ui_manager.ease_in = Ease("out");
			ui_manager.ease_out = Ease("in");
			ui.SetActive(true);

			// ArborPopupManager: the popup prefab (PanelInner/Text, button_container, input_container), a button and an input field.
			GameObject popup = NewPrefab("ui_notification_popup", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
			var popup_script = popup.AddComponent<ArborNotificationPopup>();
			popup_script.ease_in = Ease("out");
			popup_script.ease_out = Ease("in");
			GameObject panel_inner = Child(popup, "PanelInner", typeof(RectTransform), typeof(Image));
			UIText(panel_inner, "Text");
			Child(panel_inner, "button_container", typeof(RectTransform));
			Child(panel_inner, "input_container", typeof(RectTransform));
			GameObject popup_button = NewPrefab("popup_button", typeof(RectTransform), typeof(Image), typeof(Button));
			UIText(popup_button, "Text");
			GameObject input_field = NewPrefab("popup_input_field", typeof(RectTransform), typeof(Image), typeof(InputField));
			var field = input_field.GetComponent<InputField>();
			// The field shows and edits text through these two children.
			field.placeholder = UIText(input_field, "Placeholder");
			field.textComponent = UIText(input_field, "Text");
			Inactive<ArborPopupManager>("ArborPopupManager", manager =>
			{
				manager.notification_popup_prefab = popup;
				manager.button_prefab = popup_button;
				manager.input_field_prefab = input_field;
			}).SetActive(true);

			// ArborSpeechManager: a world-space bubble with `inner_text`.
			GameObject bubble = NewPrefab("speech_bubble", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Image), typeof(ArborMiniSpeechBubble));
			bubble.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			// At 0.01 scale, 100 canvas units make one world unit.
			bubble.transform.localScale = Vector3.one * 0.01f;
			UIText(bubble, "inner_text");
			Inactive<ArborSpeechManager>("ArborSpeechManager", manager =>
			{
				manager.speech_bubble_prefab = bubble;
				manager.bubble_fadein = Ease("out");
			}).SetActive(true);

			// ArborCenterTextManager: its own (clear) Text sizes the box, `center_text` types the message; the parent's `bottom_vignette` dims.
			GameObject center_canvas = UICanvas("CenterTextCanvas");
			Child(center_canvas, "bottom_vignette", typeof(RectTransform), typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>().alpha = 0f;
			GameObject center_text = Child(center_canvas, "ArborCenterTextManager", typeof(RectTransform), typeof(Text));
			// A clear colour, so this Text only sizes the box and never shows.
			center_text.GetComponent<Text>().color = Color.clear;
			// Deactivated before the manager is added, so `center_text` exists when it wakes.
			center_text.SetActive(false);
			center_text.AddComponent<ArborCenterTextManager>();
			// Both the typed text and the vignette start at zero alpha.
			UIText(center_text, "center_text", "", typeof(CanvasGroup)).GetComponent<CanvasGroup>().alpha = 0f;
			center_text.SetActive(true);

			// ToastCanvas: `fade` (CanvasGroup) with `Text`.
			GameObject toast = UICanvas("ToastCanvas");
			// Same pattern: ToastCanvas wakes after `fade` and its Text exist.
			toast.SetActive(false);
			toast.AddComponent<ToastCanvas>();
			GameObject fade = Child(toast, "fade", typeof(RectTransform), typeof(CanvasGroup));
			fade.GetComponent<CanvasGroup>().alpha = 0f;
			UIText(fade, "Text");
			toast.SetActive(true);
			// PB:toast_block: a block that slides in on the toast canvas while its condition holds (`message_block/Text/character_icon`);
			// a nested canvas, so it shows while the toast canvas itself is switched off.
			GameObject toast_block = NewPrefab("toast_block", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
			var block = toast_block.AddComponent<ToastBlock>();
			block.ease_in = Ease("out");
			block.ease_out = Ease("in");
			// Nested as message_block/Text/character_icon.
			Child(UIText(Child(toast_block, "message_block", typeof(RectTransform), typeof(Image)), "Text").gameObject, "character_icon", typeof(RectTransform), typeof(Image));
			bank_prefabs.Add(("toast_block", toast_block));

			// SplashManager: `splash_image`.
			GameObject splash = UICanvas("SplashManager", typeof(CanvasGroup));
			splash.SetActive(false);
			splash.AddComponent<SplashManager>();
			Child(splash, "splash_image", typeof(RectTransform), typeof(Image));
			splash.SetActive(true);

			Manager<ArborFrameManager>("ArborFrameManager");

			// ContinueCountdown3DUI: `continue_big_number` and the small letters of "CONTINUE?" (TextMesh).
			GameObject countdown = new GameObject("ContinueCountdown3DUI");
			countdown.SetActive(false);
			var countdown_script = countdown.AddComponent<ContinueCountdown3DUI>();
			Child(countdown, "continue_big_number", typeof(TextMesh));
			string letters = "CONTINUE?";
			for (int i = 0; i < letters.Length; i++)
			{
				TextMesh letter = Child(countdown, "continue_letter_" + i, typeof(TextMesh)).GetComponent<TextMesh>();
				letter.text = letters[i].ToString();
				// Integer division makes letters.Length / 2 equal 4, so x runs from -2 at 'C' to
				// +2 at '?', with the fifth letter at 0.
				letter.transform.localPosition = new Vector3((i - letters.Length / 2) * 0.5f, 4f, 0f);
				countdown_script.small_letters.Add(letter);
			}
			countdown.SetActive(true);

			// The controller is added while the canvas is active, so it wakes at once with no
			// children.
			UICanvas("ContinueScreenController", typeof(ContinueScreenController));

			// PB:debug_mini_text, PB:scroll_view (`Content` with ContentSizeFitter), PB:mail_view, PB:audio_settings_panel.
			GameObject mini_text = NewPrefab("debug_mini_text", typeof(RectTransform), typeof(Text), typeof(CanvasGroup));
			mini_text.AddComponent<DebugMiniText>().ease = Ease("out");
			bank_prefabs.Add(("debug_mini_text", mini_text));
			// The object is named "Scroll View", but its bank id is "scroll_view".
			GameObject scroll_view = NewPrefab("Scroll View", typeof(RectTransform), typeof(Image));
			Child(Child(scroll_view, "Viewport", typeof(RectTransform), typeof(Image)), "Content", typeof(RectTransform), typeof(ContentSizeFitter));
			bank_prefabs.Add(("scroll_view", scroll_view));
			GameObject mail_view = NewPrefab("mail_view", typeof(RectTransform), typeof(MailView));
			Child(mail_view, "unit_image", typeof(RectTransform), typeof(Image));
			UIText(mail_view, "Text");
			bank_prefabs.Add(("mail_view", mail_view));
			GameObject audio_panel = NewPrefab("audio_settings_panel", typeof(RectTransform), typeof(AudioSettingsPanel));
			audio_panel.GetComponent<RectTransform>().sizeDelta = new Vector2(800f, 600f);
			foreach (string channel in new[] { "master", "bgm", "sfx", "vocals" })
			{
				// This produces names such as "bgm_slider" and "bgm_text".
				Child(audio_panel, channel + "_slider", typeof(RectTransform), typeof(Slider));
				UIText(audio_panel, channel + "_text");
			}
			bank_prefabs.Add(("audio_settings_panel", audio_panel));

			// Res:arbor_visualization_flier: a homing particle with a trail and an `inner_circle`.
			GameObject flier = NewPrefab("arbor_visualization_flier", typeof(SpriteRenderer), typeof(TrailRenderer), typeof(ArborVisualizationFlier));
			Child(flier, "inner_circle", typeof(SpriteRenderer));
			// Registered under Resources by name, not in PrefabBank.
			Resources.RegisterPrefab("arbor_visualization_flier", flier);
		}
	}
}
