using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	[Collection("booted")]
	public class WorldTests
	{
		readonly BootedGame game;
		public WorldTests(BootedGame game) { this.game = game; }

		/// <summary>
		/// Maps a shortcode's first part to the component that marks it. A code missing here makes
		/// the lookup below throw KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<string, Type> marker_types = new Dictionary<string, Type>
		{
			{ "t", typeof(HasTileArt) }, { "s", typeof(IsSolid) }, { "p", typeof(IsPlaceable) }, { "ps", typeof(IsPlayerSpawn) },
			{ "es", typeof(IsEnemySpawn) }, { "u", typeof(IsUnitSpawn) }, { "tw", typeof(IsTowerSpawn) }, { "pr", typeof(IsPropSpawn) },
			{ "i", typeof(IsItemSpawn) }, { "d", typeof(IsDoorSpawn) }, { "de", typeof(IsDoorEntry) }, { "tag", typeof(IsTagged) },
			{ "bg", typeof(IsBackgroundSpawn) }, { "toast", typeof(HasToast) }, { "base", typeof(IsBase) },
		};

		static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		// Stage.DoLoad builds the stage sheet's cells into gameplay_gameobjects: each cell's markers sit at (column, -row),
		// tiles and markers get their data, the current stage and its size are set, and the stage-loaded callbacks get its "stages" row.
		[Fact]
		public void AStagePutsEachMarkerWhereItsCellSays()
		{
			var loaded = new List<StageDatum>();
			Action<StageDatum> on_loaded = d => loaded.Add(d);
			Stage.RegisterStageLoadedCallback(on_loaded);
			bool done = false;
			try
			{
				ArborCoroutine.ArborStartCoroutine(Then(Stage.DoLoad("s1"), () => done = true));
				Assert.True(game.RunUntil(() => done, 300));
			}
			finally
			{
				// Unregistered even on failure, so the callback doesn't pile up in the shared
				// game.
				Stage.UnregisterStageLoadedCallback(on_loaded);
			}
			Assert.Equal("s1", Stage.GetCurrentStageID());
			Assert.Equal("First Steps", Assert.Single(loaded).GetDatum("stage_name"));

			Transform root = TDUtilities.GetGameplayContainerTransform().Find("stage_s1");
			var cells = new Dictionary<Vector2Int, List<GameObject>>();
			foreach (Transform cell in root)
			{
				// Cells are keyed by rounded (x, z). Sheet row r lies at z = -r, which is why the
				// lookups use (x, -row).
				var at = new Vector2Int(Mathf.RoundToInt(cell.position.x), Mathf.RoundToInt(cell.position.z));
				if (!cells.ContainsKey(at)) cells[at] = new List<GameObject>();
				cells[at].Add(cell.gameObject);
			}
			ArborSpreadsheetQuery sheet = ArborConfig.Query(1, 5, 100, 204, "stage_s1");
			int width = 0, depth = 0;
			for (int row = 0; row < sheet.GetHeight(); row++)
				for (int x = 0; x < sheet.GetWidth(); x++)
				{
					string datum = sheet.GetString(x, row);
					if (datum == "") continue;
					// Width and depth are counted 1-based from the furthest non-empty cell. A cell
					// at column 4, row 2 gives at least 5 by 3.
					width = Math.Max(width, x + 1);
					depth = Math.Max(depth, row + 1);
					foreach (string piece in StageDatum.ParsePieces(datum))
					{
						string[] shortcode = StageDatum.ParseShortcodePieces(piece);
						Assert.True(cells.ContainsKey(new Vector2Int(x, -row)), "nothing at " + x + "," + -row);
						Component marker = cells[new Vector2Int(x, -row)].Select(g => g.GetComponent(marker_types[shortcode[0]])).FirstOrDefault(c => c != null);
						Assert.True(marker != null, piece + " missing at " + x + "," + -row);
						if (shortcode[0] == "t") Assert.Equal(StageDatum.ParseShortcodeArgument(shortcode), ((HasTileArt)marker).tile_art_id);
						if (shortcode[0] == "s") Assert.Same(marker, IsSolid.GetSolidAtPoint(x, -row));
						if (shortcode[0] == "p") Assert.True(IsPlaceable.IsPlaceableTile(new Vector2Int(x, -row)));
						if (shortcode[0] == "es") Assert.True(IsEnemySpawn.DoesThereExistPoint(x + "_" + -row));
						// Only x is compared, because the door entry's x is expected to be its
						// column.
						if (shortcode[0] == "de") Assert.Equal(new Vector2(x, 0f), new Vector2(IsDoorEntry.GetPositionOfDoorEntry("s1", int.Parse(StageDatum.ParseShortcodeArgument(shortcode))).x, 0f));
						if (shortcode[0] == "tag") Assert.Contains((IsTagged)marker, IsTagged.GetTagged("type", "intro_cam_node"));
					}
				}
			Assert.Equal(new Vector2Int(width, depth), Stage.GetCurrentStageDimensions());
			// For example, 5 by 3 gives a centroid of (2, 0, -1), the middle of columns 0..4 and
			// rows 0..-2.
			Assert.Equal(new Vector3((width - 1) / 2f, 0f, -(depth - 1) / 2f), Stage.GetStageCentroid().centroid_pos);
			Assert.Contains("s1", Stage.GetAllStageIDs());
			Assert.Equal("30", Stage.GetMetadata("currency_on_launch", "s1"));

			UnityEngine.Object.Destroy(root.gameObject);
			Stage.SetCurrentStageID("-1");
			// One frame lets the destroy take effect, after which no solid is found at the origin.
			game.RunUntil(() => false, 1);
			Assert.Null(IsSolid.GetSolidAtPoint(0f, 0f));
		}

		// Unit.Create: a unit at grid x / world z with the components its callers expect, its entity holding its type's
		// row of the units sheet, hp at max_hp, its team, and an enemy's rank raised by the level interrupt.
		[Fact]
		public void UnitCreateGivesAUnitWithItsSheetStats()
		{
			// With this +2 raise, the rank asserted below is 3.
			Func<int, int> harder = level => level + 2;
			Unit.enemy_level_interrupt += harder;
			GameObject unit;
			try
			{
				unit = Unit.Create(2, 3, -2, "enemy");
			}
			finally
			{
				// Removed right after Create, so units made by later tests keep their own level.
				Unit.enemy_level_interrupt -= harder;
			}
			try
			{
				// x and z come from the Create arguments. The 0.4 height is what Create gives a
				// unit.
				Assert.Equal(new Vector3(3f, 0.4f, -2f), unit.transform.position);
				foreach (Type t in new[] { typeof(HasData), typeof(HasTeam), typeof(HasBrain), typeof(HasVision), typeof(UnitNavigation), typeof(CanTakeDamage), typeof(IgnoreCursorWhenOpponentNear), typeof(HasDesiredPosition) })
					Assert.True(unit.GetComponent(t) != null, t.Name);
				Assert.NotNull(unit.transform.Find("visuals/char_anchor/character").GetComponent<UnitCharacterVisuals>());
				Assert.NotNull(unit.transform.Find("shadow"));

				EntityInfo entity = unit.GetComponent<HasData>().GetEntity();
				Dictionary<string, string> row = ArborConfig.ParseLargeDatabase("units")[2];
				// The stats the `stats` sheet defines grow with the rank (EntityProgressionManager); the other columns are the sheet's.
				var stats = ArborConfig.ParseLargeDatabaseSTR("stats").Keys;
				foreach (string column in row.Keys.Where(k => !stats.Contains(k)))
					Assert.Equal(row[column], entity.GetDatumString(column));
				// atk must exceed the sheet value because the raised rank grows it.
				// InvariantCulture keeps the decimal point from depending on the machine's locale.
				Assert.True(entity.GetDatumFloat("atk") > float.Parse(row["atk"], System.Globalization.CultureInfo.InvariantCulture));
				Assert.Equal(entity.GetDatumFloat("max_hp"), entity.GetDatumFloat("hp"));
				Assert.Equal(3, entity.GetDatumInt("rank"));
				Assert.Equal("enemy", unit.GetComponent<HasTeam>().GetTeamName());
				Assert.Same(unit.transform, Unit.FindSpawnedUnit(entity.GetEntityKey()));
				Assert.True(Unit.DoesUnitTypeExist(2));
				// An unknown unit type gives null instead of a unit.
				Assert.Null(Unit.Create(9999, 0, 0, "enemy"));
			}
			finally
			{
				EntityInfo entity = unit.GetComponent<HasData>().GetEntity();
				UnityEngine.Object.DestroyImmediate(unit); // first, so it leaves its team while it still has one (else later stages see it as an opponent)
				entity.DestroyEntity();
			}
		}

		// ArborAI: a line of sight passes over open tiles and not through a solid one; a disc too wide for the gap is
		// stopped; a solid end blocks only when asked; a solid named to be ignored never blocks.
		[Fact]
		public void ArborAISeesThroughOpenTilesNotSolidOnes()
		{
			GameObject wall = UnityEngine.Object.Instantiate(PrefabBank.GetPrefab("stage_object"));
			wall.name = "test_wall";
			// The lines below run along z = 100 from x = 102 to x = 108, crossing the wall at x =
			// 105.
			wall.transform.position = new Vector3(105f, 0f, 100f);
			wall.AddComponent<IsSolid>();
			try
			{
				// One frame passes so the wall is in place before GetSolidAtPoint and the
				// visibility checks run.
				game.RunUntil(() => false, 1);
				Assert.NotNull(IsSolid.GetSolidAtPoint(105f, 100f));
				Assert.False(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 100f), new Vector3(108f, 0f, 100f), 0.3f));
				// One tile over, at z = 101, a radius of 0.3 clears the wall. A radius of 0.7 is
				// wide enough to be stopped.
				Assert.True(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 101f), new Vector3(108f, 0f, 101f), 0.3f));
				Assert.False(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 101f), new Vector3(108f, 0f, 101f), 0.7f));
				// A line that ends on the solid is not blocked by default. Passing true makes the
				// end block.
				Assert.True(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 100f), new Vector3(105f, 0f, 100f), 0.3f));
				Assert.False(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 100f), new Vector3(105f, 0f, 100f), 0.3f, true));
				Assert.True(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 100f), new Vector3(108f, 0f, 100f), 0.3f, false, "test_wall"));
			}
			finally
			{
				UnityEngine.Object.Destroy(wall);
				// Destroy takes effect at the end of the frame, so one frame passes before the
				// same line is checked as clear.
				game.RunUntil(() => false, 1);
			}
			Assert.True(ArborAI.CheckForVisibility(new Vector3(102f, 0f, 100f), new Vector3(108f, 0f, 100f), 0.3f));
		}
	}
}
