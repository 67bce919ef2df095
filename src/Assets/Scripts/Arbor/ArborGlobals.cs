/*
 * Exposes lists of string, float and bool pairs edited in the Inspector as static lookups by key.
 * The first instance to wake copies its lists into static dictionaries and survives scene loads.
 * Any later instance destroys its own GameObject before copying anything, so only the first
 * instance's values are used.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArborGlobals : MonoBehaviour
{
    private static ArborGlobals instance;

    public List<StringStringPair> globals_string = new List<StringStringPair>();
    public List<StringFloatPair> globals_float = new List<StringFloatPair>();
    public List<StringBoolPair> globals_bool = new List<StringBoolPair>();

    /// <summary>
    /// Filled only by Initialize. A later pair with the same key overwrites an earlier one: pairs
    /// ("speed", 1) then ("speed", 2) leave 2.
    /// </summary>
    private static Dictionary<string, string> _globals_string = new Dictionary<string, string>();
    private static Dictionary<string, float> _globals_float = new Dictionary<string, float>();
    private static Dictionary<string, bool> _globals_bool = new Dictionary<string, bool>();

    /// <summary>
    /// Returns default_val when the key is absent, which is also the result for every key before
    /// any instance has run Awake.
    /// </summary>
    public static string GetString(string key, string default_val)
    {
        if (_globals_string.ContainsKey(key))
            return _globals_string[key];
        return default_val;
    }

    public static float GetFloat(string key, float default_val)
    {
        if (_globals_float.ContainsKey(key))
            return _globals_float[key];
        return default_val;
    }

    public static bool GetBool(string key, bool default_val)
    {
        if (_globals_bool.ContainsKey(key))
            return _globals_bool[key];
        return default_val;
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Keeps the surviving instance across scene loads, so its values are not reloaded when a
        // scene changes.
        ArborGameObject.DontDestroyOnLoad(gameObject);
        Initialize();
    }

    private void Initialize()
    {
        // Clearing first means Initialize replaces what an earlier instance loaded rather than
        // merging with it.
        _globals_string.Clear();
        _globals_float.Clear();
        _globals_bool.Clear();

        foreach (StringStringPair pair in globals_string)
            _globals_string[pair.a] = pair.b;
        foreach (StringFloatPair pair in globals_float)
            _globals_float[pair.a] = pair.b;
        foreach (StringBoolPair pair in globals_bool)
            _globals_bool[pair.a] = pair.b;
    }
}

[System.Serializable]
public class StringStringPair
{
    public string a;
    public string b;
}

[System.Serializable]
public class StringFloatPair
{
    public string a;
    public float b;
}

[System.Serializable]
public class StringBoolPair
{
    public string a;
    public bool b;
}
