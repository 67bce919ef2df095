/*
 * Kongregate utility calls that do no platform work. Sign-in and stat submission do nothing, and
 * the queries return fixed values, so callers see a logged-in guest.
 */
using UnityEngine.Scripting;
using UnityEngine;

public class ArborKongregateUtilities : MonoBehaviour
{
    public static void DoShowSignInBox()
    {
        
    }
    public static void DoSubmitStat(string _stat_name_str, float _stat_value_float)
    {
        
    }

    public static bool DoIsLoggedIn()
    {
        return true;
    }

    public static string DoGetUsername()
    {
        return "Guest";
    }

    public static string DoGetGameAuthToken()
    {
        return "???";
    }
}
