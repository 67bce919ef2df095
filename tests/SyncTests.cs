using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	public class SyncTests
	{
		const string initialized = "until All Initialization Complete";

		/// <summary>
		/// Gives a test its own copy of the repo's config, so it can edit manifest and version
		/// files without touching the repo.
		/// </summary>
		static string CopyConfig()
		{
			string dir = Paths.Temp("config");
			foreach (string f in Directory.GetFiles(Path.Combine(Paths.repo, "config"))) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			return dir;
		}

		// J2, J3, J4: a new player's first start syncs every asset from the config host and caches it; the metadata is cached too.
		[Fact]
		public void FirstStartSyncsAndCachesEveryAsset()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				string output = Game.Run(server.url, data, initialized);
				Assert.Contains("All Initialization Complete", output);
				// Host files carry the esc_sample_config- prefix. The cache stores each asset
				// under its manifest key, but stores the version file without the prefix (see the
				// comparison below).
				string manifest = File.ReadAllText(Path.Combine(server.config_dir, "esc_sample_config-__asset_manifest__.json"));
				foreach (string key in ArborJSON.JSON.Parse(manifest).Keys)
					Assert.True(File.Exists(Path.Combine(data, "config", key)), key + " was not cached");
				Assert.Equal(File.ReadAllText(Path.Combine(server.config_dir, "esc_sample_config-__version__.json")), File.ReadAllText(Path.Combine(data, "config", "__version__.json")));
				Assert.NotEmpty(Directory.GetFiles(Path.Combine(data, "game_metadata")));
			}
		}

		// J1, J4: with the server down, the loading screen's network notice appears; after it the cached config loads.
		[Fact]
		public void WithTheServerDownTheCachedConfigLoads()
		{
			// a first start offline, with no metadata cached, still gets through initialization
			Assert.Contains("[ArborConfig] All Initialization Complete", Game.Run(Game.Offline, Paths.Temp("data"), "until Connected to internet", "wait 90", "click Gotcha", initialized));

			// A first start with the server up fills the cache that the offline start below must
			// fall back on.
			string data = Paths.Temp("data");
			using (var server = new StandInServer()) Game.Run(server.url, data, initialized);
			// The screen is read before Gotcha is clicked, so the network notice is still in the
			// output.
			string output = Game.Run(Game.Offline, data, "until Connected to internet", "wait 90", "screen", "click Gotcha", initialized);
			Assert.Contains("Apologies! We're struggling with the network connection.", output);
			Assert.Contains("Failed to download cloud version file", output);
			Assert.Contains("All Initialization Complete", output);
			// Textures must come from the cache even though the download failed.
			Assert.DoesNotContain("failed to load texture from disk", output);
		}

		// J4: a new version re-downloads a changed asset and drops one that left the manifest (its file is left alone).
		[Fact]
		public void ANewVersionUpdatesChangedAssetsAndDeletesRemovedOnes()
		{
			string config = CopyConfig();
			string data = Paths.Temp("data");
			// The first sync is taken from the unchanged copy, so the cache holds the old strings
			// and the full manifest.
			using (var server = new StandInServer(config)) Game.Run(server.url, data, initialized);

			string strings = Path.Combine(config, "esc_sample_config-db_strings.json");
			File.WriteAllText(strings, File.ReadAllText(strings).Replace("Welcome!", "Welcome back!"));
			string manifest_path = Path.Combine(config, "esc_sample_config-__asset_manifest__.json");
			var manifest = ArborJSON.JSON.Parse(File.ReadAllText(manifest_path));
			var updated = new ArborJSON.JSONObject();
			foreach (string key in manifest.Keys.Where(k => k != "sample_dialogue.yarn"))
				updated[key] = manifest[key].Value + (key == "esc_sample_config-db_strings.json" ? ".1" : "");
			updated["title_backdrop.jpg"] = "1";
			File.WriteAllText(manifest_path, updated.ToString());
			// A version that differs from the cached one, so this start takes the update path
			// instead of loading the cache as is.
			File.WriteAllText(Path.Combine(config, "esc_sample_config-__version__.json"), "{\"version\": \"2099-01-01 00:00:00.000000\"}");

			using (var server = new StandInServer(config))
			{
				string output = Game.Run(server.url, data, initialized);
				Assert.Contains("All Initialization Complete", output);
			}
			Assert.Contains("Welcome back!", File.ReadAllText(Path.Combine(data, "config", "esc_sample_config-db_strings.json")));
			Assert.DoesNotContain("sample_dialogue.yarn", File.ReadAllText(Path.Combine(data, "config", "__asset_manifest__.json")));
		}
	}
}
