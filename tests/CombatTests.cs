using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Units, combat and towers in a stage started as a player starts one (see GameplayTests.Play).</summary>
	[Collection("booted")]
	public class CombatTests
	{
		readonly BootedGame game;
		public CombatTests(BootedGame game) { this.game = game; }

		/// <summary>Signed in as a guest (as the loading screen does) so the character's cards (towers) are known.</summary>
		static void SignIn(BootedGame game)
		{
			// The request is repeated, up to 20 times with 30 frames each, until authorization
			// holds; after that the assertion fails.
			for (int i = 0; i < 20 && !ArborAuthManager.IsAuthorized(); i++)
			{
				ArborEventBus.Publish(new EventGuestAuthRequested());
				game.RunUntil(() => ArborAuthManager.IsAuthorized(), 30);
			}
			Assert.True(ArborAuthManager.IsAuthorized());
			// The inventory is nudged only when character 1 has no cards yet; the cards may then
			// take up to 1200 frames to arrive.
			if (ArborUserManager.GetCardsForCharacter(1).Count == 0) ArborUserManager.NotifyOfPossibleInventoryChange();
			Assert.True(game.RunUntil(() => ArborUserManager.GetCardsForCharacter(1).Count > 0, 1200));
		}

		static List<HasTeam> Team(string team) { return HasTeam.GetTeamMembers(team).Where(t => t != null).ToList(); }
		static EntityInfo Player() { return Unit.GetEntityForPlayer(); }
		static int Dollars() { return Item.GetItemCount(Player(), ItemType.DOLLAR); }
		static GameObject Spawn(string lua) { return (GameObject)ArborLuaManager.ExecuteLuaScript("return " + lua).ToObject(); }

		/// <summary>Which of the tower pane's cards (card_view(Clone)#n) builds that tower type.</summary>
		static int Card(int tower_id)
		{
			var cards = UnityEngine.StandIn.Loop.LiveGameObjects().Where(g => g.activeInHierarchy && g.name == "card_view(Clone)").ToList();
			// FindIndex gives -1 when no active card builds the type, so this returns 0; otherwise
			// the 1-based n of the card's #n name.
			return cards.FindIndex(c => c.GetComponent<CardButton>().card_data["id"] == tower_id.ToString()) + 1;
		}

		/// <summary>Builds a tower on the placeable cell as a player does: click the tile, click the tower's card.</summary>
		void BuildTower(int x, int z, int tower_id = 1)
		{
			game.Input("clickat " + x + " " + z, "wait 5", "click card_view(Clone)#" + Card(tower_id), "wait 10", "mouse 960 540", "wait 2");
		}

		// J53 and J12: Unit.Create from Lua makes enemies, allies and NPCs with their parts; a component set's Lua behaviours run their hooks.
		[Fact]
		public void LuaSpawnsUnitsOfEachKind()
		{
			GameplayTests.Play(game, "s2");
			ArborLuaManager.ExecuteLuaScript("Unit.Create(2, 6, 3)");
			GameObject ally = UnitLuaProxy._Create(3, 2, 1, false, "player");
			GameObject npc = UnitLuaProxy._Create(3, 5, 1, false, "npc");
			GameObject guard = UnitLuaProxy._Create(2, 6, 4, false, "enemy", "guard", "mood=grim");
			string log = game.Input("wait 10", "screen");
			Assert.Contains("[world] unit_", log);
			// Unit.Create(2, 6, 3) is expected at world x 6, z -3: the last argument shows up as a
			// negative z.
			Assert.Contains(Team("enemy"), t => Mathf.RoundToInt(t.transform.position.x) == 6 && Mathf.RoundToInt(t.transform.position.z) == -3);
			Assert.NotNull(ally.GetComponent<AffCommandMoveTo>());
			Assert.NotNull(ally.GetComponent<DesiredPositionIsNearestOpponent>());
			Assert.Null(ally.GetComponent<DesiredPositionIsPlayerAvatar>());
			Assert.Equal("npc", npc.GetComponent<HasTeam>().GetTeamName());
			GameObject player = TDUtilities.GetGameplayContainerTransform().Find("player").gameObject;
			Assert.NotNull(player.GetComponent<IsPlayerAvatar>());
			Assert.Equal(LayerMask.NameToLayer("player"), player.layer);
			HasData guard_data = guard.GetComponent<HasData>();
			Assert.Equal(2, guard.GetComponents<LuaScript>().Length);
			Assert.Contains("[lua behaviour] started on " + guard.name, log);
			Assert.Equal("hello from " + guard.name, guard_data.GetDatumString("greeting"));
			float ticks = guard_data.GetDatumFloat("ticks");
			game.Input("wait 10");
			// At least 9 more ticks over 10 frames, leaving one frame of slack.
			Assert.True(guard_data.GetDatumFloat("ticks") >= ticks + 9);
		}

		// J54 and J58: a unit is drawn from its aesthetic pack with a shadow; enemies see the whole stage, the player only 1.5.
		[Fact]
		public void UnitsAreDrawnAndSeeByTeam()
		{
			GameplayTests.Play(game, "s2");
			GameObject enemy = UnitLuaProxy._Create(2, 6, 3, false, "enemy");
			game.Input("wait 5");
			SpriteRenderer sr = enemy.transform.Find("visuals/char_anchor/character").GetComponent<SpriteRenderer>();
			Assert.NotNull(sr.sprite);
			Assert.Equal(ArborConfig.GetSprite("character.png", "unit_gameplay_aesthetics"), sr.sprite);
			Assert.NotNull(enemy.transform.Find("shadow").GetComponent<SpriteRenderer>());
			Assert.Equal(1000f, enemy.GetComponent<HasVision>().GetSightDistance());
			GameObject player = TDUtilities.GetGameplayContainerTransform().Find("player").gameObject;
			Assert.Equal(1.5f, player.GetComponent<HasVision>().GetSightDistance());
			Assert.Contains(player.GetComponent<HasTeam>(), enemy.GetComponent<HasTeam>().GetVisibleOpponents());
		}

		// J80: Yarn's SetDesiredPosition sets where a unit wants to go, and it stays so.
		[Fact]
		public void YarnSetsWhereAUnitWantsToGo()
		{
			GameplayTests.Play(game, "s2");
			GameObject enemy = UnitLuaProxy._Create(2, 6, 3, false, "enemy");
			Object.FindObjectOfType<YarnCommands>().SetDesiredPosition(enemy.name, "4", "-2");
			game.Input("wait 10");
			Assert.Equal(new Vector3(4f, 0.4f, -2f), enemy.GetComponent<HasDesiredPosition>().GetDesiredPosition());
		}

		// J55 and J57: a click on the far side of the wall walks the player through the gap, never onto a solid.
		[Fact]
		public void ClickedDestinationIsReachedAroundSolids()
		{
			GameplayTests.Play(game, "s1");
			GameplayTests.FinishDialogue(game);
			Transform player = TDUtilities.GetGameplayContainerTransform().Find("player");
			var cells = new HashSet<Vector2Int>();
			void Watch() { cells.Add(new Vector2Int(Mathf.RoundToInt(player.position.x), Mathf.RoundToInt(player.position.z))); }
			// Watch records the rounded cell on every gameplay update, so the whole path is
			// checked; it is unregistered before asserting so it does not outlive the test.
			ArborTimeManager.RegisterOnGameplayUpdate(Watch);
			string screen = game.Input("clickat 7 -2", "wait 600", "screen");
			ArborTimeManager.UnregisterOnGameplayUpdate(Watch);
			Assert.True(screen.Contains("[world] player: Hero at (7, -2)"), screen);
			Assert.Contains(new Vector2Int(5, -5), cells);
			Assert.DoesNotContain(cells, c => IsSolid.GetSolidAtPoint(c.x, c.y) != null);
		}

		// J56 and J59, J61: an enemy next to the player starts a DefeatOpponent interest and punches; damage numbers show, hp falls by atk - def.
		[Fact]
		public void EnemyPunchesThePlayer()
		{
			GameplayTests.Play(game, "s2");
			EntityInfo player = Player();
			player.SetDatum("hp", player.GetDatumFloat("max_hp"));
			float hp = player.GetDatumFloat("hp");
			GameObject enemy = UnitLuaProxy._Create(2, 2, 1, false, "enemy");
			bool damaged = false;
			// Only damage to the player's own entity key counts.
			var sub = ArborEventBus.Subscribe<EventDamageTaken>(e => damaged |= e.entity_key == player.GetEntityKey());
			Assert.True(game.RunUntil(() => damaged, 600));
			ArborEventBus.Unsubscribe(sub);
			float lost = hp - player.GetDatumFloat("hp");
			// atk 8 plus up to 10% rounded, less def 5
			Assert.InRange(lost, 3f, 4f);
			// The floating number must read exactly the hp lost, so "3" or "4" by the range above.
			Assert.Contains(Object.FindObjectsOfType<DebugMiniText>(), t => t.GetComponent<UnityEngine.UI.Text>().text == lost.ToString());
		}

		// J60, J61: a tower shoots the wave's enemies; at 0 hp an enemy is knocked out, flung, and drops its currency.
		[Fact]
		public void TowerShootsAndKnocksOutAnEnemy()
		{
			SignIn(game);
			GameplayTests.Play(game, "s2");
			BuildTower(2, -3);
			Assert.Single(Object.FindObjectsOfType<IsTower>());
			bool projectile_seen = false;
			string ko = null;
			void Watch() { projectile_seen |= Object.FindObjectOfType<IsProjectile>() != null; }
			ArborTimeManager.RegisterOnGameplayUpdate(Watch);
			// Only the first enemy KO is kept; later ones and KOs on other teams leave ko
			// unchanged.
			var sub = ArborEventBus.Subscribe<EventKO>(e => ko = ko ?? (e.team_name == "enemy" ? e.entity_name : null));
			game.Input("click wave_begin_button");
			Assert.True(game.RunUntil(() => ko != null, 1800));
			ArborEventBus.Unsubscribe(sub);
			ArborTimeManager.UnregisterOnGameplayUpdate(Watch);
			Assert.True(projectile_seen);
			Assert.NotNull(Object.FindObjectOfType<UnitKO>());
			game.Input("wait 5");
			Assert.Null(TDUtilities.GetGameplayContainerTransform().Find(ko));
			Assert.Contains(Object.FindObjectsOfType<IsItem>(), i => i.GetComponent<HasData>().GetDatumInt("id") == ItemType.DOLLAR && i.GetQuantity() == 3);
		}

		// J61, J69, J70: what a wave's knocked-out enemies drop slows to a stop and still lies on the stage (8 by 6 cells) long after the wave.
		[Fact]
		public void WaveDropsStayOnTheStage()
		{
			GameplayTests.Play(game, "s2");
			int kos = 0;
			var sub = ArborEventBus.Subscribe<EventKO>(e => kos += e.team_name == "enemy" ? 1 : 0);
			game.Input("click wave_begin_button");
			// Up to 40 rounds of 30 frames; each round zeroes the hp of every enemy present, and
			// it stops once at least 3 are out and none remain.
			for (int i = 0; i < 40 && (kos < 3 || Team("enemy").Count > 0); i++)
			{
				foreach (HasTeam enemy in Team("enemy")) enemy.GetComponent<HasData>().SetDatum("hp", 0f);
				game.Input("wait 30");
			}
			ArborEventBus.Unsubscribe(sub);
			string screen = game.Input("hold LeftShift", "wait 80", "release LeftShift", "screen");
			IsItem[] drops = Object.FindObjectsOfType<IsItem>();
			Assert.True(kos >= 3 && drops.Length > 0, screen);
			// The stage spans cells 0 to 7 in x and 0 to -5 in z; half a unit of margin around
			// them gives these bounds.
			Assert.All(drops, d => Assert.True(d.transform.position.x > -0.5f && d.transform.position.x < 7.5f && d.transform.position.z < 0.5f && d.transform.position.z > -5.5f, screen));
		}

		// J66, J67, J68 and the cost rules: the pane lists the owned towers with their cost; building pays cst + n^2.5; an occupied tile or too little currency is refused; selling refunds the cost.
		[Fact]
		public void TowersAreBoughtFromThePaneAndSold()
		{
			SignIn(game);
			GameplayTests.Play(game, "s2");
			string pane = game.Input("clickat 4 -1", "wait 20", "screen");
			Assert.Contains("cost_text: 10", pane);
			Assert.Contains("cost_text: 15", pane);
			// Adding the difference leaves exactly 100, whatever the purse held before.
			Item.ChangeItemInInventory(Player(), ItemType.DOLLAR, 100 - Dollars());
			BuildTower(4, -1);
			// The first tower of type 1 costs 10, so 100 - 10 = 90; with one built its cost
			// becomes 10 + round(1^2.5) = 11.
			Assert.Equal(90, Dollars());
			Assert.Equal(11, Tower.GetTowerCost(1));
			Assert.Contains("cost_text: 11", game.Input("wait 2", "screen"));
			BuildTower(2, -3);
			// The second pays that 11, 90 - 11 = 79, and the next would cost 10 + round(2^2.5) =
			// 10 + round(5.66) = 16.
			Assert.Equal(79, Dollars());
			Assert.Equal(10 + Mathf.RoundToInt(Mathf.Pow(2, 2.5f)), Tower.GetTowerCost(1));
			string occupied = game.Input("clickat 4 -1", "wait 5", "click card_view(Clone)#" + Card(1), "wait 30", "screen");
			Assert.Contains("Location already occupied.", occupied);
			Assert.Equal(79, Dollars());
			Item.ChangeItemInInventory(Player(), ItemType.DOLLAR, 5 - Dollars());
			string poor = game.Input("mouse 960 540", "clickat 4 -4", "wait 5", "click card_view(Clone)#" + Card(2), "wait 30", "screen");
			Assert.Contains("Not enough US Currency.", poor);
			Assert.Equal(2, Object.FindObjectsOfType<IsTower>().Length);

			string first_tower = System.Linq.Enumerable.First(Object.FindObjectsOfType<IsTower>(), t => Mathf.RoundToInt(t.transform.position.x) == 4).gameObject.name;
			string menu = game.Input("mouse 960 540", "wait 2", "click " + first_tower, "wait 30", "screen");
			Assert.Contains("inner_text: Sell (+10)", menu);
			Assert.Contains("inner_text: Examine", menu);
			// The first entry sells; with the refund of 10 the purse goes from 5 to 15.
			game.Input("click text_pane#1", "wait 5");
			Assert.Equal(15, Dollars());
			Assert.True(IsPlaceable.IsLocationUnfilled(new Vector2Int(4, -1)));
			Assert.Single(Object.FindObjectsOfType<IsTower>());
		}

		// The hidden-UI rule: what the game slides off the screen is neither listed nor pressed: no Begin Wave on the title, no tower card while no placeable tile is chosen.
		[Fact]
		public void HudSlidOffScreenIsNeitherListedNorClicked()
		{
			SignIn(game);
			game.InScene("title");
			Assert.DoesNotContain("wave_begin_button", game.Input("wait 60", "screen"));
			GameplayTests.Play(game, "s2");
			int dollars = Dollars();
			string clicked = game.Input("clickat 3 -2", "wait 30", "click card_view(Clone)", "wait 10");
			Assert.Contains("[host] not on screen: card_view(Clone)", clicked);
			Assert.Empty(Object.FindObjectsOfType<IsTower>());
			Assert.Equal(dollars, Dollars());
		}

		// J62: a harvester takes one currency a second-pair from each enemy in range into the player's purse.
		[Fact]
		public void HarvesterDrainsEnemyCurrency()
		{
			SignIn(game);
			GameplayTests.Play(game, "s2");
			Item.ChangeItemInInventory(Player(), ItemType.DOLLAR, 100 - Dollars());
			BuildTower(4, -4, 3);
			GameObject enemy = UnitLuaProxy._Create(2, 5, 4, false, "enemy");
			// Zero speed keeps the enemy where it was placed, in the harvester's range.
			enemy.GetComponent<HasData>().SetDatum("spd", 0f);
			enemy.GetComponent<HasData>().SetDatum("atk", 0f);
			int start = Dollars();
			game.Input("wait 250");
			// 250 frames hold two harvester turns 120 frames apart, or three if one falls at the
			// start: 1 to 3.
			Assert.InRange(Dollars() - start, 1, 3);
			Assert.InRange(enemy.GetComponent<HasData>().GetDatumFloat("cur"), 0f, 2f);
		}

		// J62 and the knock-out rule: an opponent knocked out just before the harvester's turn has left its team by then, so the harvester goes on collecting.
		[Fact]
		public void HarvesterGoesOnAfterAnOpponentIsKnockedOut()
		{
			SignIn(game);
			GameplayTests.Play(game, "s2");
			Item.ChangeItemInInventory(Player(), ItemType.DOLLAR, 100 - Dollars());
			BuildTower(4, -4, 3);
			var enemies = Enumerable.Range(0, 3).Select(i => UnitLuaProxy._Create(2, 5, 4, false, "enemy").GetComponent<HasData>()).ToList();
			// cur 100 keeps each enemy from running dry during the test.
			foreach (HasData enemy in enemies) { enemy.SetDatum("spd", 0f); enemy.SetDatum("atk", 0f); enemy.SetDatum("cur", 100f); }
			int start = Dollars();
			Assert.True(game.RunUntil(() => Dollars() > start, 300));   // the harvester's turn; the next comes 120 frames on (or 121)
			// 119 + 1 frames after a turn: the first KO lands just before a turn at 120, the
			// second just before one at 121, so one of them always comes right before the next
			// turn.
			game.RunUntil(() => false, 119);
			enemies[0].SetDatum("hp", 0f);
			game.RunUntil(() => false, 1);
			enemies[1].SetDatum("hp", 0f);
			int later = Dollars();
			game.Input("wait 130");
			Assert.True(Dollars() > later);
		}

		// J63 and the stacking rule: a Lua buff runs Start/Update/Exit on its target; a stackable one stacks, a non-stackable one doesn't; both end after duration_sec.
		[Fact]
		public void BuffsStackOrNotAndExpire()
		{
			GameplayTests.Play(game, "s2");
			GameObject enemy = UnitLuaProxy._Create(2, 6, 3, false, "enemy");
			EntityInfo data = enemy.GetComponent<HasData>().GetEntity();
			float spd = data.GetDatumFloat("spd");
			ArborLuaManager.ExecuteLuaScript("Buff.Create(\"" + enemy.name + "\", \"hobbled\")");
			// The script already put hobbled on this enemy, so a second non-stackable one gives
			// null and speed is halved once only.
			Assert.Null(Buff.Create(data, "hobbled"));
			Assert.Equal(spd * 0.5f, data.GetDatumFloat("spd"));
			data.SetDatum("hp", 10f);
			Buff.Create(data, "regen");
			Buff.Create(data, "regen");
			Assert.Equal(3, enemy.GetComponents<Buff>().Length);
			game.Input("wait 30");
			// 10 + 2 × 0.1 × 30 = 16; the lower bound leaves room for a few missed ticks.
			Assert.InRange(data.GetDatumFloat("hp"), 15f, 16.5f);   // two stacks of 0.1 a tick for 30 ticks
			// After 180 frames in all, both buffs have run out and speed is back to its value
			// before hobbled.
			game.Input("wait 150");
			Assert.Empty(enemy.GetComponents<Buff>());
			Assert.Equal(spd, data.GetDatumFloat("spd"));
		}

		// J64, J60, J63: key 1 asks for a target and fires a shot there (its look from the sheet, the player's own attack unchanged); key 4 doubles the player's speed for a while.
		[Fact]
		public void AbilitiesFireAndBoost()
		{
			GameplayTests.Play(game, "s2");
			float atk = Player().GetDatumFloat("atk");
			game.Input("mouse 960 540", "key Alpha1", "wait 2");
			bool fired = false;
			void Watch() { fired |= Object.FindObjectOfType<IsProjectile>() != null; }
			ArborTimeManager.RegisterOnGameplayUpdate(Watch);
			Assert.DoesNotContain("db_projectile_aesthetics", game.Input("clickat 6 -3", "wait 10"));   // the shot's look is in the sheet
			ArborTimeManager.UnregisterOnGameplayUpdate(Watch);
			Assert.True(fired);
			Assert.Equal(atk, Player().GetDatumFloat("atk"));
			float spd = Player().GetDatumFloat("spd");
			game.Input("key Alpha4", "wait 10");
			Assert.Equal(spd * 2f, Player().GetDatumFloat("spd"));
			Buff.Create(Player(), "hobbled");   // a hit during the boost: once both end, the speed is the player's own again
			game.Input("wait 260");
			Assert.Equal(spd, Player().GetDatumFloat("spd"));
		}

		// J37 and the victory rule: after the last wave and its rest, with no enemy left, the stage ends in victory and is marked completed.
		[Fact]
		public void ClearingTheLastWaveWins()
		{
			GameplayTests.Play(game, "s2");
			string end = null;
			var sub = ArborEventBus.Subscribe<EventGameplayStageEnd>(e => end = e.gameplay_stage_end_status);
			for (int i = 0; i < 40 && end == null; i++)
			{
				// Each round begins the next wave if resting and zeroes every enemy present, up to
				// 40 rounds or until the stage ends.
				if (WaveManager.IsResting()) game.Input("click wave_begin_button");
				foreach (HasTeam enemy in Team("enemy")) enemy.GetComponent<HasData>().SetDatum("hp", 0f);
				game.Input("hold LeftShift", "wait 20", "release LeftShift", "wait 1");
			}
			ArborEventBus.Unsubscribe(sub);
			Assert.Equal("Victory", end);
			Assert.True(Character.GetStageCompletionStatus(1, "s2"));
			Assert.Equal(GameplayState.OUTRO, GameplayManager.GetCurrentState());
		}

		// J37 and the defeat rule: when the player unit is gone the stage ends in defeat; towers are built only during GAMEPLAY.
		[Fact]
		public void LosingThePlayerUnitIsDefeat()
		{
			GameplayTests.Play(game, "s2");
			string end = null;
			var sub = ArborEventBus.Subscribe<EventGameplayStageEnd>(e => end = e.gameplay_stage_end_status);
			game.Input("click wave_begin_button", "wait 70");
			Player().SetDatum("hp", 0f);
			Assert.True(game.RunUntil(() => end != null, 900));
			ArborEventBus.Unsubscribe(sub);
			Assert.Equal("Defeat", end);
			Assert.Equal(GameplayState.OUTRO, GameplayManager.GetCurrentState());
			ArborEventBus.Publish(new EventCreateTower(new Vector2Int(4, -1), 1));
			Assert.Empty(Object.FindObjectsOfType<IsTower>());
			// The player's hp is put back so later tests in the shared game start with a living
			// player unit.
			Player().SetDatum("hp", Player().GetDatumFloat("max_hp"));
		}

		// J52: once, the tutorial gives 30 currency and an arrow points at the free tile nearest the enemy spawn until one is clicked.
		[Fact]
		public void FirstTowerTutorialPointsAtATile()
		{
			GameplayTests.Play(game, "s2");
			int before = Dollars();
			// a player who has not had the tutorial yet: no flag, the tutorial poll started afresh (as on a config refresh)
			ArborPlayerPrefs.SetBool("__tutorial_finished_placing_towers", false);
			TutorialManager tutorial = Object.FindObjectOfType<TutorialManager>();
			// The running poll is stopped before the private _OnConfigRefreshed is invoked, so
			// only the fresh poll runs.
			tutorial.StopAllCoroutines();
			typeof(TutorialManager).GetMethod("_OnConfigRefreshed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tutorial, null);
			Assert.True(game.RunUntil(() => ArborPlayerPrefs.GetBool("__tutorial_finished_placing_towers", false), 120));
			game.Input("wait 5");
			Assert.Equal(before + 30, Dollars());
			GameObject arrow = GameObject.Find("tutorial_arrow");
			Assert.NotNull(arrow);
			Assert.Equal(new Vector2(4f, -4f), new Vector2(arrow.transform.position.x, arrow.transform.position.z));
			game.Input("clickat 4 -4");
			Assert.True(game.RunUntil(() => arrow == null, 60));
		}
	}
}
