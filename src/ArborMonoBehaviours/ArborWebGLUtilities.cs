using UnityEngine.Scripting;
using UnityEngine;

public class ArborWebGLUtilities : MonoBehaviour
{
    public static void DoAlert(string message)
    {
        ArborDebug.Log("[ALERT] " + message);
    }

    public static void DoOpenTab(string link)
    {
        Application.OpenURL(link);
    }

    // The page's ad-conversion tag; the page outside a WebGL build is only told what to run.
    public static void DoSendGoogleAdsConversion()
    {
        Application.ExternalEval("gtag('event', 'conversion');");
    }

    public static void DoSetUserID(string user_id)
    {
        Debug.Log("Setting user id yuyu [" + user_id + "]");
    }

    [Preserve]
    public static string DoGetUserID(string user_id)
    {
        return ArborUserManager.GetUserID();
    }
}
