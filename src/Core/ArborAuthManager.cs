using UnityEngine;

// Sign-in state: the CalmeTec token (JWT) of the signed-in player, kept between runs.
public static class ArborAuthManager
{
	const string jwt_pref_key = "_arbor_auth_jwt_";

	// Set while the sign-in UI is shown.
	static bool sign_in_ui_visible;

	public static bool IsVisible()
	{
		return sign_in_ui_visible;
	}

	public static bool IsAuthorized()
	{
		return GetAuthJWT() != null;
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
}
