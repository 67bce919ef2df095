// The first scene's gameplay managers: the gameplay overlay (intro shutters, stage name, lives), the HUD
// (`_CharacterStatusCanvas` with the wave UI and timeline, notepad, tower pane, abilities, dialogue), the old status
// canvas, waves, selection, rank-ups, the tutorial, Yarn commands and the Lua manager; and the gameplay prefabs.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>
		/// A UI child of parent that always has a RectTransform, followed by the given components
		/// in the order listed.
		/// </summary>
		static GameObject UIChild(GameObject parent, string name, params System.Type[] components)
		{
			// Parented before its components are added, so a prefab's child runs none of their Awakes.
			GameObject go = Child(parent, name, typeof(RectTransform));
			foreach (System.Type t in components) go.AddComponent(t);
			return go;
		}

		/// <summary>Anchors a HUD part to a point of its parent (x, y from 0 to 1), as the prefab does: the game slides it off screen from there.</summary>
		static GameObject Anchor(GameObject go, float x, float y)
		{
			var rt = go.GetComponent<RectTransform>();
			// A point anchor, so sizeDelta is the full size and anchoredPosition is an offset from
			// that point.
			rt.anchorMin = rt.anchorMax = new Vector2(x, y);
			return go;
		}

		/// <summary>The ring gauge OrbStatView looks up: outer circles, icon, text and the side label.</summary>
		static void OrbChildren(GameObject orb)
		{
			// Sibling order is draw order, so "outer_circle" draws over the back and black rings;
			// Filled makes their fillAmount show the gauge.
			foreach (string ring in new[] { "outer_circle_black", "outer_circle_back", "outer_circle" })
				UIChild(orb, ring, typeof(Image)).GetComponent<Image>().type = Image.Type.Filled;
			UIChild(orb, "icon", typeof(Image));
			UIText(orb, "text");
			GameObject side = UIChild(orb, "side_text_area", typeof(Image));
			UIText(side, "side_text_label");
		}

		/// <summary>A "Scroll View/Viewport/Content" under parent; returns Content.</summary>
		static GameObject ScrollContent(GameObject parent)
		{
			GameObject view = UIChild(parent, "Scroll View", typeof(Image));
			// The VerticalLayoutGroup stacks whatever is added to Content from the top down.
			return UIChild(UIChild(view, "Viewport", typeof(Image)), "Content", typeof(VerticalLayoutGroup));
		}

		static void BuildGameplayManagers()
		{
			// GameplayManager: `Canvas` (CanvasGroup) with the intro shutters `upper_panel`/`lower_panel`, their texts and the lives.
			GameObject gameplay = Inactive<GameplayManager>("GameplayManager", manager => manager.intro_camera_ease = Ease("inout"));
			GameObject overlay = UIChild(gameplay, "Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
			overlay.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
			GameObject upper = UIChild(overlay, "upper_panel", typeof(Image));
			UIText(upper, "upper_text");
			GameObject lower = UIChild(overlay, "lower_panel", typeof(Image));
			UIText(lower, "lower_text");
			UIChild(lower, "lives_icon", typeof(Image));
			UIText(lower, "lives_text");
			// Activated last, so GameplayManager's Awake can find the overlay and the panels by
			// their names.
			gameplay.SetActive(true);

			// The HUD.
			GameObject hud = UICanvas("_CharacterStatusCanvas");
			// Kept inactive while the tree is built, so the HUD scripts' Awakes all run together
			// at the SetActive(true) below, once every child and the option panes exist.
			hud.SetActive(false);
			// The left panel (the player's portrait and notepad) slides off to the left, the right portrait off to the right.
			GameObject contents = Anchor(UIChild(hud, "contents"), 0f, 0.5f);
			ScrollContent(UIChild(contents, "notepad_content", typeof(Image)));
			foreach (string side in new[] { "left_char", "right_char" })
			{
				// Only the left portrait sits in `contents`, so it moves with the notepad; the
				// right one hangs from the HUD's right edge by itself.
				GameObject character = side == "left_char" ? UIChild(contents, side) : Anchor(UIChild(hud, side), 1f, 0.5f);
				// An x of -700 for the left portrait and +700 for the right, measured from each
				// one's anchor.
				character.GetComponent<RectTransform>().anchoredPosition = new Vector2(side == "left_char" ? -700f : 700f, 0f);
				GameObject mugshot = UIChild(character, "mugshot", typeof(Image), typeof(Button), typeof(AffExamine));
				// Only the player's portrait gets the stats, character select and username; both
				// portraits get AffExamine.
				if (side == "left_char") mugshot.AddComponent<AffStats>();
				if (side == "left_char") mugshot.AddComponent<AffRequestCharacterSelect>();
				if (side == "left_char") UIText(character, "left_username");
			}
			// Found by name, so this must match the "right_char" string in the loop above; Find
			// returns null for any other name.
			GameObject hp_view = UIChild(hud.transform.Find("right_char").gameObject, "hp_view", typeof(CanvasGroup), typeof(Selectable));
			OrbChildren(hp_view);
			hp_view.AddComponent<OrbStatView>().associated_datum_name = "hp";

			// The wave UI, Begin Wave, the autoplay panel and the back button hang from the top edge, the tower pane and dialogue from the bottom, the abilities from the right.
			GameObject wave_ui = Anchor(UIChild(hud, "wave_ui", typeof(Image)), 0.5f, 1f);
			// A positive y from a top-edge anchor places the centre 400 units above the top edge.
			wave_ui.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 400f);
			UIChild(wave_ui, "progress_underline", typeof(Image));
			GameObject timeline = UIChild(wave_ui, "WaveUIDrawer");
			// The nodes are 1200 units apart, centred on the drawer, and exist before WaveUIDrawer
			// is added.
			UIChild(timeline, "LeftNode").GetComponent<RectTransform>().anchoredPosition = new Vector2(-600f, 0f);
			UIChild(timeline, "RightNode").GetComponent<RectTransform>().anchoredPosition = new Vector2(600f, 0f);
			timeline.AddComponent<WaveUIDrawer>();
			GameObject wave_button = Anchor(UIChild(hud, "wave_begin_button", typeof(Image), typeof(Button)), 0.5f, 1f);
			wave_button.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 80f);
			UIChild(wave_button, "resting_time_bar", typeof(Image));
			UIText(wave_button, "Text", "Begin Wave");

			GameObject tower_pane = Anchor(UIChild(hud, "tower_pane", typeof(Image)), 0.5f, 0f);
			// With the pivot at the bottom centre and a bottom-centre anchor, the pane's lower
			// edge sits on the screen's lower edge and it rises 250 units.
			tower_pane.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
			tower_pane.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 250f);
			// Content's parent's parent is the Scroll View (Content, Viewport, Scroll View), so
			// this centres the whole view in the pane, not only its content.
			ScrollContent(tower_pane).transform.parent.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero; // the cards' view in the middle of the pane
			// This card is handed over through the inspector field and is never added to
			// bank_prefabs, so it is a separate object from the banked "card_view".
			tower_pane.AddComponent<TowerSelectionGameplayPane>().tower_pane_icon_prefab = CardViewPrefab();

			GameObject dialogue = Anchor(UIChild(hud, "dialogue", typeof(Image)), 0.5f, 0f);
			// A negative y from a bottom-edge anchor places the centre 200 units below the bottom
			// edge.
			dialogue.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -200f);
			UIChild(dialogue, "prompt_icon", typeof(Image));
			UIText(dialogue, "dialogue_text");
			GameObject runner = Child(hud, "dialogue_runner", typeof(DialogueRunner));
			// The string must match the serialized field's name in NodeVisitedTracker, or nothing
			// is set.
			SetSerialized(runner.AddComponent<NodeVisitedTracker>(), "dialogueRunner", runner.GetComponent<DialogueRunner>());
			var option_panes = new System.Collections.Generic.List<RectTransform>();
			for (int i = 1; i <= 3; i++)
			{
				GameObject pane = UIChild(hud, "dialogue_option_" + i, typeof(Image), typeof(Button));
				UIText(pane, "dialogue_text");
				// Hidden here so the panes stay off once the HUD is activated.
				pane.SetActive(false);
				option_panes.Add(pane.GetComponent<RectTransform>());
			}

			GameObject autoplay = Anchor(UIChild(hud, "auto_play_panel"), 1f, 1f);
			UIText(autoplay, "auto_play_speed_text");
			UIChild(autoplay, "auto_play_button", typeof(Image), typeof(Button));

			GameObject abilities = Anchor(UIChild(hud, "abilities_panel"), 1f, 0.5f);
			GameObject ability_content = UIChild(abilities, "Content");
			for (int i = 1; i <= 4; i++)
			{
				GameObject button = UIChild(ability_content, "ability_" + i, typeof(Image), typeof(Button));
				UIChild(button, "inner_image", typeof(Image), typeof(HookesScale), typeof(ArborUIIconShadowBackground));
			}
			abilities.AddComponent<AbilitiesManager>();
			Anchor(UIChild(hud, "back_button", typeof(Image), typeof(Button)), 0f, 1f);
			// Set before the HUD is activated, so the list is filled when CharacterStatusCanvas
			// wakes; its order is dialogue_option_1 to 3.
			hud.AddComponent<CharacterStatusCanvas>().dialogue_option_panes = option_panes;
			hud.SetActive(true);

			// The older status canvas: `contents` with `mugshot`, `name`, `health_bar` and a notepad.
			GameObject status = UICanvas("GameplayStatusCanvas");
			// Same pattern as the HUD: GameplayStatusCanvas wakes only after `contents` and its
			// notepad exist.
			status.SetActive(false);
			GameObject status_contents = UIChild(status, "contents");
			UIChild(status_contents, "mugshot", typeof(Image));
			UIChild(status_contents, "name", typeof(Image));
			UIChild(status_contents, "health_bar", typeof(Image));
			ScrollContent(UIChild(status_contents, "notepad_content"));
			status.AddComponent<GameplayStatusCanvas>();
			status.SetActive(true);

			Manager<WaveManager>("WaveManager");

			// TDSelectionManager: its `Canvas` with `debug_text`, and the crosshair shown while a position is requested.
			GameObject selection = Inactive<TDSelectionManager>("TDSelectionManager", s => s.cursor_crosshair_sprite = Blank("cursor_crosshair", 32, 32));
			UIText(UIChild(selection, "Canvas", typeof(Canvas)), "debug_text");
			selection.SetActive(true);

			Manager<EntityProgressionManager>("EntityProgressionManager");
			Inactive<TutorialManager>("TutorialManager", t => t.arrow_sprite = Blank("tutorial_arrow", 32, 64)).SetActive(true);
			Manager<YarnCommands>("YarnCommands");
		}

		/// <summary>The card of the tower pane (inspector `tower_pane_icon_prefab`): CardButton with its icons and cost.</summary>
		static GameObject CardViewPrefab()
		{
			GameObject card = Anchor(NewPrefab("card_view", typeof(RectTransform), typeof(Image), typeof(Button)), 0.5f, 1f); // CardButton places it from the pane's top
			UIChild(card, "background_icon", typeof(Image));
			UIChild(card, "icon", typeof(Image));
			UIChild(card, "cost_icon", typeof(Image));
			UIText(card, "cost_text");
			card.AddComponent<CardButton>();
			return card;
		}

		/// <summary>
		/// Runs before BuildServices, because PrefabBank copies bank_prefabs once when it is built;
		/// any entry added later never reaches the bank.
		/// </summary>
		static void BuildGameplayPrefabs()
		{
			// PB:wave_image: a timeline icon with `unit_icon` (its shadow tinted by the spawn point), `flag_icon` and `unit`.
			GameObject wave_image = NewPrefab("wave_image", typeof(RectTransform), typeof(WaveImage));
			GameObject unit = UIChild(wave_image, "unit");
			UIChild(unit, "unit_icon", typeof(Image), typeof(ArborUIIconShadowBackground));
			UIChild(unit, "flag_icon", typeof(Image));
			// The id is the key scripts request from PrefabBank and has to match exactly.
			bank_prefabs.Add(("wave_image", wave_image));

			// PB:orb_stat_view: a ring gauge with its tooltip.
			GameObject orb = NewPrefab("orb_stat_view", typeof(RectTransform), typeof(CanvasGroup), typeof(Selectable));
			OrbChildren(orb);
			orb.AddComponent<OrbStatView>();
			bank_prefabs.Add(("orb_stat_view", orb));

			// PB:character_status_item: a notepad line (icon, quantity, name), clickable.
			GameObject status_item = NewPrefab("character_status_item", typeof(RectTransform), typeof(Image), typeof(Button));
			UIChild(status_item, "icon", typeof(Image));
			UIText(status_item, "quantity_text");
			UIText(status_item, "name_text");
			bank_prefabs.Add(("character_status_item", status_item));

			// PB:door: a trigger a unit walks into.
			GameObject door = NewPrefab("door", typeof(BoxCollider), typeof(Door));
			door.GetComponent<BoxCollider>().isTrigger = true;
			// 0.5 wide and deep and 2 high, centred on the door's origin.
			door.GetComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
			bank_prefabs.Add(("door", door));

			// PB:item: a pickup with `visuals/object`, `shadow`, `quantity_circle` and `quantity_text` (its 3D text casts a shadow copy).
			GameObject item = NewPrefab("item", typeof(HasData), typeof(Rigidbody), typeof(BoxCollider));
			// Unity only sends trigger events when a Rigidbody is involved; with gravity off the
			// pickup stays where it is placed.
			item.GetComponent<Rigidbody>().useGravity = false;
			item.GetComponent<BoxCollider>().isTrigger = true;
			item.GetComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
			Child(Child(item, "visuals"), "object", typeof(SpriteRenderer));
			Child(item, "shadow", typeof(SpriteRenderer));
			Child(item, "quantity_circle", typeof(SpriteRenderer));
			Child(item, "quantity_text", typeof(TextMesh), typeof(MeshRenderer), typeof(SetSortingOrder)).AddComponent<ArborUI3DIconShadowBackground>();
			item.AddComponent<IsItem>();
			bank_prefabs.Add(("item", item));
		}
	}
}
