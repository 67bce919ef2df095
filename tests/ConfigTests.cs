using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Tests in the "booted" collection share one BootedGame and xUnit runs them one after another,
	/// so whatever a test leaves behind is visible to the next.
	/// </summary>
	[Collection("booted")]
	public class ConfigTests
	{
		readonly BootedGame game;
		public ConfigTests(BootedGame game) { this.game = game; }

		// J5: values, sprites, clips and yarn come back from the synced sheets.
		[Fact]
		public void SheetQueriesAnswerFromTheSyncedConfig()
		{
			Assert.Equal("Gem", ArborConfig.DB("premium_currency_name_singular", "db_strings"));
			// An unknown key in a sheet that does exist answers "" rather than throwing. Compare
			// AMissingSheetThrows, where the sheet itself is missing.
			Assert.Equal("", ArborConfig.DB("no_such_key", "db_strings"));
			Assert.Contains("db_strings", ArborConfig.GetAllSheetNames());
			Assert.Equal("key", ArborConfig.GetSheetHeaders("db_strings")[0]);
			Assert.Equal("Welcome!", ArborConfig.Query("C5:C5", "db_strings").GetString(0, 0));
			Sprite sprite = ArborConfig.DBSprite("img_back");
			Assert.NotNull(sprite);
			AudioClip clip = ArborConfig.DBClip("bgm_title");
			Assert.NotNull(clip);
			Assert.True(clip.length > 0.5f);
		}

		// J5: a sheet that the config does not hold is an error the caller sees.
		[Fact]
		public void AMissingSheetThrows()
		{
			Assert.ThrowsAny<Exception>(() => ArborConfig.DB("premium_currency_name_singular", "no_such_sheet"));
		}

		// J6: cached files live under the data folder with sanitized names; JSON falls back to Resources, else "{}".
		[Fact]
		public void LocalAssetStoreSanitizesAndFallsBack()
		{
			// Each of '/', ':' and '|' becomes '_', and an ".mp3" name gains ".ogg": "a/b:c|.mp3"
			// gives "a_b_c_.mp3.ogg".
			Assert.Equal("a_b_c_.mp3.ogg", ArborSpreadsheet.sanitize_identifier("a/b:c|.mp3"));
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "config", "esc_sample_config-db_strings.json")));
			Assert.Contains("master_config_id", ArborSpreadsheet.GetJsonFromDiskIfPossible("arbor_config.json"));
			// With no cached file and no Resources asset, the result is "{}", never null.
			Assert.Equal("{}", ArborSpreadsheet.GetJsonFromDiskIfPossible("nothing_here.json"));
		}

		// J84: GET and POST through ArborWeb, a 404, and a server that is down.
		[Fact]
		public void HttpClientReportsSuccessAnd404AndDownServer()
		{
			var ok = new ArborWebResult();
			var missing = new ArborWebResult();
			var down = new ArborWebResult();
			bool ok_done = false, missing_done = false, down_done = false;
			// The three requests run concurrently. Each one only flips its own flag, and only once
			// its routine has fully finished.
			ArborCoroutine.ArborStartCoroutine(Wait(ArborWeb._Get("https://metadata-cdn.example/game_metadata.json", null, null, null, ok, 1, 5, false, true, true), () => ok_done = true));
			ArborCoroutine.ArborStartCoroutine(Wait(ArborWeb._Get("https://game-host.example/esc/assets/none.json", null, null, null, missing, 1, 5, false, true, true), () => missing_done = true));
			ArborCoroutine.ArborStartCoroutine(Wait(ArborWeb._Get(Game.Offline + "/x.json", null, null, null, down, 2, 5, false, true, true), () => down_done = true));
			// RunUntil returns false when its budget runs out, so a request that hangs fails here
			// instead of blocking the run.
			Assert.True(game.RunUntil(() => ok_done && missing_done && down_done));
			Assert.False(ok.error);
			Assert.Contains("spreadsheet_id", ok.text);
			Assert.True(missing.error);
			Assert.Equal(404, missing.status_code);
			Assert.True(down.error);

			string reply = null;
			ArborWeb.RequestCalmeTec(new CalmeTecPingRequest(), (s, b) => reply = s, (e, m, code) => reply = "failed " + code);
			Assert.True(game.RunUntil(() => reply != null));
			Assert.DoesNotContain("failed", reply);
		}

		/// <summary>
		/// The routine is yielded as a nested coroutine, so done runs only after it completes,
		/// whether it succeeded or failed.
		/// </summary>
		static IEnumerator Wait(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		// J81: a music request reaches the audio sources and cross-fades in.
		[Fact]
		public void MusicRequestReachesTheAudioSources()
		{
			AudioClip clip = ArborConfig.DBClip("bgm_title");
			ArborAudioManager2.RequestBGMClip(clip);
			var sources = GameObject.Find("ArborAudioManager2").GetComponents<AudioSource>();
			// Requiring volume > 0 means a source that has only been given the clip, and is still
			// silent, does not pass.
			Assert.True(game.RunUntil(() => Array.Exists(sources, s => s.clip == clip && s.isPlaying && s.volume > 0f), 600));
		}
	}
}
