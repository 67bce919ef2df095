/*
 * Loads a static two-level table of background records on first use, keyed by background id and
 * then by datum name, and answers single-value lookups from it. Each lookup loads the table first
 * if needed. An unknown id or datum logs an error and returns null.
 */
using System.Collections.Generic;
public class GameplayBackground : UnityEngine.MonoBehaviour {
    private static Dictionary<string, Dictionary<string,string>> background_config_data = new Dictionary<string, Dictionary<string,string>>();

    /// <summary>
    /// Static, so every instance shares one table; it is set only after the parse returns, so a
    /// parse that throws is retried on the next lookup.
    /// </summary>
    private static bool _initialized = false;
    private static void InitializeConfig() {
        if(_initialized) { 
            return;
        }
        background_config_data = ArborConfig.ParseLargeDatabaseSTR("gameplay_backgrounds",100,500);
        _initialized = true;
    }
    public static string GetBackgroundDatum(string background_id, string datum) {
        InitializeConfig();
        if(!background_config_data.ContainsKey(background_id)) { 
            ArborDebug.LogError("[GameplayBackground.GetBackgroundDatum] background id [" + background_id + "] does not exist.");
            return null;
        }
        if(!background_config_data[background_id].ContainsKey(datum)) { 
            ArborDebug.LogError("[GameplayBackground.GetBackgroundDatum] background id [" + background_id + "] does not have datum [" + datum + "].");
            return null;
        }
        return background_config_data[background_id][datum];   
    }
}
