using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Character select, stage list, episode map, modes, settings and mail, started the way a player reaches them.</summary>
	public class ModesTests
	{
		const string initialized = "until All Initialization Complete";
		static readonly string[] to_mode_select = { initialized, "lua ArborSceneManager.RequestFade(\"mode_select\")", "until [scene] mode_select", "wait 30" };
		static readonly string[] pick_first_character = { "until [scene] character_select", "wait 60", "click character_select_item(Clone)/icon/icon", "wait 10", "click character_select_item(Clone)/icon/icon" };

		static string Run(params string[][] parts)
		{
			using (var server = new StandInServer())
				return Game.Run(server.url, Paths.Temp("data"), parts.SelectMany(p => p).ToArray());
		}

		// A stage load was asked of GameplayManager: the gameplay scene when it is built, else the request in the log.
		static void AssertStageLoadRequested(string output)
		{
			Assert.True(output.Contains("[scene] gameplay") || output.Contains("GameplayManager.DoLoadGameplay"), output);
		}

		// J27, SystemStoryMode: the story tile without a character goes through character select (first click marks, second picks) to the map.
		[Fact]
		public void StoryModePicksACharacterThenOpensTheMap()
		{
			string output = Run(to_mode_select, new[] { "lua GameManager.RequestStoryMode()" }, pick_first_character, new[] { "until [scene] lab_stageselect" });
			int select = output.IndexOf("[scene] character_select");
			int picked = output.IndexOf("[analytics] character_selected char_id=1");
			Assert.True(select >= 0 && picked > select, output);
			Assert.True(output.IndexOf("[scene] lab_stageselect") > picked, output);
		}

		// J28: the stage list shows s1 (s2 stays locked); a select shows name and strength; Go loads it.
		[Fact]
		public void StageListSelectsAndLoadsS1()
		{
			string output = Run(new[] { initialized, "lua ArborSceneManager.RequestFade(\"stage_select\")", "until [scene] stage_select", "wait 60", "click stage_button_0", "wait 30", "screen", "click stage_button_1", "click go_button", "wait 30" });
			Assert.Contains("stage_text: s1.First Steps |  | Enemy Strength : 1", output);
			Assert.Contains("[host] no active object named: stage_button_1", output);
			AssertStageLoadRequested(output);
		}

		// J29, J30: the map is built, a click on the node after the start travels there and the map is saved with the icon's new node.
		[Fact]
		public void MapTravelIsSaved()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				string output = Game.Run(server.url, data, to_mode_select.Concat(new[] { "lua GameManager.RequestStoryMode()" }).Concat(pick_first_character)
					.Concat(new[] { "until [scene] lab_stageselect", "wait 400", "click StageNodeView_1", "wait 200" }).ToArray());
				Assert.DoesNotContain("[host] StageNodeView_1", output);
				string prefs = File.ReadAllText(Directory.GetFiles(data, "*_arbor_player_prefs.json").Single());
				Assert.Contains("__episode_map__1_A", prefs);
				Assert.Contains("\"player_map_unit_position\": 1", prefs);
			}
		}

		// J31: base mode with a character picked loads stage b.
		[Fact]
		public void BaseModeLoadsTheBase()
		{
			string output = Run(to_mode_select, new[] { "lua GameManager.RequestLabMode()" }, pick_first_character, new[] { "wait 60" });
			Assert.Contains("[analytics] character_selected char_id=1", output);
			AssertStageLoadRequested(output);
		}

		// J32: survival mode is announced, asks for a character and loads a random stage.
		[Fact]
		public void SurvivalModeLoadsARandomStage()
		{
			string output = Run(to_mode_select, new[] { "lua GameManager.RequestSurvivalMode()" }, pick_first_character, new[] { "wait 60" });
			Assert.Contains("[analytics] survival_mode_launched", output);
			AssertStageLoadRequested(output);
		}

		// J35: the settings menu lists its entries; Credits shows the credits, Privacy Policy opens its page.
		[Fact]
		public void SettingsMenuOpensCreditsAndPrivacyPolicy()
		{
			string output = Run(new[] { initialized, "wait 30", "lua ArborSettings.Launch()", "wait 30", "screen", "click Credits", "wait 30", "screen", "lua ArborSettings.Launch()", "wait 30", "click Privacy Policy", "wait 30" });
			foreach (string entry in new[] { "Switch Account", "Audio Settings", "Credits", "Privacy Policy", "Privacy Options" })
				Assert.Contains("inner_text: " + entry, output);
			Assert.Contains("Made with the Arbor framework", output);
			Assert.Contains("[OpenURL] ", output);
		}

		// J90: letters whose Lua lets them appear; a letter types out; "Mark As Read" lowers the unread count and stays after a restart.
		[Fact]
		public void MailMarkedReadStaysRead()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				string output = Game.Run(server.url, data, initialized, "wait 30", "lua return ArborMailManager.GetNumUnreadMail()", "lua ArborMailManager.RequestMailbox()", "wait 30", "screen",
					"click (unread) Welcome!", "wait 150", "screen", "click Mark As Read", "wait 90", "lua return ArborMailManager.GetNumUnreadMail()");
				Assert.Contains("[lua] 2", output);
				Assert.DoesNotContain("Later", output);
				Assert.Contains("Text: Thanks for playing! Pick a character and clear the map, one node at a time.", output);
				Assert.Contains("[lua] 1", output);
				string again = Game.Run(server.url, data, initialized, "wait 30", "lua return ArborMailManager.GetNumUnreadMail()");
				Assert.Contains("[lua] 1", again);
			}
		}
	}

	/// <summary>The rules the stage list and the episode map rest on, in the booted game.</summary>
	[Collection("booted")]
	public class ModeRulesTests
	{
		readonly BootedGame game;
		public ModeRulesTests(BootedGame game) { this.game = game; }

		// J28: s1 is always open; s2 opens once its predecessor s1 is completed.
		[Fact]
		public void StageOpensOnceItsPredecessorIsCompleted()
		{
			Assert.Equal(new[] { "s1" }, StageCanvas.GetUnlockedStages(1));
			Character.SetStageCompletionStatus(1, "s1", true);
			Assert.Equal(new[] { "s1", "s2" }, StageCanvas.GetUnlockedStages(1));
			Character.SetStageCompletionStatus(1, "s1", false);
			Assert.Equal(new[] { "s1", "s2" }, StageCanvas.GetUnlockedStages(1, true));
		}

		// J29, J30: the saved map (nodes, cleared flags, the icon's node) is the map the next visit builds.
		[Fact]
		public void TheSavedMapComesBack()
		{
			Character.SetSelectedCharacterID(1);
			UnityEngine.SceneManagement.SceneManager.LoadScene("lab_stageselect");
			Assert.True(game.RunUntil(() => StageSelectController2.first_node != null && StageSelectController2.first_node.view != null));
			StageNodeInfo next = StageNodeInfo.id_to_info[StageSelectController2.first_node.children[0]];
			next.view.GetComponent<AffMapNodeTravel>().OnSelected();
			next.cleared = true;
			StageSelectController2.PersistMap();
			var saved = StageNodeInfo.id_to_info.ToDictionary(kv => kv.Key, kv => kv.Value.stage_id + "|" + kv.Value.cleared + "|" + string.Join(",", kv.Value.children));

			// Picking a character drops the map in memory; the next visit reads the save.
			ArborEventBus.Publish(new EventCharacterWasSelected(1));
			Assert.Empty(StageNodeInfo.id_to_info);
			UnityEngine.SceneManagement.SceneManager.LoadScene("mode_select");
			Assert.True(game.RunUntil(() => SceneTransitionManager.GetCurrentSceneName() == "mode_select"));
			UnityEngine.SceneManagement.SceneManager.LoadScene("lab_stageselect");
			Assert.True(game.RunUntil(() => StageNodeInfo.id_to_info.Count > 0 && StageSelectController2.first_node.view != null));
			Assert.Equal(saved, StageNodeInfo.id_to_info.ToDictionary(kv => kv.Key, kv => kv.Value.stage_id + "|" + kv.Value.cleared + "|" + string.Join(",", kv.Value.children)));
			Assert.Equal(next.stage_node_id, StageNodeView.selected_stage_node_info_id);
		}
	}
}
