using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The shop (J87), premium currency deals (J88) and gacha pulls (J89), on the booted game; billing answers unpaid.</summary>
	[Collection("booted")]
	public class ShopTests
	{
		readonly BootedGame game;
		public ShopTests(BootedGame game) { this.game = game; }

		static bool Shows(string text)
		{
			// Only active objects count. A null text is treated as empty.
			return Loop.LiveGameObjects().Any(g => g.activeInHierarchy && g.GetComponent<Text>() != null && (g.GetComponent<Text>().text ?? "").Contains(text));
		}

		/// <summary>
		/// Throws if the root or the named descendant is missing.
		/// </summary>
		static GameObject Under(string root, string name) { return GameObject.Find(root).transform.FindDescendentWithName(name).gameObject; }

		void SignInAsGuest()
		{
			ArborEventBus.Publish(new EventGuestAuthRequested());
			// Authorization alone is not enough; the wait also needs a non-empty user id.
			Assert.True(game.RunUntil(() => ArborAuthManager.IsAuthorized() && ArborUserManager.GetUserID() != ""), game.Log);
		}

		void EnterShop()
		{
			// A test that is already in the shop skips the entry step.
			if (SceneManager.GetActiveScene().name == "shop") return;
			Character.SetSelectedCharacterID(1);
			SystemShop.Request(false);
			Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "shop" && Shows("Purchase premium currency to support the dev!")), game.Log);
		}

		void SetPremiumCurrency(int amount)
		{
			using (var http = new HttpClient())
			{
				string body = "{\"user_id\":\"" + ArborUserManager.GetUserID() + "\",\"amount\":" + amount + "}";
				Assert.True(http.PostAsync(game.server.url + "/_test/set_premium_currency", new StringContent(body, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
			}
		}

		int RefreshedCurrency()
		{
			bool refreshed = false;
			// The subscription comes before the notification, so the refresh cannot be missed. The
			// returned value comes after that refresh.
			var sub = ArborEventBus.Subscribe<EventInventoryRefreshed>(e => refreshed = true);
			ArborUserManager.NotifyOfPossibleInventoryChange();
			Assert.True(game.RunUntil(() => refreshed));
			ArborEventBus.Unsubscribe(sub);
			return ArborUserManager.GetLastKnownPremiumCurrency();
		}

		// J87: the shop scene opens with its notice and the gacha screen; Back ends the visit.
		[Fact]
		public void ShopVisitShowsTheNoticeAndGachaScreen()
		{
			EnterShop();
			Assert.True(Under("ArborGachaManager", "Canvas").activeInHierarchy);
			Assert.True(ArborPaymentsManager.IsShopOpen());
			ArborEventBus.Publish(new EventBackButtonIntent());
		}

		// J87, J88, J89: the gacha's Back ends the visit; at mode select the gem icon opens the deals, and the Shop tile opens the shop again.
		[Fact]
		public void TheShopOpensAgainAfterBackAndTheGemIconShowsTheDeals()
		{
			EnterShop();
			string output = game.Input("click Gotcha", "wait 30", "click ArborGachaManager/Canvas/back_button", "until [scene] mode_select", "wait 120", "click bar_icon(Clone)", "wait 150",
				"screen", "click data_entry_panel/back_button", "wait 60", "click Shop", "until [scene] shop", "wait 120", "screen",
				"click ArborGachaManager/Canvas/back_button", "wait 120");
			Assert.Contains("product_label: 600 Gems", output);
			// From the last shop entry on, the output covers only the second visit, where no deal
			// labels may appear.
			string again = output.Substring(output.LastIndexOf("[scene] shop"));
			Assert.Contains("Purchase premium currency to support the dev!", again);
			Assert.DoesNotContain("product_label", again);
		}

		// J88: three deals from the server's listing; confirm opens the payment page, which answers unpaid; the currency stays 0.
		[Fact]
		public void PurchaseOpensThePaymentPageAndStaysUnpaid()
		{
			SignInAsGuest();
			EnterShop();
			ArborCoroutine.ArborStartCoroutine(ArborPaymentsManager.Show());
			Assert.True(game.RunUntil(() => Shows("600 Gems")), game.Log);
			// The buttons deal_1 to deal_3 carry the prices in descending order.
			Assert.Equal(new[] { "$19.99", "$9.99", "$1.99" }, new[] { 1, 2, 3 }.Select(i => Under("ArborPaymentsManager", "deal_" + i + "_button").GetComponentInChildren<Text>().text));
			Assert.True(EventSystem.StandInClick(Under("ArborPaymentsManager", "deal_1_button")));
			Assert.True(Shows("1500 Gems"));
			// Only log lines written after confirm are searched.
			int mark = game.Log.Length;
			Assert.True(EventSystem.StandInClick(Under("ArborPaymentsManager", "confirm_purchase_button")));
			string opened = game.Log.Substring(mark).Split('\n').First(l => l.StartsWith("[OpenURL] "));
			Assert.Contains("https://payments.example/pay/index.html?user_id=" + ArborUserManager.GetUserID() + "&game_id=esc&price_id=price_esc_gems_1500", opened);
			Assert.Contains("[analytics] iap_transaction", game.Log.Substring(mark));
			using (var http = new HttpClient())
				Assert.Contains("unpaid", http.GetStringAsync(Settings.MapUrl(opened.Substring("[OpenURL] ".Length).Trim())).Result);
			// 240 frames give any payment time to arrive before the currency is checked to still
			// be 0.
			game.RunUntil(() => false, 240);
			Assert.Equal(0, RefreshedCurrency());
			EventSystem.StandInClick(Under("ArborPaymentsManager", "back_button"));
		}

		// J89 and the unpaid rule: a pull without premium currency is refused (no cards, no vortex); with currency set by the test it adds cards and plays the vortex.
		[Fact]
		public void GachaPullIsRefusedUnpaidAndAddsCardsWhenPaid()
		{
			SignInAsGuest();
			EnterShop();
			// The currency is set to 0 first, so a balance left by an earlier test cannot pay for
			// the pull.
			SetPremiumCurrency(0);
			int mark = game.Log.Length;
			Assert.True(EventSystem.StandInClick(Under("ArborGachaManager", "confirm_purchase_button")));
			// The refusal shows up as a request failure in the log.
			Assert.True(game.RunUntil(() => game.Log.Substring(mark).Contains("CalmeTec Request Failure")), game.Log);
			game.RunUntil(() => false, 60);
			Assert.Null(GameObject.Find("gacha_spend_icon"));
			Assert.Empty(ArborUserManager.GetCardsForCharacter(5));

			SetPremiumCurrency(100);
			Assert.True(EventSystem.StandInClick(Under("ArborGachaManager", "confirm_purchase_button")));
			Assert.True(game.RunUntil(() => GameObject.Find("gacha_spend_icon") != null));
			Assert.True(game.RunUntil(() => GameObject.Find("gacha_card") != null, 1200));
			// The 100 set for the pull is fully spent, and 8 cards are added for character 5.
			Assert.Equal(0, RefreshedCurrency());
			Assert.Equal(8, ArborUserManager.GetCardsForCharacter(5).Count);
		}
	}
}
