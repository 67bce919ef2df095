// The `mode_select` scene: ModeSelectController's tiles under `mode_canvas/Content`, the top bar icons (ModeSelectScrollView
// in a ModePane) and the other-games bar (ModeSelectBottomScrollView), with the prefabs their inspectors hold;
// a back-to-title button and the studio's world link.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static GameObject mode_icon_prefab, bar_icon_prefab, other_game_icon_prefab;

		static void MakeModeSelectPrefabs()
		{
			// The mode tile: Button, Rigidbody (falls when another tile is chosen), ModeSelectIcon; `dropshadow`, `icon`, `mode_name`.
			mode_icon_prefab = NewPrefab("mode_icon", typeof(RectTransform), typeof(Button), typeof(Rigidbody));
			mode_icon_prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(320f, 320f);
			mode_icon_prefab.GetComponent<Rigidbody>().isKinematic = true;
			mode_icon_prefab.AddComponent<ModeSelectIcon>().dance_ease = Ease("inout");
			Child(mode_icon_prefab, "dropshadow", typeof(RectTransform), typeof(Image));
			Child(mode_icon_prefab, "icon", typeof(RectTransform), typeof(Image));
			UIText(mode_icon_prefab, "mode_name");

			// A top bar icon: `Image` and the two badges.
			bar_icon_prefab = NewPrefab("bar_icon", typeof(RectTransform), typeof(Image), typeof(Button));
			bar_icon_prefab.AddComponent<ModeSelectBarIcon>().intro_ease = Ease("out");
			Badges(bar_icon_prefab);

			// An other-games icon: `Image`, badges (hidden), hover art.
			other_game_icon_prefab = NewPrefab("other_game_icon", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ArborButtonAesthetics));
			Badges(other_game_icon_prefab);
		}

		static void Badges(GameObject icon)
		{
			icon.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
			Child(icon, "Image", typeof(RectTransform), typeof(Image));
			UIText(Child(icon, "notification_icon", typeof(RectTransform), typeof(Image)), "notification_text");
			UIText(Child(icon, "quantity_icon", typeof(RectTransform), typeof(Image)), "quantity_text");
		}

		static void BuildModeSelect()
		{
			if (mode_icon_prefab == null) MakeModeSelectPrefabs();
			MenuSceneCamera();
			MenuCanvas();
			GameObject canvas = UICanvas("mode_canvas");
			canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
			Child(canvas, "Content", typeof(RectTransform));
			GameObject top_pane = Inactive<ModeSelectScrollView>("top_pane", bar => bar.mode_select_bottom_bar_item_prefab = bar_icon_prefab, typeof(RectTransform));
			top_pane.transform.SetParent(canvas.transform, false);
			top_pane.AddComponent<ModePane>();
			Child(top_pane, "Content", typeof(RectTransform));
			top_pane.SetActive(true);
			GameObject bottom_bar = Inactive<ModeSelectBottomScrollView>("bottom_bar", bar => bar.mode_select_bottom_bar_item_prefab = other_game_icon_prefab, typeof(RectTransform));
			bottom_bar.transform.SetParent(canvas.transform, false);
			Child(bottom_bar, "Content", typeof(RectTransform));
			bottom_bar.SetActive(true);
			Button back = UIButton(canvas, "back_button");
			back.transform.Find("Text").GetComponent<Text>().text = "Back";
			Rect(back.gameObject, new Vector2(160f, 50f), new Vector2(-860f, 500f));
			back.gameObject.AddComponent<ReturnToTitleScreenButton>();
			Inactive<ModeSelectController>("ModeSelectController", controller =>
			{
				controller.mode_icon_prefab = mode_icon_prefab;
				controller.mode_button_clicked_ease = Ease("out");
			}).SetActive(true);

			// The studio's link: a world button (BouncyButton clicked through ClickManager).
			GameObject studio = GameObject.CreatePrimitive(PrimitiveType.Cube);
			studio.name = "studio_button";
			studio.transform.position = new Vector3(8f, -4.5f, 0f);
			studio.transform.localScale = new Vector3(2f, 0.6f, 0.1f);
			studio.AddComponent<BouncyButtonClickToUrl>();
		}
	}
}
