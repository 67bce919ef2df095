// The HUD canvas (CharacterStatusCanvas) with the children its script looks up: portraits, the dialogue bubble and its option panes,
// the dialogue runner (DialogueRunner + NodeVisitedTracker), the wave bar, panels and buttons; and YarnCommands for <<commands>>.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static RectTransform Panel(GameObject parent, string name, params System.Type[] components)
		{
			var types = new System.Collections.Generic.List<System.Type> { typeof(RectTransform) };
			types.AddRange(components);
			return Child(parent, name, types.ToArray()).GetComponent<RectTransform>();
		}

		/// <summary>Sets a [SerializeField] private field, as Unity's inspector does.</summary>
		static void SetSerialized(Component component, string field, object value)
		{
			component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(component, value);
		}

		static void BuildDialogue()
		{
			GameObject hud = UICanvas("_CharacterStatusCanvas");
			hud.SetActive(false);
			var status = hud.AddComponent<CharacterStatusCanvas>();

			GameObject contents = Panel(hud, "contents").gameObject;
			GameObject notepad = Panel(contents, "notepad_content", typeof(Image)).gameObject;
			Panel(Panel(Panel(notepad, "Scroll View", typeof(Image)).gameObject, "Viewport", typeof(Image)).gameObject, "Content", typeof(ContentSizeFitter));

			// Portraits: the player on the left (with the name), the speaker or the last enemy hit on the right (with its HP orb).
			foreach (string side in new[] { "left_char", "right_char" })
			{
				RectTransform character = Panel(contents, side);
				character.anchoredPosition = side == "left_char" ? new Vector2(-700f, 0f) : new Vector2(700f, 0f);
				GameObject mugshot = Panel(character.gameObject, "mugshot", typeof(Image), typeof(Button), typeof(AffExamine)).gameObject;
				mugshot.GetComponent<RectTransform>().sizeDelta = new Vector2(240f, 240f);
				if (side == "left_char") UIText(character.gameObject, "left_username");
				else
				{
					GameObject orb = Panel(character.gameObject, "hp_view", typeof(CanvasGroup), typeof(Selectable)).gameObject;
					orb.SetActive(false);
					orb.AddComponent<OrbStatView>();
					foreach (string part in new[] { "outer_circle", "outer_circle_back", "outer_circle_black", "icon" }) Panel(orb, part, typeof(Image));
					UIText(orb, "text");
					Panel(orb, "side_text_area");
					UIText(orb, "side_text_label");
					orb.SetActive(true);
				}
			}

			// The wave bar, the tower pane, the ability panel and the back button (their own jobs fill them).
			GameObject wave_ui = Panel(contents, "wave_ui").gameObject;
			wave_ui.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 400f);
			Panel(wave_ui, "progress_underline", typeof(Image));
			GameObject wave_button = Panel(wave_ui, "wave_begin_button", typeof(Image), typeof(Button)).gameObject;
			UIText(wave_button, "Text");
			Panel(wave_button, "resting_time_bar", typeof(Image));
			Panel(contents, "tower_pane").anchoredPosition = new Vector2(0f, -200f);
			Panel(contents, "abilities_panel").anchoredPosition = new Vector2(250f, 0f);
			GameObject back = Panel(contents, "back_button", typeof(Image), typeof(Button)).gameObject;
			back.GetComponent<RectTransform>().anchoredPosition = new Vector2(40f, 400f);
			GameObject autoplay = Panel(contents, "auto_play_panel").gameObject;
			autoplay.GetComponent<RectTransform>().anchoredPosition = new Vector2(-40f, 205f);
			UIText(autoplay, "auto_play_speed_text");
			Panel(autoplay, "auto_play_button", typeof(Image), typeof(Button));

			// The dialogue bubble (hidden below the screen until a line comes), its prompt and text, then the option panes.
			GameObject bubble = Panel(contents, "dialogue", typeof(Image)).gameObject;
			bubble.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -200f);
			Panel(bubble, "prompt_icon", typeof(Image)).gameObject.SetActive(false);
			UIText(bubble, "dialogue_text");
			GameObject options = Panel(contents, "dialogue_options").gameObject;
			for (int i = 1; i <= 3; i++)
			{
				RectTransform pane = Panel(options, "dialogue_option_" + i, typeof(Image), typeof(Button));
				pane.anchoredPosition = new Vector2(0f, 100f * (2 - i));
				UIText(pane.gameObject, "dialogue_text");
				pane.gameObject.SetActive(false);
				status.dialogue_option_panes.Add(pane);
			}

			GameObject runner = Child(hud, "dialogue_runner", typeof(DialogueRunner));
			SetSerialized(runner.AddComponent<NodeVisitedTracker>(), "dialogueRunner", runner.GetComponent<DialogueRunner>());
			hud.SetActive(true);

			if (Object.FindObjectOfType<YarnCommands>() == null) Manager<YarnCommands>("YarnCommands");
		}
	}
}
