using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	/// <summary>A new player's first start: sign in as a guest, the title and its warning, mode select and a tile click.</summary>
	public sealed class FirstStart : System.IDisposable
	{
		/// <summary>
		/// Built once for all MenusTests: one server, one data folder and the output of a single
		/// first start; later runs on this folder act as a returning player.
		/// </summary>
		public readonly StandInServer server = new StandInServer();
		public readonly string data = Paths.Temp("data");
		public readonly string output;

		public FirstStart()
		{
			output = Menus.FirstRun(server.url, data);
		}

		public void Dispose() { server.Dispose(); }
	}

	public static class Menus
	{
		public static string FirstRun(string server_url, string data)
		{
			// The warning shows on this first start; its link button leads on to mode select,
			// where Story is clicked once.
			return Game.Run(server_url, data, "until All Initialization Complete", "screen", Game.ToTitle, "wait 60",
				"click title_button", "wait 30", "screen", "click Visit Discord", "until [scene] mode_select", "wait 60", "screen", "click Story", "wait 240");
		}

		/// <summary>A returning player's start, on to mode select (past the warning each run shows once).</summary>
		public static string[] ToModeSelect(params string[] then)
		{
			// Returning players see the warning again each run, so "Gotcha" dismisses it.
			return new[] { Game.ToTitle, "wait 60", "click title_button", "wait 30", "click Gotcha", "until [scene] mode_select", "wait 60" }.Concat(then).ToArray();
		}

		public static string UserId(string output)
		{
			// Takes the first sign-in line; with no match Groups[1].Value is "".
			return Regex.Match(output, @"Signed in as \[(u_[0-9a-f]+)\]").Groups[1].Value;
		}

		/// <summary>The account last signed in with an email and password (not a guest).</summary>
		public static string AccountId(string output)
		{
			// With Multiline, $ matches only where the line ends right after the bracket, so lines
			// with more text after it, such as a guest marker, are skipped; no match gives "".
			return Regex.Matches(output, @"Signed in as \[(u_[0-9a-f]+)\]$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).LastOrDefault() ?? "";
		}
	}

	/// <summary>
	/// Shares the FirstStart fixture, so these tests read its output or start more runs on its data
	/// folder.
	/// </summary>
	public class MenusTests : IClassFixture<FirstStart>
	{
		readonly FirstStart first;
		public MenusTests(FirstStart first) { this.first = first; }

		// J1: the loading screen checks the connection, shows the config's progress, then goes to the title.
		[Fact]
		public void TheLoadingScreenShowsProgressThenTheTitle()
		{
			// Screens 10 frames apart catch the loading text while it changes.
			string output = Game.Run(first.server.url, first.data, "until INIT METADATA END", "wait 20", "screen", "wait 10", "screen", "wait 10", "screen", Game.ToTitle);
			Assert.Contains("Connected to internet : True", output);
			Assert.Matches(@"loading_text: Loading\.+", output);
			Assert.Contains("loading_text_details: ", output);
			Assert.Contains("[scene] title", output);
		}

		// J92, J85: a new player plays as a guest: an account the game creates on the server, with no popup.
		[Fact]
		public void ANewPlayerPlaysAsAGuest()
		{
			Assert.DoesNotContain("Sign in to your CalmeTec account", first.output);
			Assert.Contains("(guest)", first.output);
			Assert.NotEqual("", Menus.UserId(first.output));
			Assert.Contains("CLOUD SYNC2 Success", first.output);
		}

		// J22: a click on the title shows the warning; "Visit Discord" opens the invite and fades to mode select.
		[Fact]
		public void TheTitleClickShowsTheWarningThenModeSelect()
		{
			Assert.Contains("We haven't finished this game yet.", first.output);
			Assert.Contains("[OpenURL] https://discord.example/invite/esc", first.output);
			Assert.Contains("[scene] mode_select", first.output);
		}

		// J9: the `_startup_scripts` sheet runs once the config is in.
		[Fact]
		public void StartupScriptsRunAfterTheConfigLoads()
		{
			Assert.Contains("[startup_scripts] ran in scene loading", first.output);
		}

		// J23: tiles from the `mode_select` sheet; a click runs the tile's on_clicked_lua.
		[Fact]
		public void ModeSelectShowsTheTilesAndAClickRunsItsLua()
		{
			Assert.Contains("mode_name: Story", first.output);
			Assert.Contains("mode_name: Community", first.output);
			Assert.Contains("[mode_select] story clicked 1 times", first.output);
		}

		// J10: a tile's Lua reads the config (ArborConfig.DB), opens a page, and its on_selected_lua fades to a scene.
		[Fact]
		public void TileLuaUsesTheEngineServices()
		{
			string output = Game.Run(first.server.url, first.data, Menus.ToModeSelect("click Community", "until [scene] title"));
			Assert.Contains("[OpenURL] https://discord.example/invite/esc", output);
			Assert.Matches(@"\[scene\] mode_select[\s\S]*\[scene\] title", output);
		}

		// J24: top bar icons show the badges their Lua computes, and a click runs their on_clicked_lua.
		[Fact]
		public void TopBarIconsShowTheirBadgesAndRunTheirLua()
		{
			string output = Game.Run(first.server.url, first.data, Menus.ToModeSelect("screen", "click bar_icon(Clone)", "wait 2"));
			Assert.Contains("quantity_text: 0", output);
			Assert.Contains("notification_text: 1", output);
			Assert.Contains("[top_bar] premium currency: 0", output);
		}

		// J25: the other-games bar skips this game's own shortcode and opens the other game's page.
		[Fact]
		public void TheOtherGamesBarSkipsThisGame()
		{
			string output = Game.Run(first.server.url, first.data, Menus.ToModeSelect("screen", "click other_game_icon(Clone)", "wait 2"));
			// Exactly one other-game icon, as this game's own shortcode is skipped.
			Assert.Single(Regex.Matches(output, @"\[button\] other_game_icon"));
			Assert.Contains("[OpenURL] https://game-host.example/abc/", output);
			Assert.DoesNotContain("[OpenURL] https://game-host.example/esc/", output);
		}

		// J21: the studio's world button opens its page; the back button returns to the title.
		[Fact]
		public void NavigationWidgetsOpenThePageAndReturnToTheTitle()
		{
			string output = Game.Run(first.server.url, first.data, Menus.ToModeSelect("click studio_button", "wait 5", "click back_button", "until [scene] title"));
			Assert.Contains("[OpenURL] www.gamestudio.example", output);
			Assert.Matches(@"\[scene\] mode_select[\s\S]*\[scene\] title", output);
		}

		// J8: the version button shows the config and engine versions.
		[Fact]
		public void TheVersionButtonShowsTheVersions()
		{
			string output = Game.Run(first.server.url, first.data, Game.ToTitle, "wait 30", "click version_button", "wait 30", "screen");
			Assert.Contains("Config Version", output);
			Assert.Contains("Engine Version", output);
		}
	}

	/// <summary>
	/// Each test starts its own server and data folder, so no test sees accounts or prefs made by
	/// another.
	/// </summary>
	public class AccountTests
	{
		// J76, J92: a second start keeps the guest and its prefs.
		[Fact]
		public void TheGuestAndItsPrefsAreKeptAcrossStarts()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				string user_id = Menus.UserId(Menus.FirstRun(server.url, data));
				string output = Game.Run(server.url, data, Menus.ToModeSelect("screen", "click Story", "wait 5"));
				Assert.DoesNotContain("Sign in to your CalmeTec account", output);
				// No sign-in line on the second start: the kept token is used as is.
				Assert.DoesNotContain("Signed in as", output);
				Assert.Contains("[mode_select] story clicked 2 times", output);
				Assert.True(File.Exists(Path.Combine(data, " " + user_id + "_arbor_player_prefs.json")));
			}
		}

		// J76: prefs go to the server and come back on another device signed in as the same player.
		[Fact]
		public void PrefsRoundTripThroughTheServer()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				Menus.FirstRun(server.url, data);
				string other_device = Paths.Temp("data");
				// Copying only PlayerPrefs.json gives a second folder with the same player; the
				// click count of 1 seen below then comes from the server.
				File.Copy(Path.Combine(data, "PlayerPrefs.json"), Path.Combine(other_device, "PlayerPrefs.json"));
				string output = Game.Run(server.url, other_device, Menus.ToModeSelect("click Story", "wait 5"));
				Assert.Contains("\"_mod_story_clicks\":1", output);
				// The synced count of 1 plus this run's click gives 2.
				Assert.Contains("[mode_select] story clicked 2 times", output);
			}
		}

		// J85: a 401 clears the kept token; the guest the server no longer knows is dropped and the popup asks again.
		[Fact]
		public void A401ClearsTheTokenAndTheAccountPopupReturns()
		{
			string data = Paths.Temp("data");
			string old_id;
			// Same data folder, new server: the second server does not know the kept token or the
			// guest.
			using (var server = new StandInServer()) old_id = Menus.UserId(Game.Run(server.url, data, "until All Initialization Complete", Game.ToTitle));
			using (var server = new StandInServer())
			{
				string output = Game.Run(server.url, data, "until Sign-in failed [403]", "wait 60", "screen", "click Play As Guest", Game.ToTitle);
				Assert.Contains("[401]", output);
				Assert.Contains("Sign in to your CalmeTec account", output);
				string new_id = Menus.UserId(output);
				Assert.NotEqual("", new_id);
				Assert.NotEqual(old_id, new_id);
			}
		}

		// J1: on the loading screen, an account whose sign-in the server refuses asks for its password; a wrong one leads back to the popup.
		[Fact]
		public void TheLoadingScreenAsksAgainAfterAWrongPassword()
		{
			using (var server = new StandInServer())
			{
				string data = Paths.Temp("data");
				// Seeds a user id and a token the new server refuses, so loading stops at the
				// password prompt.
				File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"_arbor_user_id_\":\"u_0123456789ab\",\"_arbor_auth_jwt_\":\"expired\"}");
				string output = Game.Run(server.url, data, "until INIT METADATA END", "wait 120", "type Email ada@example.com", "type Password nope", "click Sign In", "until Sign-in failed", "wait 90",
					"click Continue", "wait 60", "type Email ada@example.com", "type Password nope", "click Create Account", "until 600 Signed in as", "until [cutscene] pretitle");
				Assert.NotEqual("", Menus.AccountId(output));
				Assert.Contains("[cutscene] pretitle", output);
			}
		}

		// J92, J14: an account made in the popup signs in on another device with its email and password; after a wrong password
		// the notice leads back to the popup, and after a refusal left unanswered Switch Account opens it again.
		[Fact]
		public void AnAccountCreatedInThePopupSignsInElsewhere()
		{
			using (var server = new StandInServer())
			{
				// The account popup, from the settings tile's "Switch Account".
				string[] switch_account = { "click Settings", "until [scene] mode_select", "wait 30", "click Switch Account", "wait 60" };
				string[] popup = new[] { Game.ToTitle, "wait 60", "click title_button", "wait 30", "click Gotcha", "until [scene] mode_select", "wait 60" }.Concat(switch_account).ToArray();
				string[] credentials = { "type Email ada@example.com", "type Password first-password" };
				string created = Game.Run(server.url, Paths.Temp("data"), popup.Concat(credentials).Concat(new[] { "click Create Account", "until 600 Signed in as" }).ToArray());
				Assert.NotEqual("", Menus.AccountId(created));
				string[] wrong = { "type Email ada@example.com", "type Password nope", "click Sign In", "until Sign-in failed", "wait 90", "click Continue", "wait 60" };
				// Wrong password, Continue back to the popup, Skip, then Switch Account, the wrong
				// password again, and at last the right one.
				string signed_in = Game.Run(server.url, Paths.Temp("data"), popup.Concat(wrong).Concat(new[] { "click Skip", "wait 60" }).Concat(switch_account).Concat(wrong)
					.Concat(credentials).Concat(new[] { "click Sign In", "until 600 Signed in as" }).ToArray());
				Assert.Contains("Sign-in failed [403]", signed_in);
				// Both devices end signed in to the same account id.
				Assert.Equal(Menus.AccountId(created), Menus.AccountId(signed_in));
			}
		}
	}

	[Collection("booted")]
	public class MenuBootTests
	{
		readonly BootedGame game;
		public MenuBootTests(BootedGame game) { this.game = game; }

		// J7: the boot object answers the tunables the unit navigation reads.
		[Fact]
		public void InspectorTunablesAnswerTheKeysTheGameReads()
		{
			// The -1 default makes a missing key fail the equality.
			Assert.Equal(0.9f, ArborGlobals.GetFloat("unitnavigation_boids_separation_distance", -1f));
			Assert.Equal(110f, ArborGlobals.GetFloat("unitnavigation_sidestepangle_threshold_degrees", -1f));
			Assert.Equal(0.02f, ArborGlobals.GetFloat("unitnavigation_path_node_closeness_threshold", -1f));
		}

		// J26: the menu canvas shows its bars and the mode select title icon in mode_select only.
		[Fact]
		public void TheMenuCanvasShowsItsBarsInModeSelectOnly()
		{
			SceneManager.LoadScene("mode_select");
			Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "mode_select", 600));
			// The bars fade rather than vanish, so alpha is compared against 0.9 and 0.1 to allow
			// for the fade.
			Assert.True(game.RunUntil(() => GameObject.Find("MenuUICanvas/top_gradient").GetComponent<CanvasGroup>().alpha > 0.9f, 600));
			Assert.NotNull(GameObject.Find("MenuUICanvas/mode_select_title_icon"));
			SceneManager.LoadScene("title");
			Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "title", 600));
			Assert.True(game.RunUntil(() => GameObject.Find("MenuUICanvas/top_gradient").GetComponent<CanvasGroup>().alpha < 0.1f, 600));
			// The title icon, unlike the bars, is gone outside mode_select.
			Assert.Null(GameObject.Find("MenuUICanvas/mode_select_title_icon"));
		}
	}
}
