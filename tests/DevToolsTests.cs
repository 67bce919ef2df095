using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Developer tools started from the host: the lab area editor (J109), its debug widgets (J110),
	/// input recording and playback (J98) and the autoplay bot's `testingmode` switch (J99).</summary>
	public class DevToolsTests
	{
		const string lab = "--scene lab_3d_environment";
		/// <summary>
		/// These are the shared first steps for every lab test: wait for start-up, make a default
		/// area, then enter Edit mode.
		/// </summary>
		static readonly string[] open_editor = { "until Initialization Complete", "click new", "click Create New Default Area", "click Edit" };

		static JObject Saved(string data) { return JObject.Parse(File.ReadAllText(Path.Combine(data, "persisted_stage.json"))); }
		/// <summary>
		/// The saved stage's property names are not checked. A tile matches on its x and y values,
		/// compared as strings.
		/// </summary>
		static bool HasTile(JObject saved, string x, string y) { return saved.Properties().Any(p => (string)p.Value["x"] == x && (string)p.Value["y"] == y); }

		// J109: generate a default area, paint a tile outside it in Edit mode, save; the card-data export reaches the stand-in S3.
		[Fact]
		public void LabGeneratesPaintsSavesAndExportsCards()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				// (11, -3) lies outside the generated area, so finding it in the save proves the
				// paint, not the generator.
				string output = Game.RunWith(lab, server.url, data, open_editor.Concat(new[] { "wait 120", "clickat 11 -3", "click Save", "click GenCards", "until Uploaded [fenneto-calmetec2/esc/card_type_data.json]" }).ToArray());
				Assert.Contains("[scene] lab_3d_environment", output);
				Assert.DoesNotContain("[exception]", output);
				JObject saved = Saved(data);
				// (0, 0) and (9, -9) both being present shows the default area itself was saved.
				Assert.True(HasTile(saved, "0", "0") && HasTile(saved, "9", "-9"), output);
				Assert.True(HasTile(saved, "11", "-3"), output);
				using (var http = new HttpClient())
					Assert.Contains("units_1", http.GetStringAsync(server.url + "/fenneto-calmetec2/esc/card_type_data.json").Result);
			}
		}

		// J110: the lab's navigator counter shows, and E runs the coroutine tests.
		[Fact]
		public void LabDebugWidgetsCountAndRunTheCoroutineTests()
		{
			using (var server = new StandInServer())
			{
				string output = Game.RunWith(lab, server.url, Paths.Temp("data"), "until Initialization Complete", "wait 5", "screen", "key E", "wait 30");
				Assert.Contains("[screen]   unit_count_text: units0", output);
				Assert.Contains("cotest STARTING TESTS", output);
			}
		}

		// J97: the beat-em-up lab puts the gamepad-driven unit 10 in a default area.
		[Fact]
		public void BeatemupLabSpawnsItsUnit()
		{
			using (var server = new StandInServer())
			{
				string output = Game.RunWith("--scene lab_beatemup", server.url, Paths.Temp("data"), "until Initialization Complete", "wait 60", "screen");
				Assert.Contains("[world] player: Brawler", output);
				Assert.DoesNotContain("[exception]", output);
			}
		}

		// J98: a recorded run plays back with the same input state on every frame, and its click paints the same tile.
		[Fact]
		public void RecordedRunPlaysBackFrameByFrame()
		{
			using (var server = new StandInServer())
			{
				// Recording and playback use separate data folders, so the replayed save cannot
				// inherit the recorded tile.
				string assets = Paths.Temp("assets"), recorded = Paths.Temp("data"), replayed = Paths.Temp("data");
				string rec = Game.RunWith(lab + " --record --assets " + assets, server.url, recorded,
					open_editor.Concat(new[] { "wait 200", "mouse 900 500", "wait 5", "mouse 912 619", "wait 2", "key Mouse0", "wait 5", "mouse 1000 600", "wait 5", "click Save" }).ToArray());
				Assert.True(File.Exists(Path.Combine(assets, "playback_data.dat.gz")), rec);
				// The same assets folder is passed again, so playback reads the recording just
				// written there.
				string play = Game.RunWith(lab + " --playback --assets " + assets, server.url, replayed, open_editor.Concat(new[] { "until Playback Concluded", "click Save" }).ToArray());
				Assert.Contains("=== Playback Concluded", play);

				var frames_recorded = Frames(Path.Combine(assets, "playback_data_debug.json"));
				var frames_replayed = Frames(Path.Combine(assets, "playback_data_debug_playback.json"));
				// Only frames present in both runs are compared, because the two runs may end at
				// different frames. Requiring more than 100 keeps a near-empty overlap from
				// passing.
				var common = frames_recorded.Keys.Intersect(frames_replayed.Keys).ToList();
				Assert.True(common.Count > 100);
				Assert.All(common, f => Assert.Equal(frames_recorded[f], frames_replayed[f]));
				// This shows the recorded mouse press at x = 912 is actually replayed, and not
				// just frames with no input.
				Assert.Contains(common, f => (int)JObject.Parse(frames_replayed[f])["mouse_down"] == 1 && (int)JObject.Parse(frames_replayed[f])["mouse_pos_x"] == 912);
				Assert.True(HasTile(Saved(recorded), "11", "-3"), rec);
				Assert.True(HasTile(Saved(replayed), "11", "-3"), play);
			}
		}

		static System.Collections.Generic.Dictionary<int, string> Frames(string file)
		{
			// Each frame's data is re-serialised without indentation, so equal input states
			// compare equal as plain strings.
			return JObject.Parse(File.ReadAllText(file))["frame_data"].ToDictionary(f => (int)f["frame"], f => f["data"].ToString(Newtonsoft.Json.Formatting.None));
		}

		// J99: with `testingmode` a new player's start plays itself: through the pretitle cutscene, a tap on the title,
		// mode "Story" and a character, on to the story's episode map (the bot has no step for the map itself).
		[Fact]
		public void TestingModeBotPlaysFromThePretitleToTheMap()
		{
			using (var server = new StandInServer())
			{
				// Up to 6000 is allowed for the bot to walk from the pretitle all the way to the
				// stage select.
				string output = Game.RunWith("testingmode", server.url, Paths.Temp("data"), "until Initialization Complete", "until 6000 [scene] lab_stageselect");
				Assert.Contains("=====testingmode", output);
				// [\s\S]* spans line breaks, so this checks only the order of the scenes, with any
				// output allowed between them.
				Assert.Matches(@"\[cutscene\] pretitle lua_on_complete[\s\S]*\[scene\] title[\s\S]*\[scene\] mode_select[\s\S]*\[scene\] character_select[\s\S]*\[analytics\] character_selected[\s\S]*\[scene\] lab_stageselect", output);
			}
		}
	}
}
