/*
 * Gives Lua a key-value store for mod data on top of ArborPlayerPrefs. Every method trims and
 * lower-cases the key and then prefixes it with "_mod_", which keeps these entries apart from keys
 * without that prefix. Reads pass null, 0 and 0.0 as the defaults.
 */
using UnityEngine;
using UnityEngine.Scripting;  
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class PlayerPrefsLuaProxy
{
    public static string GetString(string key)
    {
        // Example: " Score " and "SCORE" both become "_mod_score" and so share one entry; a null
        // key throws at Trim before the store is touched.
        key = key.Trim().ToLowerInvariant();
        return ArborPlayerPrefs.GetString("_mod_" + key, null);
    }
    
    public static int GetInt(string key)
    {
        key = key.Trim().ToLowerInvariant();
        return ArborPlayerPrefs.GetInt("_mod_" + key, 0);
    }

    public static float GetFloat(string key)
    {
        key = key.Trim().ToLowerInvariant();
        return ArborPlayerPrefs.GetFloat("_mod_" + key, 0.0f);
    }
    
    public static void SetString(string key, string val)
    {
        key = key.Trim().ToLowerInvariant();
        ArborPlayerPrefs.SetString("_mod_" + key, val);
    }

    public static void SetFloat(string key, float val)
    {
        key = key.Trim().ToLowerInvariant();
        ArborPlayerPrefs.SetFloat("_mod_" + key, val);
    }

    public static void SetInt(string key, int val)
    {
        key = key.Trim().ToLowerInvariant();
        ArborPlayerPrefs.SetInt("_mod_" + key, val);
    }

    public static bool HasKey(string key)
    {
        key = key.Trim().ToLowerInvariant();
        return ArborPlayerPrefs.HasKey("_mod_" + key);
    }
}
