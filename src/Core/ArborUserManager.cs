using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public static class ArborUserManager
{
	const string user_id_pref_key = "_arbor_user_id_";
	const string user_email_pref_key = "_arbor_user_email_";
	const string user_name_pref_key = "_arbor_user_name_";

	static UserInventory last_known_inventory;
	static bool inventory_request_in_flight;
	static bool inventory_request_pending;

	public static string GetUserID()
	{
		return PlayerPrefs.GetString(user_id_pref_key, "");
	}

	public static string GetUserName()
	{
		return PlayerPrefs.GetString(user_name_pref_key, "");
	}

	// A player who signed in on this device before.
	public static bool DoesAccountExist()
	{
		return GetUserID() != "";
	}

	// Signed in with the account the game made for this device, not with an email and password of their own.
	public static bool IsGuestAccount()
	{
		return ArborAuthManager.HasGuestCredentials() || !DoesAccountExist();
	}

	// The identity the server answered a sign-in with: kept, announced, and the inventory fetched for it.
	public static void SetIdentity(string user_id, string user_name, string user_email)
	{
		PlayerPrefs.SetString(user_id_pref_key, user_id);
		PlayerPrefs.SetString(user_name_pref_key, user_name ?? "");
		PlayerPrefs.SetString(user_email_pref_key, user_email ?? "");
		AnnounceIdentity();
	}

	// Once the signed-in identity is known (a sign-in now, or one kept from an earlier run at startup):
	// published for the cloud save sync, and the inventory fetched for it.
	public static void AnnounceIdentity()
	{
		if (!ArborAuthManager.IsAuthorized() || !DoesAccountExist())
			return;
		ArborEventBus.Publish(new EventPostUserIdentityEstablished());
		NotifyOfPossibleInventoryChange();
	}

	public static void ShowAccountCreationPromptIfNecessary(string prompt)
	{
		if (ArborAuthManager.IsAuthorized() && IsGuestAccount())
			ArborAuthManager.RequestAccountCreation(prompt);
	}

	// The cards the server holds for this character (empty before the first inventory).
	public static List<CardInfo> GetCardsForCharacter(int char_id)
	{
		List<CardInfo> cards = new List<CardInfo>();
		Deck deck;
		if (last_known_inventory != null && last_known_inventory.character_inventories.TryGetValue(char_id.ToString(), out deck))
			cards.AddRange(deck.deck.Values);
		return cards;
	}

	public static string GetUserEmail()
	{
		return PlayerPrefs.GetString(user_email_pref_key, "");
	}

	// Premium currency from the last inventory the server sent (0 before the first).
	public static int GetLastKnownPremiumCurrency()
	{
		return last_known_inventory == null ? 0 : last_known_inventory.premium_currency;
	}

	// Something may have changed the server-side inventory (a purchase, a gacha pull): ask for it again,
	// then publish EventInventoryRefreshed. Calls made while a request is out are folded into one more request.
	public static void NotifyOfPossibleInventoryChange()
	{
		if (inventory_request_in_flight)
		{
			inventory_request_pending = true;
			return;
		}
		inventory_request_in_flight = true;
		ArborWeb.RequestCalmeTec(new CalmeTecGetInventoryRequest(),
			delegate(string s, byte[] b)
			{
				CalmeTecGetInventoryResponse response = JsonConvert.DeserializeObject<CalmeTecGetInventoryResponse>(s);
				if (response != null && response.inventory != null)
				{
					last_known_inventory = response.inventory;
					if (!string.IsNullOrEmpty(response.pk) && response.pk != GetUserID())
					{
						PlayerPrefs.SetString(user_id_pref_key, response.pk);
					}
					ArborDebug.Log("[ArborUserManager] Inventory refreshed: premium currency [" + last_known_inventory.premium_currency + "], decks [" + last_known_inventory.character_inventories.Count + "]");
					ArborEventBus.Publish(new EventInventoryRefreshed());
				}
				_InventoryRequestDone();
			},
			delegate(string error, string msg, int code)
			{
				ArborDebug.LogWarning("[ArborUserManager] Inventory refresh failed [" + code + "] " + msg);
				_InventoryRequestDone();
			});
	}

	static void _InventoryRequestDone()
	{
		inventory_request_in_flight = false;
		if (inventory_request_pending)
		{
			inventory_request_pending = false;
			NotifyOfPossibleInventoryChange();
		}
	}
}
