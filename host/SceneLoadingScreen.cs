// The loading scene's LoadingManager with the children it looks up, and the managers its flow leans on
// (Lua for config cells, the player prefs that keep the cutscene flags and volumes), each made only when no other builder made it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildLoadingScreen()
		{
			if (Object.FindObjectOfType<ArborLuaManager>() == null) Manager<ArborLuaManager>("ArborLuaManager");
			if (Object.FindObjectOfType<ArborPlayerPrefs>() == null) Manager<ArborPlayerPrefs>("ArborPlayerPrefs");
			if (Object.FindObjectOfType<LoadingManager>() != null) return;

			GameObject canvas = UICanvas("LoadingCanvas");
			canvas.SetActive(false);
			canvas.AddComponent<LoadingManager>().panel_ease = Ease("out");
			Child(canvas, "loading_screen", typeof(RectTransform), typeof(RawImage));
			GameObject panel = Child(canvas, "loading_panel", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			panel.GetComponent<CanvasGroup>().alpha = 0f;
			UIText(panel, "loading_text", "Loading...");
			UIText(panel, "loading_text_details");
			Child(panel, "loading_progress_bar", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 20f);
			Child(canvas, "insta_loading_icon", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			Child(canvas, "cover", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			canvas.SetActive(true);
		}
	}
}
