// The end screens in the first scene: the results (continue / give up) screen and the game-over screen; and the prefabs
// of the card loadout and the unit stat panel (EntityProgressionManager, for rank ups, is built with the gameplay managers).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>A full-screen child: anchored to the parent's edges.</summary>
		static GameObject FullScreen(GameObject parent, string name, params System.Type[] components)
		{
			// Stretched to the parent's edges, and a zero sizeDelta removes any margin, so it
			// covers the parent exactly.
			RectTransform rt = Panel(parent, name, components);
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			return rt.gameObject;
		}

		/// <summary>The screens' `Canvas` (1920x1080) with its `blur_cover`, whose material takes the blur size, and `cover_image`, which it returns.</summary>
		static GameObject EndScreenCanvas(GameObject screen)
		{
			GameObject canvas = Child(screen, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
			canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
			// Drawn over canvases with a lower sorting order, whose default is 0.
			canvas.GetComponent<Canvas>().sortingOrder = 50;
			GameObject blur = FullScreen(canvas, "blur_cover", typeof(Image), typeof(CanvasGroup));
			blur.GetComponent<Image>().material = new Material(Shader.Find("blur")) { name = "blur" };
			// The blur starts fully transparent.
			blur.GetComponent<CanvasGroup>().alpha = 0f;
			// The screen's texts lie on the cover, so they fade with it.
			return FullScreen(canvas, "cover_image", typeof(Image), typeof(CanvasGroup));
		}

		/// <summary>Called before BuildServices (which makes PrefabBank from bank_prefabs).</summary>
		static void BuildResults()
		{
			// ResultsScreenManager: the defeat screen with the character's pose, the lives left and the continue / give-up choice.
			GameObject results = Inactive<ResultsScreenManager>("ResultsScreenManager", r => r.ease_visible_curve = Ease("out"));
			GameObject cover = EndScreenCanvas(results);
			GameObject canvas = cover.transform.parent.gameObject;
			// Made after `cover_image`, so it draws over the cover. It sits on the canvas, so it
			// fades by its own CanvasGroup.
			FullScreen(canvas, "gameover_effects", typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>().alpha = 0f;
			// On the canvas, not the cover, so the pose does not fade with the cover's texts.
			Panel(canvas, "character_image", typeof(Image), typeof(CanvasGroup)).sizeDelta = new Vector2(600f, 800f);
			UIText(cover, "primary_result_text", "Defeat").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 400f);
			UIText(cover, "results_text").GetComponent<RectTransform>().anchoredPosition = new Vector2(-500f, 0f);
			GameObject options = Panel(canvas, "continue_options").gameObject;
			options.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -350f);
			Panel(options, "continue_lives_icon", typeof(Image)).sizeDelta = new Vector2(64f, 64f);
			UIText(options, "continue_lives_text").GetComponent<RectTransform>().anchoredPosition = new Vector2(60f, 0f);
			Button continue_button = UIButton(options, "continue_button");
			// 400 units apart from the give-up button. Because `continue_options` is itself 350
			// down, both buttons end up 450 below the canvas centre.
			continue_button.GetComponent<RectTransform>().anchoredPosition = new Vector2(-200f, -100f);
			// "Text" is the label child that UIButton creates.
			continue_button.transform.Find("Text").GetComponent<Text>().text = "Continue";
			Button give_up = UIButton(options, "give_up_button");
			give_up.GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, -100f);
			give_up.transform.Find("Text").GetComponent<Text>().text = "Give Up";
			Panel(give_up.gameObject, "give_up_icon", typeof(Image)).sizeDelta = new Vector2(64f, 64f);
			results.SetActive(true);

			// GameOverScreenManager: the game-over face, the background and the game-over count.
			GameObject game_over = Inactive<GameOverScreenManager>("GameOverScreenManager", g => g.ease_visible_curve = Ease("out"));
			// The variables from the results screen are reused; this is the game-over screen's own
			// canvas.
			cover = EndScreenCanvas(game_over);
			canvas = cover.transform.parent.gameObject;
			Panel(canvas, "character_image", typeof(Image), typeof(CanvasGroup)).sizeDelta = new Vector2(600f, 600f);
			UIText(cover, "primary_result_text", "Game Over").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 400f);
			// The counter and its label are on the canvas with their own CanvasGroups, so they
			// fade apart from the cover.
			UIText(canvas, "game_over_counter_label", "Game Overs", typeof(CanvasGroup)).GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -300f);
			UIText(canvas, "game_over_counter", "", typeof(CanvasGroup), typeof(HookesScale)).GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -380f);
			game_over.SetActive(true);

			// PB:card_view: a card of the loadout picker (and the tower pane): frame, cost and the entity's icon.
			GameObject card = NewPrefab("card_view", typeof(RectTransform), typeof(Image), typeof(Button), typeof(CardButton));
			card.GetComponent<RectTransform>().sizeDelta = new Vector2(150f, 200f);
			Panel(card, "background_icon", typeof(Image)).sizeDelta = new Vector2(150f, 200f);
			Panel(card, "icon", typeof(Image)).sizeDelta = new Vector2(120f, 120f);
			// The card spans ±100 vertically, so the cost row sits 80 units below the centre,
			// inside the lower edge.
			Panel(card, "cost_icon", typeof(Image)).anchoredPosition = new Vector2(-40f, -80f);
			UIText(card, "cost_text").GetComponent<RectTransform>().anchoredPosition = new Vector2(20f, -80f);
			bank_prefabs.Add(("card_view", card));

			// PB:unit_stat_view: the portrait and four stat orbs (Image, Selectable for the tooltip, `Text`).
			GameObject stat_view = NewPrefab("unit_stat_view", typeof(RectTransform));
			stat_view.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 300f);
			var view = stat_view.AddComponent<UnitStatView>();
			view.spotlight = Panel(stat_view, "spotlight", typeof(Image));
			view.character_sprite = Panel(stat_view, "character_sprite", typeof(Image)).GetComponent<Image>();
			view.character_sprite.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 60f);
			for (int i = 0; i < 4; i++)
			{
				RectTransform slot = Panel(stat_view, "stat_slot_" + i, typeof(Image), typeof(Selectable));
				slot.sizeDelta = new Vector2(80f, 80f);
				// x = -150 + i·100 gives -150, -50, 50, 150. With 80-wide slots this leaves
				// 20-unit gaps, and the row spans -190 to 190 of the 400-wide view.
				slot.anchoredPosition = new Vector2(-150f + i * 100f, -90f);
				UIText(slot.gameObject, "Text");
				// The list's order is the slot index order.
				view.stat_slots.Add(slot);
			}
			bank_prefabs.Add(("unit_stat_view", stat_view));
		}
	}
}
