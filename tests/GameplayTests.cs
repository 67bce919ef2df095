using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>A stage started as the stage list starts it, then played through the host's input lines.</summary>
	[Collection("booted")]
	public class GameplayTests
	{
		readonly BootedGame game;
		public GameplayTests(BootedGame game) { this.game = game; }

		/// <summary>Character 1 chosen (as character select does) and the stage loaded through Lua's Stage.Load (as the stage list's Go does); returns once its intro has finished.</summary>
		internal static void Play(BootedGame game, string stage_id)
		{
			// The previous stage is left first, so none of its coroutines can end or interrupt
			// this one.
			LeavePreviousStage(game);
			bool intro_finished = false;
			// The subscription is made before Stage.Load, so an intro that finishes quickly is not
			// missed.
			var sub = ArborEventBus.Subscribe<EventStageIntroFinished>(e => intro_finished = true);
			game.Input("wait 1");
			ArborLuaManager.ExecuteLuaScript("Stage.Load(\"" + stage_id + "\")");
			// The failure message lists the active scene, the state and the last 60 log lines
			// about errors. Dropping the first letter matches both "Exception" and "exception".
			Assert.True(game.RunUntil(() => intro_finished, 3000), "the intro of " + stage_id + " did not finish " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " " + GameplayManager.GetCurrentState() + string.Join("\n", game.Log.Split((char)10).Where(l => l.Contains("xception") || l.Contains("rror") || l.Contains("arning") || l.Contains("scene]") || l.Contains("   at ")).Reverse().Take(60).Reverse()));
			ArborEventBus.Unsubscribe(sub);
		}

		/// <summary>Waits for the boot to settle, picks character 1 and ends the previous stage's monitors (as leaving a stage does), so that it cannot end this one.</summary>
		internal static void LeavePreviousStage(BootedGame game)
		{
			// The limit of 6000 frames is far beyond any expected load time.
			game.RunUntil(() => Object.FindObjectOfType<LoadingManager>() == null, 6000);
			game.Input("wait 1"); // a dialogue the previous stage asked for starts (it hides the wave button)
			Character.SetSelectedCharacterID(1);
			if (CharacterStatusCanvas.IsRunningDialogue()) FinishDialogue(game);
			// This stops every coroutine on the GameplayManager, including those a previous stage
			// left running.
			ArborCoroutine.ArborStopCoroutines2(Object.FindObjectOfType<GameplayManager>());
		}

		/// <summary>Clicks through the stage's intro dialogue (a click per line, the first option when offered).</summary>
		internal static void FinishDialogue(BootedGame game)
		{
			Assert.True(game.RunUntil(() => CharacterStatusCanvas.IsRunningDialogue(), 300));
			// The loop is capped at 40 lines, so a dialogue that never ends fails the assertion
			// below instead of hanging. The option is clicked before the key press so that it is
			// chosen.
			for (int i = 0; i < 40 && CharacterStatusCanvas.IsRunningDialogue(); i++)
			{
				if (GameObject.Find("dialogue_option_1") != null) game.Input("click dialogue_option_1");
				game.Input("key Mouse0", "wait 30");
			}
			// On failure, the message is a dump of the screen.
			Assert.False(CharacterStatusCanvas.IsRunningDialogue(), game.Input("screen"));
		}

		/// <summary>
		/// Destroyed members compare equal to null in Unity and are dropped.
		/// </summary>
		static List<HasTeam> Team(string team) { return HasTeam.GetTeamMembers(team).Where(t => t != null).ToList(); }
		static GameObject Player() { return TDUtilities.GetGameplayContainerTransform().Find("player").gameObject; }
		/// <summary>
		/// A world position maps to a grid cell by x and z. Rows lie at negative z, which gives
		/// cells like (1, -2).
		/// </summary>
		static Vector2Int Cell(Component c) { return new Vector2Int(Mathf.RoundToInt(c.transform.position.x), Mathf.RoundToInt(c.transform.position.z)); }

		// J36: the overlay shows the stage name and lives, the state goes INTRO then GAMEPLAY, the currency drop lies near the player.
		[Fact]
		public void LoadingAStageRunsItsIntro()
		{
			var states = new List<GameplayState>();
			// Recording starts before the load, so the change to INTRO is seen. SkipWhile below
			// drops states from earlier stages.
			ArborTimeManager.RegisterOnGameplayUpdate(Record);
			void Record() { if (states.Count == 0 || states[states.Count - 1] != GameplayManager.GetCurrentState()) states.Add(GameplayManager.GetCurrentState()); }
			LeavePreviousStage(game);
			game.Input("wait 1");
			ArborLuaManager.ExecuteLuaScript("Stage.Load(\"s2\")");
			Assert.True(game.RunUntil(() => Stage.GetCurrentStageID() == "s2" && GameplayManager.GetCurrentState() == GameplayState.INTRO));
			string intro = game.Input("wait 30", "screen");
			Assert.Contains("upper_text: Second Wind", intro);
			Assert.Contains("lives_text: x " + Character.GetLives(), intro);
			Assert.True(game.RunUntil(() => GameplayManager.GetCurrentState() == GameplayState.GAMEPLAY, 1200));
			// This records the final state once more, in case the wait stopped before the update
			// callback saw GAMEPLAY.
			Record();
			ArborTimeManager.UnregisterOnGameplayUpdate(Record);
			Assert.Equal(new[] { GameplayState.INTRO, GameplayState.GAMEPLAY }, states.SkipWhile(s => s != GameplayState.INTRO).ToArray());

			string screen = game.Input("screen");
			Assert.Contains("[world] player: Hero at (1, -1)", screen);
			var drops = Object.FindObjectsOfType<IsItem>().Where(i => i.GetComponent<HasData>().GetDatumInt("id") == 7).ToList();
			Assert.NotEmpty(drops);
			// The currency drop (item 7) may be split over several pickups, so the check is on
			// their total.
			Assert.InRange(drops.Sum(d => d.GetQuantity()), 29, 31);
			Assert.All(drops, d => Assert.InRange(Vector3.Distance(d.transform.position, Player().transform.position), 2f, 6f));
		}

		// J38: the lab scene lab_background_battle loads s1 without a player (none chosen) and, once s1's intro dialogue is through, two unit lists fight.
		[Fact]
		public void ViewerBattleFightsTwoUnitListsWithoutAPlayer()
		{
			LeavePreviousStage(game);
			// -1 means no character is chosen, so the viewer stage has no player.
			Character.SetSelectedCharacterID(-1);
			bool loaded = false;
			System.Action<StageDatum> on_loaded = d => loaded = true;
			Stage.RegisterStageLoadedCallback(on_loaded);
			try
			{
				// Only log lines written after this mark are checked for exceptions.
				int mark = game.Log.Length;
				game.InScene("lab_background_battle");
				Assert.True(game.RunUntil(() => loaded && Team("True").Count >= 5 && Team("False").Count >= 5, 1200));
				Assert.Equal("s1", Stage.GetCurrentStageID());
				Assert.Equal(GAMEPLAY_SESSION_TYPE.VIEWER, GameplayManager.GetCurrentGameplayConfig().gameplay_type);
				Assert.Null(TDUtilities.GetGameplayContainerTransform().Find("player"));
				FinishDialogue(game);
				Assert.True(game.RunUntil(() => Team("True").Concat(Team("False")).Any(t => t.GetComponent<HasData>().GetDatumFloat("hp") < t.GetComponent<HasData>().GetDatumFloat("max_hp")), 1200));
				Assert.DoesNotContain("[exception]", game.Log.Substring(mark));
			}
			finally
			{
				Stage.UnregisterStageLoadedCallback(on_loaded);
				// This unregisters the controller's callback, so later config refreshes in the
				// shared game do not run InitBackgroundBattle.
				ArborConfig.UnRegisterOnRefreshedCallback(Object.FindObjectOfType<TestLabBackgroundBattleController>().InitBackgroundBattle);
				ArborCoroutine.ArborStopCoroutines2(Object.FindObjectOfType<GameplayManager>());
			}
		}

		// J39: stage b is the base: state BASE, the camera held by three limits, the character placed.
		[Fact]
		public void BaseAreaHoldsTheCameraAndPlacesTheCharacter()
		{
			LeavePreviousStage(game);
			game.Input("wait 1");
			ArborLuaManager.ExecuteLuaScript("Stage.Load(\"b\")");
			Assert.True(game.RunUntil(() => GameplayManager.GetCurrentState() == GameplayState.BASE && TDUtilities.GetGameplayContainerTransform().Find("player") != null, 600));
			string screen = game.Input("wait 120", "hold RightArrow", "wait 30", "release RightArrow", "screen");
			Assert.Contains("[world] player: Hero", screen);
			Transform rig = Camera.main.transform.parent;
			Assert.Equal(3, rig.GetComponents<LimitDesiredPosition>().Length);
			// The desired x is checked to 1 place.
			Assert.Equal(11.36f, rig.GetComponent<HasDesiredPosition>().GetDesiredPosition().x, 1);
			Assert.NotNull(Player().GetComponent<AffRankUp>());
		}

		// J40 and the wave timing rule: after the rest, wave 1's rows spawn at the enemy spawn, one unit a second from their spawn_time.
		[Fact]
		public void WaveUnitsAppearAtTheEnemySpawnOnTime()
		{
			Play(game, "s2");
			Assert.True(WaveManager.IsResting());
			Assert.Empty(Team("enemy"));
			// Spawn points are turned into cells in the same way Cell does.
			var spawn_cells = IsEnemySpawn.GetEnemySpawnPoints().Select(p => new Vector2Int(Mathf.RoundToInt(p.p.x), Mathf.RoundToInt(p.p.z))).ToList();
			var first_seen = new Dictionary<HasTeam, (float time, Vector2Int cell)>();
			float start = 0f;
			void Watch() { foreach (HasTeam t in Team("enemy")) if (!first_seen.ContainsKey(t)) first_seen[t] = (ArborTimeManager.GetTime() - start, Cell(t)); }
			ArborTimeManager.RegisterOnGameplayUpdate(Watch);
			game.Input("click wave_begin_button");
			// The start time is taken right after the click. Watch only sees enemies once the wave
			// has begun, so times are measured from the click.
			start = ArborTimeManager.GetTime();
			// 330 frames at 1/60 s each is 5.5 s, enough for the last row at 4 s.
			game.Input("wait 330");
			ArborTimeManager.UnregisterOnGameplayUpdate(Watch);

			// Both conditions are checked together, so a wave that never began fails here instead
			// of at the count.
			Assert.False(WaveManager.IsResting() && first_seen.Count == 0);
			Assert.Equal("s1", WaveManager.instance.GetCurrentWaveSetKey());
			var times = first_seen.Values.Select(v => v.time).OrderBy(t => t).ToList();
			Assert.Equal(3, times.Count);
			Assert.InRange(times[0], 0.9f, 1.3f);   // row 1: spawn_time 1, two units a second apart
			Assert.InRange(times[1], 1.9f, 2.3f);
			Assert.InRange(times[2], 3.9f, 4.3f);   // row 2: spawn_time 4
			Assert.All(first_seen.Values, v => Assert.Contains(v.cell, spawn_cells));
		}

		// J40: each wave runs its own rows' lua_on_start (the sample's s1 logs which wave begins).
		[Fact]
		public void EachWaveRunsItsOwnLua()
		{
			Play(game, "s2");
			int mark = game.Log.Length;
			game.Input("click wave_begin_button");
			// wave_list_index 1 together with resting means wave 1 has ended.
			Assert.True(game.RunUntil(() => WaveManager.instance.wave_list_index == 1 && WaveManager.IsResting(), 900));
			game.Input("wait 30", "click wave_begin_button", "wait 300");   // the button slides in for the rest; wave 2's units are all out (a second apart from 2 s)
			Assert.Contains("[waves] wave 1 begins", game.Log.Substring(mark));
			Assert.Contains("[waves] wave 2 begins", game.Log.Substring(mark));
		}

		// J41: "Jump Ahead" clicked once the wave's last row has spawned, before its rest, leaves the wave to end.
		[Fact]
		public void JumpAheadAfterTheLastRowLeavesTheWaveToEnd()
		{
			Play(game, "s2");
			game.Input("mouse 960 1000", "wait 30", "click wave_begin_button");   // with the mouse near it the button shows during a wave
			// wave_index reaching 2 means both of wave 1's rows have spawned.
			Assert.True(game.RunUntil(() => WaveManager.instance.wave_index == 2, 900));   // wave 1's two rows are out; its rest begins next frame
			string output = game.Input("click wave_begin_button", "wait 1");
			// The click must produce no exception and no "[host]" line.
			Assert.DoesNotContain("xception", output);
			Assert.DoesNotContain("[host]", output);
			Assert.True(WaveManager.IsResting());
		}

		// The wave sets of wave_data_0: rows after wave_set_start belong to that set, wave_start opens a new wave.
		[Fact]
		public void WaveSetsAreReadFromTheSheet()
		{
			Play(game, "s2");
			var sets = WaveManager.instance.wave_set_dict;
			Assert.Equal(Enumerable.Range(1, 29).Select(i => "s" + i).OrderBy(k => k), sets.Keys.OrderBy(k => k)); // survival plays a random set of s1-s29, the story s<progress>
			// Wave s1 has two waves, of 2 rows and 1 row, and the rows keep their own columns.
			Assert.Equal(new[] { 2, 1 }, sets["s1"].wave_list.Select(w => w.Count).ToArray());
			Assert.Equal("call_1", sets["s1"].wave_list[0][0].data["phone_dialogue_id"]);
			Assert.Equal(new[] { 2 }, sets["s2"].wave_list.Select(w => w.Count).ToArray());
		}

		// J41: after a wave, the HUD's wave button ends the rest, the music turns to the wave's and item 8 worth a quarter of the rest left drops at the player spawn.
		[Fact]
		public void SkippingARestPeriodStartsTheWaveAndPaysABonus()
		{
			Play(game, "s2");
			game.Input("click wave_begin_button");
			// This waits for the rest to actually have time on it before skipping.
			Assert.True(game.RunUntil(() => WaveManager.IsResting() && WaveManager.RestingTimeRemaining() > 0f, 600));
			// Some of the rest passes before the skip, so the bonus depends on the time left
			// rather than on the full rest.
			game.Input("wait 60");
			float remaining = WaveManager.RestingTimeRemaining();
			bool began = false;
			var sub = ArborEventBus.Subscribe<EventWaveBegan>(e => began = true);
			string output = game.Input("click wave_begin_button", "wait 5", "screen");
			ArborEventBus.Unsubscribe(sub);
			Assert.True(began);
			Assert.False(WaveManager.IsResting());
			Assert.Contains("Text: Jump Ahead", output);
			IsItem bonus = null;
			Assert.True(game.RunUntil(() => (bonus = Object.FindObjectsOfType<IsItem>().FirstOrDefault(i => i.GetComponent<HasData>().GetDatumInt("id") == 8)) != null, 600));
			// The ±1 covers the frames between reading remaining and the click. For example, 20 s
			// left gives 5.
			Assert.InRange(bonus.GetQuantity(), Mathf.RoundToInt(remaining * 0.25f) - 1, Mathf.RoundToInt(remaining * 0.25f) + 1);
			Assert.Equal(Cell(IsPlayerSpawn.GetCurrentPlayerSpawn()), Cell(bonus));
		}

		// J42: one timeline icon per wave row, sliding from the right node to the left one as its spawn nears, gone once it spawned.
		[Fact]
		public void TimelineIconsSlideTowardsTheirSpawn()
		{
			Play(game, "s2");
			List<WaveImage> Icons() { return Object.FindObjectsOfType<WaveImage>(true).Where(w => w != null).ToList(); }
			// There are 3 icons, one for each row of the s1 set (2 rows and 1 row). Inactive icons
			// are counted too.
			Assert.True(game.RunUntil(() => Icons().Count == 3, 60));
			game.Input("click wave_begin_button", "wait 20");
			// Active icons come first, then the leftmost, which is the one nearest its spawn.
			WaveImage first = Icons().OrderByDescending(w => w.gameObject.activeSelf).ThenBy(w => w.GetComponent<RectTransform>().anchoredPosition.x).First();
			float x0 = first.GetComponent<RectTransform>().anchoredPosition.x;
			game.Input("wait 20");
			Assert.True(first.GetComponent<RectTransform>().anchoredPosition.x < x0);
			Assert.True(game.RunUntil(() => first == null, 600));
			// The spawned row's icon is removed and the other two remain.
			Assert.Equal(2, Icons().Count);
		}

		// J43: each frame advances the simulation by 1/60 s, holding Shift by 15 ticks.
		[Fact]
		public void ShiftRunsTheSimulationFaster()
		{
			Play(game, "s2");
			float t0 = ArborTimeManager.GetTime();
			game.Input("wait 60");
			float normal = ArborTimeManager.GetTime() - t0;
			// One frame passes so the held key is in effect before t1 is read.
			game.Input("hold LeftShift", "wait 1");
			float t1 = ArborTimeManager.GetTime();
			game.Input("wait 60");
			float fast = ArborTimeManager.GetTime() - t1;
			game.Input("release LeftShift", "wait 2");
			// 60 frames at 1/60 s each is 1 s. With Shift held, each frame is 15 ticks, so it is
			// 15 s.
			Assert.InRange(normal, 0.95f, 1.05f);
			Assert.InRange(fast, 14f, 16f);
		}

		// J44: the HUD in gameplay: the wave button, the player's portrait, the back button that asks to leave.
		[Fact]
		public void HudShowsTheWaveButtonPortraitAndBackButton()
		{
			Play(game, "s2");
			string screen = game.Input("wait 30", "screen");
			Assert.Contains("Text: Begin Wave", screen);
			Assert.True(CharacterStatusCanvas.IsVisible());
			Image portrait = GameObject.Find("left_char").transform.Find("mugshot").GetComponent<Image>();
			Assert.True(portrait.enabled);
			Assert.NotNull(portrait.sprite);
			// the back button slides in where there is a way back (the shop, the map, the base)
			game.InScene("shop");
			bool back = false;
			var sub = ArborEventBus.Subscribe<EventBackButtonIntent>(e => back = true);
			string clicked = game.Input("wait 60", "click _CharacterStatusCanvas/back_button");
			ArborEventBus.Unsubscribe(sub);
			Assert.True(back, clicked);
		}

		// J45: the player walks onto the medkit, it joins the notepad, and using it heals and consumes it.
		[Fact]
		public void PickedUpItemIsUsedFromTheNotepad()
		{
			Play(game, "s1");
			FinishDialogue(game);
			int carried = Item.GetItemCount(Unit.GetEntityForPlayer(), 8);
			// (3, -6) is the medkit's cell, the one StageCellsBecomeMarkersAndSpawns checks.
			string walked = game.Input("clickat 3 -6", "wait 240", "screen");
			Assert.Contains("name_text: Medkit", walked);
			Assert.DoesNotContain(Object.FindObjectsOfType<IsItem>(), i => i.GetComponent<HasData>().GetDatumInt("id") == 8);
			EntityInfo player = Unit.GetEntityForPlayer();
			// hp is set to 50 after the pickup, so the heal of 50 to 75 can be measured.
			player.SetDatum("hp", 50f);
			Assert.Equal(carried + 1, Item.GetItemCount(player, 8));
			var entries = UnityEngine.StandIn.Loop.LiveGameObjects().Where(g => g.activeInHierarchy && g.name == "character_status_item(Clone)").ToList();
			// The "#n" selector is 1-based among objects with the same name, hence the +1.
			game.Input("click character_status_item(Clone)#" + (entries.FindIndex(e => e.transform.Find("name_text").GetComponent<UnityEngine.UI.Text>().text == "Medkit") + 1), "wait 5");
			Assert.Equal(75f, player.GetDatumFloat("hp"));
			Assert.Equal(carried, Item.GetItemCount(player, 8));
		}

		// J46: the player's hp orb follows the unit and its ring fills with hp / max_hp.
		[Fact]
		public void StatOrbShowsHp()
		{
			Play(game, "s2");
			EntityInfo player = Unit.GetEntityForPlayer();
			player.SetDatum("hp", 25f);
			game.Input("wait 40");
			OrbStatView orb = Object.FindObjectsOfType<OrbStatView>().FirstOrDefault(o => o.associated_datum_name == "hp" && o.should_move_to_track_entity_gameobject && o.transform.parent.name == "_CharacterStatusCanvas" && TrackedKey(o) == player.GetEntityKey());
			Assert.NotNull(orb);
			// hp 25 gives a fill of 0.25, which implies a max_hp of 100. It is checked to 1 place.
			Assert.Equal(0.25f, orb.transform.Find("outer_circle").GetComponent<Image>().fillAmount, 1);
			// hp is restored for the tests that follow in the shared game.
			player.SetDatum("hp", player.GetDatumFloat("max_hp"));
		}

		static string TrackedKey(OrbStatView orb)
		{
			// associated_entity is a private field read by reflection. An orb with no entity
			// yields null.
			var field = typeof(OrbStatView).GetField("associated_entity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var entity = (EntityInfo)field.GetValue(orb);
			return entity == null ? null : entity.GetEntityKey();
		}

		// J47 and the camera limits: arrow keys move the rig, the wheel zooms, and the view stays within the stage.
		[Fact]
		public void CameraMovesWithKeysAndWheelWithinTheStage()
		{
			Play(game, "s2");
			Transform rig = Camera.main.transform.parent;
			// The mouse is kept at the centre of the screen.
			game.Input("mouse 960 540", "wait 60");
			Vector3 start = rig.position;
			game.Input("hold RightArrow", "wait 10", "release RightArrow", "wait 60");
			Assert.True(rig.position.x > start.x + 0.5f);
			game.Input("hold RightArrow", "wait 150", "release RightArrow", "wait 40");
			// view_width is orthographicSize × 2 × aspect. For example, size 5 at 1920×1080 gives
			// 17.78.
			float view_width = Camera.main.orthographicSize * 2f * Screen.width / Screen.height;
			// The right limit lets the view reach 5 past the stage's width. For example, a width
			// of 30 and a view of 17.78 give 30 - 8.89 + 5 = 26.11.
			float x_max = Stage.GetCurrentStageDimensions().x - view_width / 2f + 5f;
			Assert.Equal(x_max, rig.GetComponent<HasDesiredPosition>().GetDesiredPosition().x, 1);
			Assert.Equal(x_max, rig.position.x, 1);
			game.Input("hold LeftArrow", "wait 150", "release LeftArrow", "wait 40");
			// The left limit mirrors this: the view reaches 5 before x = 0.
			Assert.Equal(view_width / 2f - 5f, rig.position.x, 1);
			float zoom = Camera.main.orthographicSize;
			game.Input("scroll -240", "wait 60");
			Assert.True(Camera.main.orthographicSize < zoom - 0.5f);
			// Scrolling back undoes the zoom for later tests.
			game.Input("scroll 240", "wait 60");
		}

		// J47: Up and Down pan the view over the stage's rows; the ground under the screen's centre stays within the stage.
		[Fact]
		public void CameraPansVerticallyWithinTheStage()
		{
			Play(game, "s2");
			game.Input("mouse 960 540", "hold UpArrow", "wait 150", "release UpArrow", "wait 40");
			float top = Centre().z;
			game.Input("hold DownArrow", "wait 150", "release DownArrow", "wait 40");
			float bottom = Centre().z;
			Assert.True(top > bottom + 2f, top + " " + bottom);
			Assert.InRange(top, -Stage.GetCurrentStageDimensions().y, 0f);
			Assert.InRange(bottom, -Stage.GetCurrentStageDimensions().y, 0f);
			// This is where the centre ray meets the ground plane y = 0. The distance along the
			// ray is -origin.y / direction.y.
			Vector3 Centre() { Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)); return ray.GetPoint(-ray.origin.y / ray.direction.y); }
		}

		// J48: stage cells become markers: spawns (player, enemy), the door and its entry, the item, the prop and the tagged camera node.
		[Fact]
		public void StageCellsBecomeMarkersAndSpawns()
		{
			Play(game, "s1");
			Assert.Equal(new Vector2Int(1, -2), Cell(IsPlayerSpawn.GetCurrentPlayerSpawn()));
			Assert.Equal(new Vector2Int(1, -2), Cell(Player().transform));
			Assert.Equal(new Vector3Int(10, 0, -2), IsEnemySpawn.GetFirstExistentPoint());
			Door door = Object.FindObjectsOfType<Door>().Single();
			Assert.Equal(new Vector2Int(1, -5), Cell(door));
			Assert.Equal(new Vector3(9f, 0f, -5f), IsDoorEntry.GetPositionOfDoorEntry("s1", 1));
			Assert.Contains(Object.FindObjectsOfType<IsItem>(), i => i.GetComponent<HasData>().GetDatumInt("id") == 8 && Cell(i) == new Vector2Int(3, -6));
			Assert.Equal(new Vector2Int(9, -6), Cell(IsTagged.GetTagged("type", "intro_cam_node").Single(t => t != null)));
			Assert.Contains("[world] prop_", game.Input("screen"));
		}

		// J49: the player walks onto the door, the screen fades through the panel and the player stands at the door's entry.
		[Fact]
		public void WalkingThroughADoorWarpsToItsEntry()
		{
			Play(game, "s1");
			FinishDialogue(game);
			CanvasGroup panel = GameObject.Find("Canvas/AreaTransitionPanel").GetComponent<CanvasGroup>();
			float darkest = 0f;
			// The darkest alpha seen in any update is tracked, because by the time of the screen
			// dump the panel has faded back.
			void Watch() { darkest = Mathf.Max(darkest, panel.alpha); }
			ArborTimeManager.RegisterOnGameplayUpdate(Watch);
			string screen = game.Input("clickat 1 -5", "wait 300", "screen");
			ArborTimeManager.UnregisterOnGameplayUpdate(Watch);
			Assert.True(screen.Contains("[world] player: Hero at (9, -5)"), screen);
			Assert.True(darkest >= 1f);
			Assert.True(panel.alpha <= 0.01f);
			Assert.Equal("s1", Stage.GetCurrentStageID());
			// The camera's desired x ends near the entry's x of 9.
			Assert.InRange(Camera.main.transform.parent.GetComponent<HasDesiredPosition>().GetDesiredPosition().x, 8.5f, 10f);
		}

		// J50 and the path rule: solids fill the grid; a path from the player spawn to the far side goes through the wall's gap.
		[Fact]
		public void PathSearchGoesAroundSolids()
		{
			Play(game, "s1");
			Assert.NotNull(IsSolid.GetSolidAtPoint(5, -2));
			// (5, -2) is wall and (5, -5) is the gap in it.
			Assert.Null(IsSolid.GetSolidAtPoint(5, -5));
			var config = new ArborPathBFSConfig { start_pos = new Vector2Int(1, -2), end_pos = new Vector2Int(8, -2), grid = IsSolid.GetBlockGrid() };
			ArborPathResult path = ArborPath.FindPathBFS<IsSolid>(config);
			List<Vector2Int> cells = path.path.ToList();
			// A straight path at row -2 is blocked, so any path has to go through the gap at (5,
			// -5).
			Assert.Contains(new Vector2Int(5, -5), cells);
			Assert.DoesNotContain(cells, c => IsSolid.GetSolidAtPoint(c.x, c.y) != null);
			var walkable = IsSolid.GetAllWalkablePositionsInCurrentStage();
			Assert.Contains(new Vector2Int(10, -2), walkable);
			Assert.DoesNotContain(new Vector2Int(5, -2), walkable);
		}
	}
}
