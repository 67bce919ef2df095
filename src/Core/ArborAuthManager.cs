using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Sign-in state. The token and the guest credentials sit in PlayerPrefs and outlast a restart; a
/// stored empty string reads as absent.
/// </summary>
public static class ArborAuthManager
{
	const string jwt_pref_key = "_arbor_auth_jwt_";
	const string guest_email_pref_key = "_arbor_guest_email_";
	const string guest_password_pref_key = "_arbor_guest_password_";

	static bool sign_in_ui_visible;
	/// <summary>
	/// Kept only in memory, so a skip lasts until the game restarts.
	/// </summary>
	static bool skipped;
	/// <summary>
	/// True while one request waits for its answer; guest sign-ins and the periodic check do
	/// nothing meanwhile.
	/// </summary>
	static bool request_in_flight;

	/// <summary>
	/// The subscription starts when this class is first used, not at launch.
	/// </summary>
	static ArborAuthManager()
	{
		ArborEventBus.Subscribe<EventGuestAuthRequested>(_OnGuestAuthRequested);
	}

	public static bool IsVisible()
	{
		return sign_in_ui_visible;
	}

	public static bool IsAuthorized()
	{
		return GetAuthJWT() != null;
	}

	// Signed in, or the player chose to play without an account.
	public static bool IsAuthorizedOrSkipped()
	{
		return IsAuthorized() || skipped;
	}

	public static string GetAuthJWT()
	{
		string jwt = PlayerPrefs.GetString(jwt_pref_key, "");
		return jwt == "" ? null : jwt;
	}

	public static void ClearAuthJWT()
	{
		PlayerPrefs.DeleteKey(jwt_pref_key);
	}

	public static bool HasGuestCredentials()
	{
		return PlayerPrefs.GetString(guest_email_pref_key, "") != "";
	}

	// The account popup: sign in, create an account, play as a guest, or skip.
	public static void RequestAuth()
	{
		// Stops a second popup from opening; the Guest and Skip buttons and every answer to a
		// request sent from the popup clear it.
		if (sign_in_ui_visible)
			return;
		sign_in_ui_visible = true;
		ArborPopupManager.Create(new ArborPopupConfig {
			prompt = "Sign in to your CalmeTec account for cloud saves, or play as a guest.",
			input_fields = { "Email", "Password" },
			buttons = {
				new StringFunctionPair("Sign In", delegate {
					_Send(new CalmeTecAuthUserRequest(ArborNotificationPopup.GetPopupInputValue("Email"), ArborNotificationPopup.GetPopupInputValue("Password")), false, true);
				}),
				new StringFunctionPair("Create Account", delegate {
					_Send(new CalmeTecCreateUserRequest(ArborNotificationPopup.GetPopupInputValue("Email"), ArborNotificationPopup.GetPopupInputValue("Password")), false, true);
				}),
				new StringFunctionPair("Play As Guest", delegate {
					sign_in_ui_visible = false;
					_SignInAsGuest(true);
				}),
				new StringFunctionPair("Skip", delegate {
					sign_in_ui_visible = false;
					skipped = true;
				})
			}
		});
	}

	// Gives the signed-in guest account a real email and password.
	public static void RequestAccountCreation(string prompt)
	{
		ArborPopupManager.Create(new ArborPopupConfig {
			prompt = prompt,
			input_fields = { "Email", "Password" },
			buttons = {
				new StringFunctionPair("Create Account", delegate {
					_Send(new CalmeTecChangeUserCredentialsRequest(ArborNotificationPopup.GetPopupInputValue("Email"), ArborNotificationPopup.GetPopupInputValue("Password")), false, true);
				}),
				new StringFunctionPair("Later", null)
			}
		});
	}

	// LoadingManager asks every half second until signed in, when this device signed in before.
	static void _OnGuestAuthRequested(EventGuestAuthRequested e)
	{
		if (request_in_flight || skipped || IsAuthorized())
			return;
		if (!HasGuestCredentials() && ArborUserManager.DoesAccountExist())
		{
			// A registered account whose sign-in expired: the player has to sign in again (asked once no popup is on screen, else it is dropped as a repeat).
			if (!ArborNotificationPopup.IsPopupPresent())
				RequestAuth();
			return;
		}
		_SignInAsGuest(false);
	}

	// Signs in with the guest account kept on this device, or creates one with generated credentials.
	static void _SignInAsGuest(bool from_popup)
	{
		if (request_in_flight)
			return;
		if (!HasGuestCredentials())
		{
			// Format N gives 32 hex digits without dashes: the email takes the first 12 and the
			// password all 32.
			string guest_id = System.Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(guest_email_pref_key, "guest-" + guest_id.Substring(0, 12) + "@guest.calmetec.example");
			// Saved before the request, so a later attempt signs in with them instead of creating
			// another account, unless a 403 clears them.
			PlayerPrefs.SetString(guest_password_pref_key, guest_id);
			_Send(new CalmeTecCreateUserRequest(PlayerPrefs.GetString(guest_email_pref_key, ""), guest_id), true, from_popup);
			return;
		}
		_Send(new CalmeTecAuthUserRequest(PlayerPrefs.GetString(guest_email_pref_key, ""), PlayerPrefs.GetString(guest_password_pref_key, "")), true, from_popup);
	}

	static void _Send(CalmeTecHTTPRequest request, bool as_guest, bool from_popup)
	{
		request_in_flight = true;
		ArborWeb.RequestCalmeTec(request,
			delegate(string s, byte[] b)
			{
				request_in_flight = false;
				CalmeTecAuthUserResponse response = null;
				// A body that is not valid JSON leaves response null and is handled like an answer
				// without a token.
				try
				{
					response = JsonConvert.DeserializeObject<CalmeTecAuthUserResponse>(s);
				}
				catch (JsonException)
				{
				}
				if (response == null || string.IsNullOrEmpty(response.jwt))
				{
					ArborDebug.LogError("[ArborAuthManager] Sign-in answer without a token: " + s);
					if (from_popup)
						sign_in_ui_visible = false;
					return;
				}
				// Signing into a real account drops the guest credentials, so a later periodic
				// check never reuses them.
				if (!as_guest)
				{
					PlayerPrefs.DeleteKey(guest_email_pref_key);
					PlayerPrefs.DeleteKey(guest_password_pref_key);
				}
				PlayerPrefs.SetString(jwt_pref_key, response.jwt);
				sign_in_ui_visible = false;
				// Checked after that drop, so only guest sign-ins are marked.
				ArborDebug.Log("[ArborAuthManager] Signed in as [" + response.user_id + "]" + (HasGuestCredentials() ? " (guest)" : ""));
				ArborUserManager.SetIdentity(response.user_id, response.user_name, response.user_email);
			},
			delegate(string error, string msg, int code)
			{
				request_in_flight = false;
				ArborDebug.LogWarning("[ArborAuthManager] Sign-in failed [" + code + "] " + msg);
				if (as_guest && code == 403)
				{
					// The server no longer knows this device's guest account: the next sign-in makes a new one, or the player signs in.
					PlayerPrefs.DeleteKey(guest_email_pref_key);
					PlayerPrefs.DeleteKey(guest_password_pref_key);
				}
				if (from_popup)
				{
					// The popup comes back once the notice is closed (asked for while the old popup still closes, it would be dropped as a repeat).
					sign_in_ui_visible = false;
					ArborPopupManager.Create(new ArborPopupConfig {
						prompt = "Sign-in failed (" + code + "). Please try again.",
						buttons = { new StringFunctionPair("Continue", RequestAuth) }
					});
				}
			});
	}
}
