using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Items, the character profile, cards, rank ups, stats and the continue and game-over screens, in the booted game.</summary>
	[Collection("booted")]
	public class EconomyTests
	{
		readonly BootedGame game;
		public EconomyTests(BootedGame game) { this.game = game; }

		static EntityInfo Player() { return Unit.GetEntityForPlayer(); }
		static List<IsItem> Items(int id) { return Object.FindObjectsOfType<IsItem>().Where(i => i.GetComponent<HasData>().GetDatumInt("id") == id).ToList(); }

		/// <summary>Character 1 chosen and its cards known (the server's inventory and the card data are in).</summary>
		void WithOwnedCards()
		{
			Character.SetSelectedCharacterID(1);
			Assert.True(game.RunUntil(() => ArborCardManager.GetCardType("units_3") != null && Character.GetOwnedCards().Count > 0, 1200));
		}

		// J69: walking onto the currency drop adds its dollars to the player's inventory JSON and the notepad.
		[Fact]
		public void CurrencyIsPickedUpIntoTheInventory()
		{
			game.InScene("title"); // the stage comes with a fresh camera
			GameplayTests.Play(game, "s1");
			GameplayTests.FinishDialogue(game);
			int before = Item.GetPlayerCurrency();
			string run = game.Input("clickat 6 -1", "wait 240", "screen");
			int after = Item.GetPlayerCurrency();
			Assert.True(after >= before + 15, run);
			var inventory = JsonUtility.FromJson<Item.InventorySerializer>(Player().GetDatumString("inventory"));
			Assert.Equal(after, inventory.GetItemCount(ItemType.DOLLAR));
			Assert.Contains("quantity_text: " + after, run);
		}

		// Inventory arithmetic: adding joins a stack, spending to zero drops it, a spend of what isn't held adds nothing; tags are k=v.
		[Fact]
		public void InventoryArithmeticAndTags()
		{
			var inventory = new Item.InventorySerializer();
			inventory.AddItem(7, 10, "");
			inventory.AddItem(7, 5, "");
			inventory.AddItem(14, -3, "");
			Assert.Equal(15, inventory.GetItemCount(7));
			Assert.Single(inventory.items);
			inventory.AddItem(7, -15, "");
			Assert.Empty(inventory.items);
			Assert.Equal(0, inventory.GetItemCount(7));

			Assert.True(Item.DoesItemExist(14));
			Assert.Equal(new List<string> { "14" }, Item.Query("crafting"));
			Assert.Equal("25", Item.GetTagDatum("8", "heal"));
			Assert.Equal("Star Shard", Item.GetData(14)["display_name"]);
		}

		// J70: an enemy knocked out in a stage gives its exp, drops its currency and, knocked out with overkill, a crafting part per drop.
		[Fact]
		public void EnemyKnockOutGivesExpCurrencyAndShards()
		{
			GameplayTests.Play(game, "s2");
			int exp = Character.GetCurrentExp();
			var before = Object.FindObjectsOfType<IsItem>().ToList();
			GameObject grunt = Unit.Create(2, 4, -3, "enemy");
			EntityInfo entity = grunt.GetComponent<HasData>().GetEntity();
			ArborEventBus.Publish(new EventKO(grunt.name, "enemy", 2, entity, grunt.transform.position, 50f));
			Object.DestroyImmediate(grunt); // before its behaviours start ticking
			List<IsItem> drops = Object.FindObjectsOfType<IsItem>().Except(before).ToList();
			try
			{
				Assert.Equal(exp + 5, Character.GetCurrentExp());
				Assert.Contains(drops, d => d.GetComponent<HasData>().GetDatumInt("id") == ItemType.DOLLAR && d.GetQuantity() == 3);
				Assert.Equal(6, drops.Count(d => d.GetComponent<HasData>().GetDatumInt("id") == 14));
			}
			finally
			{
				foreach (IsItem drop in drops) Object.Destroy(drop.gameObject);
			}
		}

		// Level from exp (lvl^3 + 100 more for each level), lives (2 by default, never below 0, back to 2 on a game over),
		// stage completion, and the posse and towers from the owned cards.
		[Fact]
		public void ProfileRules()
		{
			LevelStatus start = Character.GetLevelForExp(0);
			Assert.Equal((1, 101), (start.lvl, start.required_additional_exp_for_next_levelup));
			Assert.Equal((1, 100), (Character.GetLevelForExp(100).lvl, Character.GetLevelForExp(100).remaining_exp));
			LevelStatus two = Character.GetLevelForExp(110);
			Assert.Equal((2, 9, 108), (two.lvl, two.remaining_exp, two.required_additional_exp_for_next_levelup));
			Assert.Equal(209, Character.GetExpForLevel(3));
			for (int level = 1; level <= 6; level++) Assert.Equal(level, Character.GetLevelForExp(Character.GetExpForLevel(level)).lvl);

			WithOwnedCards();
			Character.SetLives(-1);
			Assert.Equal(0, Character.GetLives());
			ArborEventBus.Publish(new EventDidGameOver(1));
			Assert.Equal(2, Character.GetLives());

			Character.SetStageCompletionStatus(1, "s9", true);
			Assert.True(Character.GetStageCompletionStatus(1, "s9"));
			Assert.False(Character.GetStageCompletionStatus(2, "s9"));
			Character.SetStageCompletionStatus(1, "s9", false);

			var posse = Character.GetCurrentPlayerPosse()["current_player_posse"].AsArray;
			Assert.Equal((1, 3), (posse.Count, posse[0].AsInt));
			Assert.Equal(new List<int> { 1, 2, 3 }, Character.GetCurrentPlayerTowers());
		}

		// J71: the card types are the served card data; regenerated from the sheets they are the same, and the starting decks come from initial_data.
		[Fact]
		public void CardTypesComeFromTheCardData()
		{
			WithOwnedCards();
			CardType buddy = ArborCardManager.GetCardType("units_3");
			Assert.Equal("Buddy", buddy.attributes["display_name"]);
			Assert.Equal(new List<string> { "units" }, buddy.tags);
			Assert.Null(ArborCardManager.GetCardType("units_99"));

			var served = JObject.Parse(File.ReadAllText(Path.Combine(Paths.repo, "config", "card_type_data.json")))["card_types"].ToObject<JObject>();
			var regenerated = JObject.Parse(ArborCardManager._RefreshCardTypes())["card_types"].ToObject<JObject>();
			Assert.Equal(served.Properties().Select(p => p.Name).OrderBy(n => n), regenerated.Properties().Select(p => p.Name).OrderBy(n => n));
			Assert.True(File.Exists(Application.persistentDataPath + "/card_type_data.json"));
			var starting = JObject.Parse(ArborCardManager.GenerateCharacterStartingCards());
			Assert.Equal(new[] { "items_8", "towers_1", "towers_2", "towers_3", "units_3" }, starting["1"]["deck"].Children<JProperty>().Select(p => (string)p.Value["card_type_id"]).OrderBy(n => n));
		}

		// J72: the loadout picker's tabs count the owned cards; a click moves a card into the first free slot, a second click takes it back.
		[Fact]
		public void LoadoutPickerMovesCardsIntoSlots()
		{
			WithOwnedCards();
			game.Input("lua ArborSceneManager.RequestFade(\"card_select\")");
			Assert.True(game.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "card_select", 600));
			string shown = game.Input("wait 30", "screen");
			Assert.Contains("Text: Towers (3)", shown);
			Assert.Contains("Text: Allies (1)", shown);
			Assert.Contains("Text: Items (1)", shown);
			Assert.Contains("cost_text: 10", shown);
			Transform slot_0 = GameObject.Find("selected_slot_0").transform, slot_1 = GameObject.Find("selected_slot_1").transform;
			Transform content = GameObject.Find("card_select_canvas/Scroll View/Viewport/Content").transform;
			game.Input("click Content/card_view(Clone)", "wait 5", "click units", "wait 5");
			Assert.Equal(1, slot_0.childCount);
			game.Input("click Content/card_view(Clone)", "wait 5");
			Assert.Equal((1, 0), (slot_1.childCount, content.childCount));
			game.Input("click selected_slot_1/card_view(Clone)", "wait 5");
			Assert.Equal((0, 1), (slot_1.childCount, content.childCount));
		}

		// J73 in the base area: the player's Rank Up menu; without 5 star shards "Not enough recourses!"; with them rank 2, the shards
		// spent and the stats recomputed by their equations.
		[Fact]
		public void RankUpInTheBaseChargesShardsAndRaisesStats()
		{
			game.InScene("title"); // the base comes with a fresh camera
			GameplayTests.LeavePreviousStage(game);
			game.Input("wait 1");
			ArborLuaManager.ExecuteLuaScript("Stage.Load(\"b\")");
			Assert.True(game.RunUntil(() => GameplayManager.GetCurrentState() == GameplayState.BASE && TDUtilities.GetGameplayContainerTransform().Find("player") != null, 600));
			EntityInfo player = Player();
			player.SetDatum("rank", 1);
			Item.ChangeItemInInventory(player, 14, -Item.GetItemCount(player, 14));
			try
			{
				string menu = game.Input("wait 120", "click Gotcha", "click player", "wait 30", "click Rank Up", "wait 60", "screen");
				Assert.Contains("Title Bar Text: Rank Up!", menu);
				Assert.Contains("inner_text: Required Material", menu);
				Assert.Contains("Text: 100 | <color=red>110</color>", menu); // each stat with its value after the rank up
				string refused = game.Input("click Confirm Rank Up!", "wait 30", "screen");
				Assert.Contains("inner_text: Not enough recourses!", refused);
				Assert.Equal(1, player.GetDatumInt("rank"));

				Item.ChangeItemInInventory(player, 14, 7);
				game.Input("click Gotcha", "wait 10", "click Confirm Rank Up!", "wait 30");
				Assert.Equal(2, player.GetDatumInt("rank"));
				Assert.Equal(2, Item.GetItemCount(player, 14));
				Assert.Equal((110f, 11f, 6f), (player.GetDatumFloat("max_hp"), player.GetDatumFloat("atk"), player.GetDatumFloat("def")));
			}
			finally
			{
				ArborUIManager.CloseAllMenuStacks();
				player.SetDatum("rank", 1);
				player.SetDatum("hp", player.GetDatumFloat("max_hp"));
			}
		}

		// Rank-up cost and stat equations: 5 shards a rank level (10 at rank 2), the stats from the units sheet at rank n.
		[Fact]
		public void RankUpCostAndStatEquations()
		{
			WithOwnedCards();
			EntityInfo entity = EntityInfo.Create("rank_rule_buddy", new Dictionary<string, string>(ArborConfig.ParseLargeDatabase("units")[3]));
			EntityInfo player = Player();
			int shards = Item.GetItemCount(player, 14);
			try
			{
				Assert.Equal((70f, 7f, 3f), (entity.GetDatumFloat("max_hp"), entity.GetDatumFloat("atk"), entity.GetDatumFloat("def")));
				entity.SetDatum("rank", 2);
				Item.ChangeItemInInventory(player, 14, 9 - shards);
				ArborEventBus.Publish(new EventRankUpIntention(entity.GetEntityKey()));
				Assert.Equal(2, entity.GetDatumInt("rank"));
				Item.ChangeItemInInventory(player, 14, 1);
				ArborEventBus.Publish(new EventRankUpIntention(entity.GetEntityKey()));
				Assert.Equal(3, entity.GetDatumInt("rank"));
				Assert.Equal(0, Item.GetItemCount(player, 14));
				Assert.Equal((84f, 8f, 5f), (entity.GetDatumFloat("max_hp"), entity.GetDatumFloat("atk"), entity.GetDatumFloat("def")));
				Assert.Contains("Don't lose your progress!", game.Input("wait 30", "screen")); // above rank 2 a guest is offered an account (the popup slides in)
			}
			finally
			{
				game.Input("click Later");
				ArborUIManager.CloseAllMenuStacks();
				entity.SetDatum("rank", 1);
				entity.DestroyEntity();
			}
		}

		// J74: the player's portrait offers Stats, which opens the player's stat panel with an orb per ranked stat, its value and in red its value after a rank up.
		[Fact]
		public void PlayerStatsOpenFromThePortrait()
		{
			GameplayTests.Play(game, "s2");
			string offered = game.Input("click left_char/mugshot", "key Mouse0", "wait 90", "screen"); // the menu flies in from the portrait
			Assert.Contains("inner_text: Stats", offered);
			string shown = game.Input("click Stats", "wait 60", "screen");
			ArborUIManager.CloseAllMenuStacks();
			Assert.Contains("Title Bar Text: stats_Hero", shown);
			foreach (string value in new[] { "100 | <color=red>110", "10 | <color=red>11", "5 | <color=red>6" }) Assert.Contains("Text: " + value + "</color>", shown);
		}

		// J75: the stats sheet: which stats exist, their colour and their orb icon (an https sprite or a Lua label).
		[Fact]
		public void StatDefinitions()
		{
			Assert.True(Stat.Exists("atk"));
			Assert.False(Stat.Exists("luck"));
			Assert.Equal(new HashSet<string> { "hp", "max_hp", "atk", "def", "spd", "cld" }, Stat.GetAllStats());
			Assert.Equal(new Color(0xE0 / 255f, 0x40 / 255f, 0x40 / 255f, 1f), Stat.GetColorForStat("atk"));
			Assert.True(Stat.HasDatumForStat("max_hp", "progression_equation_lua"));
			Assert.False(Stat.HasDatumForStat("spd", "progression_equation_lua"));
			Assert.Equal("HP", Stat.GetIconForStat("hp").text_icon);
			Assert.NotNull(Stat.GetIconForStat("atk").image_icon);
		}

		// J33: the defeat screen counts down from 9 with the lives left; Continue refills hp; Give Up ends the run with the currency emptied.
		[Fact]
		public void ContinueRefillsHpAndGivingUpEmptiesTheCurrency()
		{
			GameplayTests.Play(game, "s2");
			EntityInfo player = Player();
			Character.SetLives(2);
			bool continued = false, over = false;
			var continue_sub = ArborEventBus.Subscribe<EventDidContinue>(e => continued = true);
			var over_sub = ArborEventBus.Subscribe<EventDidGameOver>(e => over = true);
			try
			{
				player.SetDatum("hp", 10f);
				string shown = game.Input("lua ResultsScreenManager.Launch()", "wait 130", "screen");
				Assert.True(shown.Contains("continue_lives_text: 2") && shown.Contains("continue_big_number: 9") && shown.Contains("[button] continue_button"), shown);
				game.Input("click Continue");
				Assert.True(game.RunUntil(() => continued && !ResultsScreenManager.IsVisible(), 300));
				Assert.Equal(player.GetDatumFloat("max_hp"), player.GetDatumFloat("hp"));
				Assert.False(over);

				Item.ChangeItemInInventory(player, ItemType.DOLLAR, 20);
				game.Input("lua ResultsScreenManager.Launch()", "wait 130", "click Give Up");
				Assert.True(game.RunUntil(() => over, 400));
				Assert.Equal(0, Item.GetPlayerCurrency());
				Assert.True(game.RunUntil(() => !ResultsScreenManager.IsVisible(), 120));
			}
			finally
			{
				ArborEventBus.Unsubscribe(continue_sub);
				ArborEventBus.Unsubscribe(over_sub);
			}
		}

		// J33 with no lives left: no choice is offered and the run ends in a game over.
		[Fact]
		public void NoLivesLeftEndsInAGameOver()
		{
			GameplayTests.Play(game, "s2");
			Character.SetLives(0);
			bool over = false;
			var sub = ArborEventBus.Subscribe<EventDidGameOver>(e => over = true);
			string shown = game.Input("lua ResultsScreenManager.Launch()", "wait 90", "screen");
			Assert.True(game.RunUntil(() => over, 400));
			ArborEventBus.Unsubscribe(sub);
			Assert.DoesNotContain("[button] continue_button", shown);
			Assert.Equal(2, Character.GetLives());
			Assert.True(game.RunUntil(() => !ResultsScreenManager.IsVisible(), 120));
		}

		// J34: the game-over screen plays the game-over dialogue, counts one more game over and heals the player.
		[Fact]
		public void GameOverScreenCountsUp()
		{
			GameplayTests.Play(game, "s2");
			int before = Character.GetGameOvers();
			Player().SetDatum("hp", 1f);
			bool finished = false;
			var sub = ArborEventBus.Subscribe<EventGameOverScreenFinished>(e => finished = true);
			string shown = game.Input("lua GameOverScreenManager.Launch()", "wait 300", "screen");
			Assert.True(game.RunUntil(() => finished, 1500));
			ArborEventBus.Unsubscribe(sub);
			Assert.Contains("primary_result_text: Game Over", shown);
			Assert.Contains("dialogue_text:  I... I can't go on like this.", shown);
			Assert.Equal(before + 1, Character.GetGameOvers());
			Assert.Equal((before + 1).ToString(), GameObject.Find("game_over_counter").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Equal(Player().GetDatumFloat("max_hp"), Player().GetDatumFloat("hp"));
		}
	}
	/// <summary>The profile across a restart of the program.</summary>
	public class EconomyRestartTests
	{
		// A game over counted in one run is counted on from in the next; the character and its owned cards are still there.
		[Fact]
		public void CountsAndOwnedCardsAreKeptAfterARestart()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				string first = Game.Run(server.url, data, "until All Initialization Complete", "lua ArborSceneManager.RequestFade(\"mode_select\")", "until [scene] mode_select",
					"wait 30", "lua GameManager.RequestStoryMode()", "until [scene] character_select", "wait 60", "click character_select_item(Clone)/icon/icon", "wait 10",
					"click character_select_item(Clone)/icon/icon", "until [scene] lab_stageselect", "wait 60", "lua GameOverScreenManager.Launch()", "until 2400 [scene] mode_select", "wait 90");
				Assert.Contains("[analytics] game_over", first);
				string prefs_file = Directory.GetFiles(data, "*_arbor_player_prefs.json").Single();
				Assert.Contains("\"___gameovers___\": 1", File.ReadAllText(prefs_file));

				string second = Game.Run(server.url, data, "until All Initialization Complete", "lua ArborSceneManager.RequestFade(\"card_select\")", "until [scene] card_select",
					"wait 30", "screen", "lua GameOverScreenManager.Launch()", "until 2400 [analytics] game_over", "wait 900");
				Assert.Contains("Text: Allies (1)", second);
				Assert.Contains("Text: Towers (3)", second);
				Assert.Contains("\"___gameovers___\": 2", File.ReadAllText(prefs_file));
			}
		}
	}
}
