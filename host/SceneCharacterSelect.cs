// The character select scene: the portrait bar (CharacterSelectBar) with its `Content` and `character_spotlight`, and the background preview `character_bg` beside it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildCharacterSelect()
		{
			ModesCamera().SetActive(true);
			GameObject canvas = UICanvas("character_select_canvas");
			Child(canvas, "character_bg", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			GameObject bar = Child(canvas, "character_select_bar", typeof(RectTransform), typeof(CanvasGroup));
			// Inactive while CharacterSelectBar is added, so its Awake and OnEnable wait until
			// content_rt is set and character_spotlight exists.
			bar.SetActive(false);
			bar.AddComponent<CharacterSelectBar>().content_rt = Child(bar, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
			Child(bar, "character_spotlight", typeof(RectTransform), typeof(Image));
			bar.SetActive(true);
		}
	}
}
