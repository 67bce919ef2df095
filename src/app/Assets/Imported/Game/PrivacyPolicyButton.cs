/*
 * Asks Unity Analytics for the privacy policy URL, then opens it or logs the error.
 */
using UnityEngine;

public static class PrivacyPolicyButton
{
	public static void VisitPrivacyPolicy()
	{
		UnityEngine.Analytics.DataPrivacy.FetchPrivacyUrl(
			(string url) => Application.OpenURL(url),
			(string error) => ArborDebug.LogWarning("[PrivacyPolicyButton] Failed to fetch the privacy policy address [" + error + "]"));
	}
}
