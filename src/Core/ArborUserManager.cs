using UnityEngine;

// The signed-in player's identity as the CalmeTec server reported it, kept between runs.
public static class ArborUserManager
{
	const string user_id_pref_key = "_arbor_user_id_";

	public static string GetUserID()
	{
		return PlayerPrefs.GetString(user_id_pref_key, "");
	}
}
