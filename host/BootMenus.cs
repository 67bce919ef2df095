// The first scene's menu objects: Lua (ArborLuaManager), save data (ArborPlayerPrefs) and the loading screen
// (LoadingManager with its children, the loading toast, timer and audio button); and the persistent menu canvas
// (MenuUICanvas) of the menu scenes.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static RectTransform Rect(GameObject go, Vector2 size, Vector2 position)
		{
			var rt = go.GetComponent<RectTransform>();
			rt.sizeDelta = size;
			rt.anchoredPosition = position;
			return rt;
		}

		/// <summary>MenuUICanvas: the bars and title icons of the menu scenes. It keeps itself from the first menu scene on
		/// (title or mode_select, where the config it reads at Awake is ready); later copies destroy themselves.</summary>
		static void MenuCanvas()
		{
			GameObject menu = UICanvas("MenuUICanvas");
			menu.SetActive(false);
			Rect(Child(menu, "top_gradient", typeof(RectTransform), typeof(Image), typeof(CanvasGroup)), new Vector2(1920f, 200f), new Vector2(0f, 440f));
			Rect(Child(menu, "bottom_gradient", typeof(RectTransform), typeof(Image), typeof(CanvasGroup)), new Vector2(1920f, 200f), new Vector2(0f, -440f));
			Rect(Child(menu, "top_bar", typeof(RectTransform), typeof(Image)), new Vector2(1920f, 100f), Vector2.zero);
			Rect(Child(menu, "top_scroll_view", typeof(RectTransform)), new Vector2(1920f, 120f), Vector2.zero);
			Rect(Child(menu, "bottom_scroll_view", typeof(RectTransform)), new Vector2(1920f, 120f), Vector2.zero);
			Rect(Child(menu, "mode_select_title_icon", typeof(RectTransform), typeof(Image)), new Vector2(400f, 100f), new Vector2(-700f, 480f));
			Rect(Child(menu, "character_select_title_icon", typeof(RectTransform), typeof(Image)), new Vector2(400f, 100f), new Vector2(-700f, 480f));
			menu.AddComponent<MenuUICanvas>();
			menu.SetActive(true);
		}

		static void BuildMenus()
		{
			Manager<ArborLuaManager>("ArborLuaManager");
			Manager<ArborPlayerPrefs>("ArborPlayerPrefs");

			// The loading screen: background, the panel with the texts and progress bar, the spinning icon and the cover.
			GameObject loading = UICanvas("LoadingManager");
			loading.SetActive(false);
			Rect(Child(loading, "loading_screen", typeof(RectTransform), typeof(RawImage)), new Vector2(1920f, 1080f), Vector2.zero);
			GameObject panel = Child(loading, "loading_panel", typeof(RectTransform), typeof(CanvasGroup));
			panel.GetComponent<CanvasGroup>().alpha = 0f;
			Rect(panel, new Vector2(600f, 200f), Vector2.down * Screen.height * 0.25f);
			UIText(panel, "loading_text", "Loading");
			Rect(UIText(panel, "loading_text_details").gameObject, new Vector2(600f, 40f), new Vector2(0f, -60f));
			Rect(Child(panel, "loading_progress_bar", typeof(RectTransform), typeof(Image)), new Vector2(0f, 20f), new Vector2(0f, -100f));
			Rect(Child(loading, "insta_loading_icon", typeof(RectTransform), typeof(CanvasGroup), typeof(Image)), new Vector2(128f, 128f), Vector2.zero);
			Rect(UIText(loading, "loading_timer", "", typeof(LoadingTimerText)).gameObject, new Vector2(200f, 40f), new Vector2(860f, -520f));
			GameObject audio_button = Child(loading, "audio_button", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(Button));
			Rect(audio_button, new Vector2(64f, 64f), new Vector2(900f, 500f));
			audio_button.AddComponent<DisableAudioButton>().delay_spawn_until_event = true;
			GameObject cover = Child(loading, "cover", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			cover.GetComponent<Image>().color = Color.black;
			Rect(cover, new Vector2(1920f, 1080f), Vector2.zero);
			loading.AddComponent<LoadingManager>().panel_ease = Ease("out");
			Inactive<LoadConfigurationController>("LoadConfigurationController", c => c.should_use_hardwiring = false).SetActive(true);
			loading.SetActive(true);
		}
	}
}
