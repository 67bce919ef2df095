using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>Cutscenes, dialogue, the game-object Lua API and audio, through the host as a player starts it.</summary>
	public class StoryAudioTests
	{
		// The first start: sign in as a guest, then the pretitle cutscene plays once the config is in.
		static readonly string[] first_start = { "until Refresh concluded", "wait 30", "until pretitle lua_on_start", "wait 60" };
		/// <summary>
		/// For a start after the first one: skip_button is offered only then, and waiting for
		/// lua_on_complete leaves the later lines running past the cutscene.
		/// </summary>
		static readonly string[] skip_pretitle = { "until pretitle lua_on_start", "wait 60", "click skip_button", "until pretitle lua_on_complete" };

		static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

		// J77 J78: the pretitle cutscene plays on boot and is clicked through slide by slide; the next start offers the skip button.
		[Fact]
		public void PretitleCutscenePlaysOnBootThenCanBeSkipped()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("i10-cutscene");
				var lines = first_start.Concat(new[] { "screen" }).ToList();
				// Four clicks for the four slides checked below, with a wait after each so the
				// next slide is up before the next click.
				for (int i = 0; i < 4; i++) { lines.Add("click slide_1"); lines.Add("wait 45"); }
				string first = Game.Run(server.url, data, lines.ToArray());
				Assert.Contains("[analytics] cutscene_start scene_name=pretitle", first);
				Assert.DoesNotContain("[button] skip_button", first);
				foreach (int slide in new[] { 1, 2, 3, 4 }) Assert.Contains("[cutscene] pretitle slide " + slide, first);
				Assert.Contains("cutscene_watched_to_end cutscene_id=pretitle", first);
				Assert.Contains("[cutscene] pretitle lua_on_complete", first);

				// Reuses the same data directory, so this run is the next start and shows
				// skip_button. There is no sign-in prefix here.
				string second = Game.Run(server.url, data, "until pretitle lua_on_start", "wait 60", "screen", "click skip_button", "until pretitle lua_on_complete");
				Assert.Contains("[button] skip_button", second);
				Assert.Contains("[analytics] cutscene_skip scene_name=pretitle", second);
				// The skip comes right after the cutscene starts, so slide 2 is never reached.
				Assert.DoesNotContain("pretitle slide 2", second);
			}
		}

		// J79 J80 J16: a stage's intro node types out in the bubble, a click advances, an option is picked by a click,
		// and <<progressionlocation lower_center>> sends the last line to the center text.
		[Fact]
		public void StageIntroDialoguePlaysWithAnOptionPickedByClick()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("i10-dialogue");
				// Gets the first start out of the way in this data directory so the next run can
				// begin with skip_pretitle.
				Game.Run(server.url, data, first_start.Concat(new[] { "click skip_button" }).ToArray());
				string run = Game.Run(server.url, data, skip_pretitle.Concat(new[] {
					"lua DialogueManager.PlayDialogue('s1')", "wait 200", "screen",
					"key Mouse0", "wait 200", "key Mouse0", "wait 200", "key Mouse0", "wait 200", "screen",
					"click dialogue_option_2", "wait 200", "screen", "key Mouse0", "wait 60", "screen" }).ToArray());
				Assert.Contains("Stage s1 intro dialogue", run);
				// The extra space after the colon is part of the expected line and must stay.
				Assert.Contains("dialogue_text:  So this is where it begins.", run);
				Assert.Contains("[button] dialogue_option_1", run);
				Assert.Contains("dialogue_text: Not today.", run);
				Assert.Contains("dialogue_text:  Hmph. Next time, then.", run);
				// Option 2 was clicked, so the branch behind option 1 must not play.
				Assert.DoesNotContain("Then show me", run);
				Assert.Contains("center_text: The first wave", run);
			}
		}

		// J11 J17: config-cell Lua reaches the game objects: character data, a splash with its callback, a cutscene with its callback.
		[Fact]
		public void GameObjectLuaApiAnswersFromConfigCells()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("i10-lua");
				Game.Run(server.url, data, first_start.Concat(new[] { "click skip_button" }).ToArray());
				string run = Game.Run(server.url, data, skip_pretitle.Concat(new[] {
					"lua return Character.GetCharacterData(1)['display_name']",
					"lua SplashManager.Request('splash_stage_ready', 'vocal_announcer_ready', function() LuaBase.Log('[test] splash done') end)",
					"until [test] splash done",
					"lua CutsceneManager.PlayCutscene('s1_victory', function() LuaBase.Log('[test] cutscene done') end)",
					"wait 120", "click slide_1", "until [test] cutscene done" }).ToArray());
				// The host prints the value returned by a lua line with this prefix.
				Assert.Contains("[lua] Hero", run);
				Assert.Contains("[test] splash done", run);
				Assert.Contains("[cutscene] s1_victory lua_on_complete", run);
				Assert.Contains("[test] cutscene done", run);
			}
		}

		// J83 J81: the audio settings panel shows the volumes applied, changes one and keeps it for the next start; the mute button mutes.
		[Fact]
		public void AudioSettingsKeepAVolumeAndTheMuteButtonMutes()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("i10-audio");
				Game.Run(server.url, data, first_start.Concat(new[] { "click skip_button" }).ToArray());
				string set = Game.Run(server.url, data, skip_pretitle.Concat(new[] {
					"lua ArborSettings.Launch()", "wait 30", "click Audio Settings", "wait 30", "slide bgm_slider 0.25", "wait 90", "screen" }).ToArray());
				Assert.Contains("bgm_text: Background Music (25%)", set);
				Assert.Contains("sfx_text: Sound Effects (90%)", set);   // never saved: the effects volume the game applies
				// The mute button lives on the loading screen: pressed while the pretitle cutscene plays.
				string again = Game.Run(server.url, data, "until pretitle lua_on_start", "click audio_button", "wait 60", "click skip_button",
					"until pretitle lua_on_complete", "lua ArborAudioSettings.Launch()", "wait 30", "screen");
				Assert.Contains("bgm_text: Background Music (25%)", again);
				// The mute shows up as master audio at 0%.
				Assert.Contains("master_text: Master Audio (0%)", again);
			}
		}
	}
}
