// The card loadout scene `card_select`: CardSelectManager with its tab buttons `towers`, `units`, `items`, the owned cards' scroll view
// and four loadout slots (opened by Lua `ArborSceneManager.RequestFade("card_select")` or `--scene card_select`).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildCardSelect()
		{
			ModesCamera().SetActive(true);
			GameObject canvas = UICanvas("card_select_canvas");
			// Inactive so the manager's fields are set before its Awake.
			canvas.SetActive(false);
			var manager = canvas.AddComponent<CardSelectManager>();
			string[] tabs = { "towers", "units", "items" };
			for (int i = 0; i < tabs.Length; i++)
			{
				Button tab = UIButton(canvas, tabs[i]);
				tab.GetComponent<RectTransform>().anchoredPosition = new Vector2(-300f + i * 300f, 400f);
				// The tab array's order decides which field gets which button, so reordering the
				// names swaps them.
				if (i == 0) manager.tower_button = tab;
				else if (i == 1) manager.allies_button = tab;
				else manager.items_button = tab;
			}
			GameObject scroll = Panel(canvas, "Scroll View", typeof(Image)).gameObject;
			scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(1600f, 300f);
			manager.scrollview_content_rt = Panel(Panel(scroll, "Viewport", typeof(Image)).gameObject, "Content");
			for (int i = 0; i < 4; i++)
			{
				RectTransform slot = Panel(canvas, "selected_slot_" + i, typeof(Image));
				slot.sizeDelta = new Vector2(160f, 210f);
				// x = -300 + i·200 gives -300, -100, 100 and 300, which leaves 40-unit gaps
				// between the 160-wide slots.
				slot.anchoredPosition = new Vector2(-300f + i * 200f, -330f);
				manager.selected_spots.Add(slot);
			}
			canvas.SetActive(true);
		}
	}
}
