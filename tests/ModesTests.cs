using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Character select, stage list, episode map, modes, settings and mail, started the way a player reaches them.</summary>
	public class ModesTests
	{
		/// <summary>
		/// Shared opening for the tests that start at mode select. Each "until" holds the script
		/// until that scene is logged, and the waits let a screen settle before the next click
		/// lands.
		/// </summary>
		static readonly string[] to_mode_select = { Game.ToTitle, "wait 60", "click title_button", "wait 60", "click Gotcha", "until [scene] mode_select", "wait 30" };
		/// <summary>
		/// The same icon is clicked twice: the first click only marks the character and the second
		/// picks it.
		/// </summary>
		static readonly string[] pick_first_character = { "until [scene] character_select", "wait 60", "click character_select_item(Clone)/icon/icon", "wait 10", "click character_select_item(Clone)/icon/icon" };

		static string Run(params string[][] parts)
		{
			using (var server = new StandInServer())
				return Game.Run(server.url, Paths.Temp("data"), parts.SelectMany(p => p).ToArray());
		}

		// A stage load was asked of GameplayManager: the gameplay scene when it is built, else the request in the log.
		static void AssertStageLoadRequested(string output)
		{
			// Either marker is enough. The whole output is the failure message, so a failing run
			// shows its log.
			Assert.True(output.Contains("[scene] gameplay") || output.Contains("GameplayManager.DoLoadGameplay"), output);
		}

		// J27, SystemStoryMode, J30: the story tile without a character goes through character select (first click marks, second picks) to the map;
		// a click on the node after the start travels there and the map is saved; Leave Map comes back, where the stage list is now open.
		[Fact]
		public void StoryModePicksACharacterThenOpensTheMap()
		{
			using (var server = new StandInServer())
			{
				// The data folder is kept in a local so the saved prefs can be read once the run
				// is over.
				string data = Paths.Temp("data");
				string output = Game.Run(server.url, data, to_mode_select.Concat(new[] { "screen", "click Story" }).Concat(pick_first_character)
					.Concat(new[] { "until [scene] lab_stageselect", "wait 400", "click StageNodeView_1", "wait 200", "click Leave Map", "until [scene] mode_select", "wait 30", "click Stages", "until [scene] stage_select" }).ToArray());
				// IndexOf gives -1 when a line is absent, so the ">= 0" check is what makes
				// "picked after select" mean both were logged.
				int select = output.IndexOf("[scene] character_select");
				int picked = output.IndexOf("[analytics] character_selected char_id=1");
				Assert.True(select >= 0 && picked > select, output);
				Assert.True(output.IndexOf("[scene] lab_stageselect") > picked, output);
				Assert.DoesNotContain("mode_name: Stages", output);
				Assert.DoesNotMatch(@"\[host\].*StageNodeView_1", output);
				Assert.Contains("[scene] stage_select", output);
				// Single throws unless exactly one prefs file was written to the data folder.
				string prefs = File.ReadAllText(Directory.GetFiles(data, "*_arbor_player_prefs.json").Single());
				Assert.Contains("__episode_map__1_A", prefs);
				// The icon's saved position is node 1, the node that was clicked.
				Assert.Contains("\"player_map_unit_position\": 1", prefs);
			}
		}

		// J27: back at mode select the player's portrait offers Change Character; character select comes, and once another unlocked
		// character is picked (Buddy, unlocked by the pref its availability Lua reads) mode select comes back with it selected.
		[Fact]
		public void PortraitChangesTheCharacter()
		{
			// icon#5: the second portrait's picture (after the HUD's hp orb icon and the first portrait's frame and picture)
			string output = Run(to_mode_select, new[] { "click Story" }, pick_first_character, new[] { "until [scene] lab_stageselect", "wait 400", "click Leave Map", "until [scene] mode_select", "wait 60",
				"lua PlayerPrefs.SetInt(\"__buddy_unlocked__\", 1)", "click left_char/mugshot", "key Mouse0", "wait 90", "screen", "click Change Character", "until [scene] character_select", "wait 60",
				"click icon#5", "wait 10", "click icon#5", "until [scene] mode_select", "wait 30", "lua return Character.GetSelectedPlayerID()" });
			Assert.Contains("inner_text: Change Character", output);
			// The search starts after the Change Character entry, so the character select reached
			// from the story tile is not counted.
			int again = output.IndexOf("[scene] character_select", output.IndexOf("inner_text: Change Character"));
			int picked = output.IndexOf("[analytics] character_selected char_id=2");
			// The order must be: character select again, then character 2 picked, then mode select
			// after the pick.
			Assert.True(again >= 0 && picked > again && output.IndexOf("[scene] mode_select", picked) > picked, output);
			Assert.Contains("[lua] 2", output);
		}

		// J31: base mode with a character picked loads stage b.
		[Fact]
		public void BaseModeLoadsTheBase()
		{
			// The trailing wait gives the stage load time to show up in the log.
			string output = Run(to_mode_select, new[] { "click Base" }, pick_first_character, new[] { "wait 60" });
			Assert.Contains("[analytics] character_selected char_id=1", output);
			AssertStageLoadRequested(output);
		}

		// J32: survival mode is announced, asks for a character and loads a random stage.
		[Fact]
		public void SurvivalModeLoadsARandomStage()
		{
			string output = Run(to_mode_select, new[] { "click Survival" }, pick_first_character, new[] { "wait 60" });
			Assert.Contains("[analytics] survival_mode_launched", output);
			AssertStageLoadRequested(output);
		}

		// J35, J23: the settings tile's menu lists its entries; Privacy Policy opens its page, Credits shows the credits; once closed, the tiles take clicks again.
		[Fact]
		public void SettingsMenuOpensCreditsAndPrivacyPolicy()
		{
			string output = Run(to_mode_select, new[] { "click Settings", "until [scene] mode_select", "wait 30", "screen", "click Privacy Policy", "wait 30", "click Credits", "wait 30", "screen",
				"click Gotcha", "wait 30", "click Survival", "until [scene] character_select" });
			foreach (string entry in new[] { "Switch Account", "Audio Settings", "Credits", "Privacy Policy", "Privacy Options" })
				Assert.Contains("inner_text: " + entry, output);
			Assert.Contains("Made with the Arbor framework", output);
			Assert.Contains("[OpenURL] ", output);
			// Reaching character select from the Survival tile shows that the tiles take clicks
			// again after the credits are closed.
			Assert.Contains("[scene] character_select", output);
		}

		// J90: the top bar's mail icon opens the letters whose Lua lets them appear; a letter types out; "Mark As Read" lowers the unread count and stays after a restart.
		[Fact]
		public void MailMarkedReadStaysRead()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				// The unread count is read by Lua before and after the letter is marked: 2, then
				// 1.
				string output = Game.Run(server.url, data, to_mode_select.Concat(new[] { "lua return ArborMailManager.GetNumUnreadMail()", "click bar_icon(Clone)#3", "wait 30", "screen",
					"click (unread) Welcome!", "wait 150", "screen", "click Mark As Read", "wait 90", "lua return ArborMailManager.GetNumUnreadMail()" }).ToArray());
				Assert.Contains("[lua] 2", output);
				Assert.DoesNotContain("Later", output);
				Assert.Contains("Text: Thanks for playing! Pick a character and clear the map, one node at a time.", output);
				Assert.Contains("[lua] 1", output);
				// A second run against the same server and the same data folder, so the count of 1
				// has to come from the saved state.
				string again = Game.Run(server.url, data, "until All Initialization Complete", "wait 30", "lua return ArborMailManager.GetNumUnreadMail()");
				Assert.Contains("[lua] 1", again);
			}
		}
	}

	/// <summary>The rules the stage list and the episode map rest on, in the booted game.</summary>
	[Collection("booted")]
	public class ModeRulesTests
	{
		readonly BootedGame game;
		/// <summary>
		/// The booted game is shared by the "booted" collection, so state left by one test is seen
		/// by the next.
		/// </summary>
		public ModeRulesTests(BootedGame game) { this.game = game; }

		/// <summary>Plays the running stage to its end as CombatTests does: each wave begun at once, its enemies knocked out.</summary>
		void Win()
		{
			string end = null;
			// The handler keeps the last end status. It is removed again below so it does not
			// outlive this call.
			var sub = ArborEventBus.Subscribe<EventGameplayStageEnd>(e => end = e.gameplay_stage_end_status);
			// At most 40 rounds. The loop stops as soon as any end status arrives.
			for (int i = 0; i < 40 && end == null; i++)
			{
				if (WaveManager.IsResting()) game.Input("click wave_begin_button");
				// ToList takes a copy before the hp are set, and null members are skipped.
				foreach (HasTeam enemy in HasTeam.GetTeamMembers("enemy").Where(t => t != null).ToList()) enemy.GetComponent<HasData>().SetDatum("hp", 0f);
				game.Input("hold LeftShift", "wait 20", "release LeftShift", "wait 1");
			}
			ArborEventBus.Unsubscribe(sub);
			// This fails both when 40 rounds pass without an end and when the end is anything but
			// Victory.
			Assert.Equal("Victory", end);
		}

		// J28: s1 is always open; a stage opens once its predecessor is completed.
		[Fact]
		public void StageOpensOnceItsPredecessorIsCompleted()
		{
			// Every stage is reset for character 1, so the result does not depend on what earlier
			// tests completed.
			foreach (string id in Stage.GetAllStageIDs()) Character.SetStageCompletionStatus(1, id, false);
			Assert.Equal(new[] { "s1" }, StageCanvas.GetUnlockedStages(1));
			Character.SetStageCompletionStatus(1, "s1", true);
			Assert.Equal(new[] { "s1", "s2" }, StageCanvas.GetUnlockedStages(1));
			Character.SetStageCompletionStatus(1, "s1", false);
			// With the second argument true, all 14 stages come back even though nothing is
			// completed.
			Assert.Equal(14, StageCanvas.GetUnlockedStages(1, true).Count);
		}

		// J28: a select shows the stage's name and strength; Go plays s1; once it is won the list comes back, and its Back button leads to mode select.
		[Fact]
		public void StageListPlaysS1AndComesBack()
		{
			GameplayTests.LeavePreviousStage(game);
			game.InScene("stage_select");
			bool intro_finished = false;
			// The subscription is made before Go is clicked, so the intro event cannot be missed.
			var sub = ArborEventBus.Subscribe<EventStageIntroFinished>(e => intro_finished = true);
			string selected = game.Input("wait 60", "click stage_button_0", "wait 30", "screen", "click go_button");
			Assert.Contains("stage_text: s1.First Steps |  | Enemy Strength : 1", selected);
			Assert.True(game.RunUntil(() => intro_finished && Stage.GetCurrentStageID() == "s1", 3000));
			ArborEventBus.Unsubscribe(sub);
			GameplayTests.FinishDialogue(game);
			Win();
			Assert.True(game.RunUntil(() => SceneTransitionManager.GetCurrentSceneName() == "stage_select", 600));
			game.Input("wait 30", "click stage_list_back_button");
			Assert.True(game.RunUntil(() => SceneTransitionManager.GetCurrentSceneName() == "mode_select", 600));
		}

		// J29: "Explore" on an uncleared stage node the icon travelled to loads that stage; after the victory (and the base) the map comes back
		// with the node cleared, the map saved and the episode's progress one further.
		[Fact]
		public void ExploringANodeAndWinningClearsIt()
		{
			GameplayTests.LeavePreviousStage(game);
			// Both keys are deleted so the map is built afresh and progression starts from a known
			// value; the assert below expects 2.
			ArborPlayerPrefs.DeleteKey("__episode_map__1_A");
			ArborPlayerPrefs.DeleteKey("_episode_progression__1");
			// Picking a character drops the map held in memory, so the scene builds from the
			// cleared prefs.
			ArborEventBus.Publish(new EventCharacterWasSelected(1));
			game.InScene("lab_stageselect");
			Assert.True(game.RunUntil(() => StageSelectController2.first_node != null && StageSelectController2.first_node.view != null));
			StageNodeInfo node = StageNodeInfo.id_to_info[StageSelectController2.first_node.children[0]];
			// If the first child has no stage, it is given s2 and marked uncleared, so Explore has
			// a stage to load.
			if (node.stage_id == null) { node.stage_id = "s2"; node.cleared = false; }
			string offered = game.Input("wait 300", "click StageNodeView_" + node.stage_node_id, "wait 200", "screen", "click Explore");
			Assert.Contains("inner_text: " + Stage.GetMetadata("stage_name", node.stage_id), offered);
			Assert.True(game.RunUntil(() => Stage.GetCurrentStageID() == node.stage_id && GameplayManager.GetCurrentState() == GameplayState.GAMEPLAY, 3000));
			Win();
			game.Input("wait 30", "click Maybe later");
			// After the victory, stage b (the base) loads before the map can come back.
			Assert.True(game.RunUntil(() => Stage.GetCurrentStageID() == "b", 1200));
			game.Input("wait 90", "click Gotcha", "wait 10", "click back_button");
			Assert.True(game.RunUntil(() => SceneTransitionManager.GetCurrentSceneName() == "lab_stageselect" && node.cleared, 1200));
			// The save keys node_data by the node id written as a string.
			Assert.True(ArborPlayerPrefs.GetJsonObject("__episode_map__1_A")["node_data"][node.stage_node_id.ToString()].Value<bool>("cleared"));
			Assert.Equal(2, ArborPlayerPrefs.GetInt("_episode_progression__1"));
			// The base's state outlives the base; later tests expect a stage's
			typeof(GameplayManager).GetField("_current_state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, GameplayState.OUTRO);
		}

		// J30, J96: on the map the arrow keys and the cursor at the screen's edge pan the camera over the map's plane, keeping it 10 back.
		[Fact]
		public void MapCameraPansWithArrowKeysAndTheScreenEdge()
		{
			Character.SetSelectedCharacterID(1);
			game.InScene("lab_stageselect");
			// The cursor is centred so edge panning stays off while the map settles.
			game.Input("mouse 960 540", "wait 400");
			UnityEngine.Vector3 start = UnityEngine.Camera.main.transform.position;
			// The right arrow pans in x. The cursor at row 1079 pans in y, and moving it back to
			// the centre stops the pan.
			game.Input("hold RightArrow", "wait 30", "release RightArrow", "mouse 960 1079", "wait 30", "mouse 960 540", "wait 10");
			UnityEngine.Vector3 moved = UnityEngine.Camera.main.transform.position;
			Assert.True(moved.x > start.x + 3f && moved.y > start.y + 3f, start + " " + moved);
			// Compared to two decimal places.
			Assert.Equal(-10f, moved.z, 2);
		}

		// J29, J30: the saved map (nodes, cleared flags, the icon's node) is the map the next visit builds.
		[Fact]
		public void TheSavedMapComesBack()
		{
			Character.SetSelectedCharacterID(1);
			// The scene is loaded directly, with no transition.
			UnityEngine.SceneManagement.SceneManager.LoadScene("lab_stageselect");
			Assert.True(game.RunUntil(() => StageSelectController2.first_node != null && StageSelectController2.first_node.view != null));
			StageNodeInfo next = StageNodeInfo.id_to_info[StageSelectController2.first_node.children[0]];
			next.view.GetComponent<AffMapNodeTravel>().OnSelected();
			next.cleared = true;
			StageSelectController2.PersistMap();
			// Each node is reduced to "stage|cleared|children", so the rebuilt map can be compared
			// by value.
			var saved = StageNodeInfo.id_to_info.ToDictionary(kv => kv.Key, kv => kv.Value.stage_id + "|" + kv.Value.cleared + "|" + string.Join(",", kv.Value.children));

			// Picking a character drops the map in memory; the next visit reads the save.
			ArborEventBus.Publish(new EventCharacterWasSelected(1));
			Assert.Empty(StageNodeInfo.id_to_info);
			// The trip through mode_select makes the next lab_stageselect build the map anew.
			UnityEngine.SceneManagement.SceneManager.LoadScene("mode_select");
			Assert.True(game.RunUntil(() => SceneTransitionManager.GetCurrentSceneName() == "mode_select"));
			UnityEngine.SceneManagement.SceneManager.LoadScene("lab_stageselect");
			Assert.True(game.RunUntil(() => StageNodeInfo.id_to_info.Count > 0 && StageSelectController2.first_node.view != null));
			Assert.Equal(saved, StageNodeInfo.id_to_info.ToDictionary(kv => kv.Key, kv => kv.Value.stage_id + "|" + kv.Value.cleared + "|" + string.Join(",", kv.Value.children)));
			Assert.Equal(next.stage_node_id, StageNodeView.selected_stage_node_info_id);
		}
	}
}
