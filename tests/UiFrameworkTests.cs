using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The host's input lines typed into the game booted in this process; returns what the host printed.</summary>
	public static class HostLines
	{
		/// <summary>
		/// Runs each line as a host command and steps the game until that command reports Ready.
		/// The result holds everything printed across all lines.
		/// </summary>
		public static string Run(params string[] lines)
		{
			var printed = new StringWriter();
			var commands = new Host.Commands(new Host.Output(printed));
			foreach (string line in lines)
			{
				commands.Execute(line);
				// Capped at 4000 steps per line, so a command that never turns Ready stops
				// blocking the test. The run then moves on without failing.
				for (int i = 0; i < 4000 && !commands.Ready; i++) { Loop.Step(); commands.FrameDone(); }
			}
			return printed.ToString();
		}

		/// <summary>
		/// The result must be non-null, which is why scripts passed here end with "return true".
		/// </summary>
		public static void Lua(string code) { Assert.NotNull(ArborLuaManager.ExecuteLuaScript(code)); }
	}

	/// <summary>
	/// Tests in this collection share one booted game and run one after another. Each test
	/// therefore closes its menus and removes its objects so the next one starts clear.
	/// </summary>
	[Collection("booted")]
	public class UiFrameworkTests
	{
		readonly BootedGame game;
		public UiFrameworkTests(BootedGame game) { this.game = game; }

		// J13: a menu requested from Lua shows its title and exit button; a click on the exit button closes it.
		[Fact]
		public void AMenuFromLuaClosesOnItsExitButton()
		{
			HostLines.Lua("local c = ArborUIManager.GetMenuConfig() c.name = 'Lua Menu' c.stack_name = 'lua' ArborUIManager.RequestMenu(c) return true");
			string screen = HostLines.Run("wait 30", "screen");
			Assert.Contains("Title Bar Text: Lua Menu", screen);
			Assert.Contains("[button] Corner Exit Button", screen);
			HostLines.Run("click Corner Exit Button", "wait 30");
			Assert.Equal(0, ArborUIManager.NumMenusInStack("lua"));
			Assert.Null(GameObject.Find("Lua Menu"));
		}

		// J13: menus of one stack pile up (the lower one dims and loses its exit button), a non-stackable request on a busy
		// stack is refused, the topmost closes first, and a notification's "Gotcha" closes it and calls back.
		[Fact]
		public void MenusStackAndCloseTopmostFirst()
		{
			ArborUIManager.SimpleMenu("first", new System.Collections.Generic.List<string> { "a" }, new System.Collections.Generic.List<System.Action> { null }, "pile");
			ArborUIManager.SimpleMenu("second", new System.Collections.Generic.List<string> { "b" }, new System.Collections.Generic.List<System.Action> { null }, "pile");
			// A request that isn't marked stackable, on a stack that already holds menus, gets
			// null and adds nothing.
			Assert.Null(ArborUIManager.RequestMenu(new ArborMenuConfig { name = "lonely", stack_name = "pile" }));
			Assert.Equal(2, ArborUIManager.NumMenusInStack("pile"));
			// The condition never holds, so this just runs 60 frames for the stacking visuals to
			// settle.
			game.RunUntil(() => false, 60);
			var menus = ArborUIManager.GetRootRT().GetComponentsInChildren<CanvasGroup>();
			// The lower menu is any "pile" group that is not the last sibling and whose exit
			// button is hidden.
			CanvasGroup lower = System.Array.Find(menus, g => g.name == "pile" && g.transform.GetSiblingIndex() < g.transform.parent.childCount - 1 && g.transform.Find("Corner Exit Button") != null && !g.transform.Find("Corner Exit Button").gameObject.activeSelf);
			Assert.NotNull(lower);
			Assert.InRange(lower.alpha, 0.5f, 0.7f);
			Assert.False(lower.interactable);

			ArborUIManager.CloseMenuStackTopmost("pile");
			Assert.Equal(1, ArborUIManager.NumMenusInStack("pile"));
			// The exit button comes back on the menu that is now topmost.
			game.RunUntil(() => lower.transform.Find("Corner Exit Button").gameObject.activeSelf, 60);
			ArborUIManager.CloseAllMenuStacks();
			Assert.False(ArborUIManager.ExistsAnyView());

			bool closed = false;
			ArborUIManager.SimpleNotification("Read me", "Note!", true, "note", () => closed = true);
			Assert.Contains("inner_text: Read me", HostLines.Run("wait 20", "screen"));
			HostLines.Run("click Gotcha_1/text_pane", "wait 30");
			Assert.True(closed);
			Assert.Equal(0, ArborUIManager.NumMenusInStack("note"));
		}

		// J13: a searchable list hides the options the typed text doesn't match; a world-anchored menu follows its
		// anchor and closes once the anchor is gone.
		[Fact]
		public void MenuListsFilterAndWorldMenusFollowTheirAnchor()
		{
			var options = new System.Collections.Generic.List<string> { "Apple", "Banana", "Apricot" };
			ArborUIManager.SimpleMenu(null, options, new System.Collections.Generic.List<System.Action> { null, null, null }, "fruit", false, true, 0f, 0f, false, true);
			// The short wait lets the filter apply to the typed text before the screen is read.
			HostLines.Run("wait 20", "type search_bar ap", "wait 2");
			string screen = HostLines.Run("screen");
			Assert.Contains("inner_text: Apple", screen);
			Assert.Contains("inner_text: Apricot", screen);
			Assert.DoesNotContain("Banana", screen);
			ArborUIManager.CloseMenuStack("fruit");

			var anchor = new GameObject("menu_anchor");
			var config = new ArborMenuConfig { name = "anchored", anchored_to_world = true, transform_anchor = anchor.transform, width = 200f, height = 100f };
			RectTransform menu = ArborUIManager.RequestMenu(config);
			game.RunUntil(() => false, 40);
			Vector2 at_origin = menu.anchoredPosition;
			anchor.transform.position = new Vector3(2f, 0f, 0f);
			game.RunUntil(() => false, 20);
			// Moving the anchor 2 world units along x must move the menu more than 50 units right.
			Assert.True(menu.anchoredPosition.x > at_origin.x + 50f);
			Object.Destroy(anchor);
			game.RunUntil(() => false, 30);
			Assert.Equal(0, ArborUIManager.NumMenusInStack("anchored"));
			// Unity's == treats a destroyed object as null, whereas Assert.Null would only check
			// the reference.
			Assert.True(menu == null);
			game.RunUntil(() => false, 30);
		}

		// J13: a menu is dragged by its title bar, and a menu that persists its location opens again where it was left.
		[Fact]
		public void AMenuDraggedByItsTitleBarReopensWhereItWasLeft()
		{
			System.Func<RectTransform> open = () => ArborUIManager.RequestMenu(new ArborMenuConfig { name = "dragme", stack_name = "drag", persist_location = true, width = 400f, height = 300f });
			RectTransform menu = open();
			// The pointer is placed first because the drag is measured from here. Moving to (1060,
			// 490) is +100 in x and -50 in y, which is the (100, -50) expected below.
			HostLines.Run("wait 30", "mouse 960 540");
			GameObject bar = GameObject.Find("dragme/Title Bar");
			UnityEngine.EventSystems.EventSystem.StandInPress(bar);
			HostLines.Run("mouse 1060 490", "wait 2");
			UnityEngine.EventSystems.EventSystem.StandInRelease(bar);
			Assert.Equal(new Vector2(100f, -50f), menu.anchoredPosition);
			ArborUIManager.CloseMenuStack("drag");
			HostLines.Run("wait 30");
			menu = open();
			HostLines.Run("wait 30");
			Assert.Equal(new Vector2(100f, -50f), menu.anchoredPosition);
			ArborUIManager.CloseMenuStack("drag");
			// Leaves the pointer in a corner so it hovers nothing in the next test of the shared
			// game.
			HostLines.Run("mouse 5 5", "wait 30");
		}

		// J14: a popup's input is typed and submitted with its button; the value is kept and the popup slides away.
		[Fact]
		public void APopupInputIsTypedAndSubmitted()
		{
			bool submitted = false;
			var config = new ArborPopupConfig { prompt = "Your name?" };
			config.input_fields.Add("name");
			config.buttons.Add(new StringFunctionPair("OK", () => submitted = true));
			ArborPopupManager.Create(config);
			string screen = HostLines.Run("wait 40", "screen");
			Assert.Contains("Text: Your name?", screen);
			Assert.Contains("[button] popup_button(Clone)", screen);
			HostLines.Run("type popup_input_field(Clone) Alice", "click popup_button(Clone)", "wait 40");
			Assert.True(submitted);
			Assert.Equal("Alice", ArborNotificationPopup.GetPopupInputValue("name"));
			Assert.False(ArborNotificationPopup.IsPopupPresent());
		}

		// J14: popups queue one at a time; a prompt already waiting or showing is not queued twice.
		[Fact]
		public void PopupsQueueOneAtATime()
		{
			// The third Create repeats the prompt already showing, so it is not queued. Only two
			// popups ever appear.
			HostLines.Lua("ArborPopupManager.Create('first popup') ArborPopupManager.Create('second popup') ArborPopupManager.Create('first popup') return true");
			Assert.Contains("Text: first popup", HostLines.Run("wait 40", "screen"));
			Assert.Single(Object.FindObjectsOfType<ArborNotificationPopup>());
			// 80 frames let the first popup slide out and the second slide in.
			string screen = HostLines.Run("click popup_button(Clone)", "wait 80", "screen");
			Assert.Contains("Text: second popup", screen);
			Assert.DoesNotContain("first popup", screen);
			HostLines.Run("click popup_button(Clone)", "wait 80");
			Assert.False(ArborNotificationPopup.IsPopupPresent());
		}

		// J15: a toast shows its line, then fades and its canvas switches off.
		[Fact]
		public void AToastShowsAndGoes()
		{
			ToastCanvas.Request("Hello toast");
			Assert.Contains("Text: Hello toast", HostLines.Run("wait 20", "screen"));
			Assert.DoesNotContain("Hello toast", HostLines.Run("wait 120", "screen"));
		}

		// J15: a conditional toast block slides in, keeps its generated text while its condition holds, then slides out.
		[Fact]
		public void AConditionalToastBlockStaysWhileItsConditionHolds()
		{
			bool loading = true;
			int percent = 10;
			// The text function is read later, so the change to 60 after the request is what
			// shows. The spaces before "Loading" are part of the expected line.
			ToastBlock.CreateWithCondition("Loading...", 0f, _ => loading, null, () => "Loading " + percent + "%");
			percent = 60;
			Assert.Contains("Text:   Loading 60%", HostLines.Run("wait 60", "screen"));
			loading = false;
			// RunUntil's result is asserted because it tells whether the condition held within the
			// frame limit.
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<ToastBlock>() == null, 60));
		}

		// J16: center text types its message letter by letter, holds it, fades, and the yielding caller goes on.
		[Fact]
		public void CenterTextTypesHoldsAndFades()
		{
			bool done = false;
			ArborCoroutine.ArborStartCoroutine(Then(ArborCenterTextManager.RequestText(new CenterTextRequest { message = "Wave incoming", duration_sec = 1f, ending_delay_sec = 0.5f }), () => done = true));
			Text center = GameObject.Find("center_text").GetComponent<Text>();
			game.RunUntil(() => false, 30);
			// After 30 frames only part of the 13 characters is typed, so the length lies between
			// 3 and 10.
			Assert.InRange(center.text.Length, 3, 10);
			Assert.True(game.RunUntil(() => done, 300));
			Assert.Equal("Wave incoming", center.text);
			Assert.Equal(0f, center.GetComponent<CanvasGroup>().alpha);
		}

		/// <summary>
		/// Runs done only after the wrapped routine finishes, so a test can tell when a yielding
		/// caller would go on.
		/// </summary>
		static IEnumerator Then(IEnumerator routine, System.Action done)
		{
			yield return routine;
			done();
		}

		// J17: a splash slides its image in with the vocal, out again, then calls back.
		[Fact]
		public void ASplashShowsItsImageThenCallsBack()
		{
			bool done = false;
			SplashManager.CreateRequest("splash_clear", "vocal_announcer_clear", () => done = true);
			var group = GameObject.Find("SplashManager").GetComponent<CanvasGroup>();
			Image image = GameObject.Find("splash_image").GetComponent<Image>();
			// Full alpha marks the splash as in. The callback must not have fired yet at that
			// point.
			Assert.True(game.RunUntil(() => group.alpha >= 1f, 120));
			Assert.Equal(ArborConfig.DBSprite("splash_clear", "db_img"), image.sprite);
			Assert.False(done);
			Assert.True(game.RunUntil(() => done, 600));
			Assert.Equal(0f, group.alpha);
		}

		// J18: floating text rises over its world point, fades and is removed.
		[Fact]
		public void FloatingTextRisesAndGoes()
		{
			DebugMiniText.Create(Vector3.zero, "$5", Color.yellow, Color.white);
			// Two frames so the created text exists under its clone name and its starting position
			// can be read.
			game.RunUntil(() => false, 2);
			GameObject text = GameObject.Find("debug_mini_text(Clone)");
			Assert.NotNull(text);
			float start_y = text.GetComponent<RectTransform>().anchoredPosition.y;
			Assert.Contains("debug_mini_text(Clone): $5", HostLines.Run("wait 20", "screen"));
			Assert.True(text.GetComponent<RectTransform>().anchoredPosition.y > start_y + 30f);
			Assert.True(game.RunUntil(() => text == null, 200));
		}

		// J19: a speech bubble from Lua follows its speaker and fades away once the speaker is gone.
		[Fact]
		public void ASpeechBubbleFollowsItsSpeaker()
		{
			var speaker = new GameObject("speaker");
			speaker.transform.position = new Vector3(3f, 0f, 0f);
			HostLines.Lua("ArborSpeechManagerLuaProxy.CreateBubble('Hi there', GameObject.Find('speaker').g.transform) return true");
			GameObject bubble = GameObject.Find("special bubble");
			Assert.Equal("Hi there", bubble.transform.Find("inner_text").GetComponent<Text>().text);
			speaker.transform.position = new Vector3(5f, 0f, 0f);
			game.RunUntil(() => false, 70);
			// After the move, the bubble sits 2 units above the speaker's new position.
			Assert.Equal(new Vector3(5f, 2f, 0f), bubble.transform.position);
			Assert.Equal(1f, bubble.GetComponent<CanvasGroup>().alpha, 2);
			Object.Destroy(speaker);
			Assert.True(game.RunUntil(() => bubble == null, 120));
		}

		// J20: a bouncy button springs larger while hovered, not while its condition fails, and its clicks fire either way.
		[Fact]
		public void ABouncyButtonGrowsOnHoverUnlessItsConditionFails()
		{
			game.InScene("cutscene");
			GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
			box.name = "bouncy_box";
			var button = box.AddComponent<BouncyButton>();
			int clicks = 0;
			button.OnClickDownAction += () => clicks++;
			try
			{
				HostLines.Run("click bouncy_box", "wait 60");
				// The click leaves the pointer over the box, so it is hovered. "clickat 3 0" then
				// moves the pointer off the box.
				Assert.Equal(1.1f, box.transform.localScale.x, 2);
				HostLines.Run("clickat 3 0", "wait 60");
				Assert.Equal(1f, box.transform.localScale.x, 2);
				button.RegisterCondition(() => false);
				HostLines.Run("click bouncy_box", "wait 30");
				Assert.Equal(1f, box.transform.localScale.x, 2);
				// The click at 3 0 misses the box, so only the two box clicks count. The failing
				// condition stops the growth but not the click.
				Assert.Equal(2, clicks);
			}
			finally
			{
				Object.Destroy(box);
				// Moves the pointer off so no hover is left behind for later tests.
				HostLines.Run("clickat 3 0");
			}
		}
	}
}
