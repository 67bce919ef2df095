// The loading scene's mute button (DisableAudioButton): it grows in when the loading screen announces it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildMuteButton()
		{
			GameObject canvas = UICanvas("DisableAudioCanvas");
			GameObject button = Child(canvas, "disable_audio_button", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Button));
			button.SetActive(false);
			button.AddComponent<DisableAudioButton>().delay_spawn_until_event = true;
			var rt = button.GetComponent<RectTransform>();
			rt.anchorMin = rt.anchorMax = Vector2.one;
			rt.anchoredPosition = new Vector2(-60f, -60f);
			rt.sizeDelta = new Vector2(64f, 64f);
			button.SetActive(true);
		}
	}
}
