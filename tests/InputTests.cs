using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	/// <summary>The input layer (J94), gamepad unit control without a gamepad (J97) and the autoplay bot's choices (J99).</summary>
	[Collection("booted")]
	public class InputTests
	{
		readonly BootedGame game;
		public InputTests(BootedGame game) { this.game = game; }

		// J94: the mouse, buttons, keys and legacy axes the host sets reach the game through ArborInput.
		[Fact]
		public void ArborInputReadsTheHostsMouseKeysAndAxes()
		{
			InputState.MoveMouse(new Vector2(300f, 200f));
			InputState.Tap(KeyCode.Mouse0);
			InputState.Press(KeyCode.D);
			bool down = false;
			// A tapped button may read as down for only one frame, so the result is latched with
			// `down ||` rather than read at the end.
			Assert.True(game.RunUntil(() => down = down || ArborInput.GetMouseButtonDown(0)));
			Assert.Equal(new Vector2(300f, 200f), ArborInput.GetMousePosition());
			Assert.True(ArborInput.GetKey(KeyCode.D));
			Assert.Equal(1f, ArborInput.GetAxis("horizontal"));
			InputState.Release(KeyCode.D);
			// Two frames let the release reach the axis.
			game.RunUntil(() => false, 2);
			Assert.Equal(0f, ArborInput.GetAxis("horizontal"));
		}

		// J97: with no gamepad (as on this desktop) UnitNavigationController leaves its unit where it is: no stick, no jump.
		[Fact]
		public void WithoutAGamepadTheUnitStaysPut()
		{
			// Precondition: the test only means something when no gamepad is connected.
			Assert.Null(UnityEngine.InputSystem.Gamepad.current);
			var unit = new GameObject("gamepad_unit");
			// Inactive while HasData and the character child are added, so the controller starts
			// with both in place.
			unit.SetActive(false);
			unit.AddComponent<HasData>();
			new GameObject("character").transform.SetParent(unit.transform, false);
			unit.AddComponent<UnitNavigationController>();
			unit.transform.position = new Vector3(2f, 3f, 4f);
			unit.SetActive(true);
			InputState.Press(KeyCode.D);
			InputState.Press(KeyCode.Space);
			game.RunUntil(() => false, 30);
			InputState.Release(KeyCode.D);
			InputState.Release(KeyCode.Space);
			Assert.Equal(new Vector3(2f, 3f, 4f), unit.transform.position);
			UnityEngine.Object.Destroy(unit);
		}

		/// <summary>Runs a bot node until it publishes T; returns what it published.</summary>
		T Publishes<T>(AIBotTestingNode node, int max_frames = 1200) where T : class
		{
			// Subscribes before OnBegan so an event published there is caught; the last event seen
			// wins, and the handler is removed before the assertion can fail.
			T seen = null;
			var sub = ArborEventBus.Subscribe<T>(e => seen = e);
			node.OnBegan();
			bool ok = game.RunUntil(() => { node.OnUpdate(); return seen != null; }, max_frames);
			ArborEventBus.Unsubscribe(sub);
			Assert.True(ok, node.GetName() + " published no " + typeof(T).Name);
			return seen;
		}

		// J99: the bot's choices: Story mode, an unlocked character (hovered, then clicked), an unlocked stage (selected, then confirmed), the title's proceed.
		[Fact]
		public void BotChoosesStoryAnUnlockedCharacterAndStage()
		{
			Assert.Equal("Story", Publishes<EventModeSelection>(new ModeSelectTestingNode()).mode_id);
			int hovered = Publishes<EventCharacterSelectIconHovered>(new CharacterSelectTestingNode()).char_id;
			Assert.Contains(hovered, Character.GetUnlockedCharacterIDs());
			// The stage choice below is checked against this character's unlocked stages.
			Character.SetSelectedCharacterID(hovered);
			string stage = Publishes<EventStageWasConfirmed>(new StageSelectTestingNode()).selected_stage_id;
			Assert.Contains(stage, StageCanvas.GetUnlockedStages(hovered, false));
			Assert.NotNull(Publishes<EventTitleProceedIntention>(new TitleTestingNode()));
		}

		// J99 (GAPS 4): while the sign-in popup shows, the playing bot gets past it as a guest after its delay.
		[Fact]
		public void BotGetsPastSignInAsAGuest()
		{
			ArborAuthManager.ClearAuthJWT();
			ArborAuthManager.RequestAuth();
			Assert.True(ArborAuthManager.IsVisible());
			TDTTestingBot.StartPlaying();
			try
			{
				// On failure the game's log is the message.
				Assert.True(game.RunUntil(() => ArborAuthManager.IsAuthorized() && !ArborAuthManager.IsVisible(), 1200), game.Log);
			}
			finally
			{
				TDTTestingBot.StopPlaying();
			}
		}

		// J99: in a stage the HUD's autoplay button sets the bot playing: it builds towers on the free placeable tiles.
		[Fact]
		public void AutoplayButtonBuildsTowersInAStage()
		{
			GameplayTests.Play(game, "s1");
			game.Input("click auto_play_button");
			try
			{
				Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<IsTower>().Length > 0, 1200), game.Log);
			}
			finally
			{
				TDTTestingBot.StopPlaying();
				// Restores bot speed and one tick per frame for the other tests in the shared
				// booted game.
				TDTTestingBot.SetSpeedFactor(0f);
				ArborTimeManager.SetSimFramesPerRender(1);
			}
		}
	}
}
