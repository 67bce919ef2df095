/*
 * Looks up per-stat configuration loaded lazily from ArborConfig's "stats" database into a static
 * dictionary keyed by stat id and then by column name. Every public accessor calls _Initialize
 * first. Until ArborConfig reports it is initialized, that call does nothing, so earlier calls get
 * empty or default results and the load is retried on the next call. Lookups of unknown stats or
 * columns log an error and return null, false or white. The color and icon accessors turn raw cell
 * strings into a Unity Color, or a sprite or text icon.
 */
using System;
using System.Collections.Generic;
using RSG;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using MoonSharp.Interpreter;

/// <summary>
/// Carries an icon as either a sprite or text. GetIconForStat sets at most one of the two fields
/// and leaves the other null.
/// </summary>
public class StatIconResult {
    public Sprite image_icon;
    public string text_icon;
}

public class Stat : MonoBehaviour
{
    /// <summary>
    /// Outer key is the stat id, inner key is the column header. It stays null until _Initialize
    /// runs while ArborConfig is ready.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _data;
    private static bool initialized = false;
    private static void _Initialize() {
        // Returning without setting initialized when config isn't ready lets a later call attempt
        // the parse again.
        if (initialized || !ArborConfig.IsInitialized()) {
            return;
        }
        _data = ArborConfig.ParseLargeDatabaseSTR("stats", headers_to_scan: 30, rows_to_scan: 50);
        initialized = true;
    }

    public static bool Exists(string stat_id) {
        _Initialize();
        if (_data == null) {
            return false;
        }
        return _data.ContainsKey(stat_id);
    }

    public static HashSet<string> GetAllStats() {
        _Initialize();
        HashSet<string> result = new HashSet<string>();
        if (_data == null) {
            return result;
        }
        foreach (string stat_id in _data.Keys) {
            result.Add(stat_id);
        }
        return result;
    }

    public static string GetDatumForStat(string stat, string datum) {
        _Initialize();
        if (_data == null) {
            return "";
        }
        // Callers must handle both empty and null: nothing loaded gives "", while an unknown stat
        // or column gives null.
        if (!_data.ContainsKey(stat)) {
            ArborDebug.LogError("[Stat.GetDatumForStat] Failed to find stat with id [" + stat + "]");
            return null;
        }
        if (!_data[stat].ContainsKey(datum)) {
            ArborDebug.LogError("[Stat.GetDatumForStat] Failed to find datum [" + datum + "] for stat with id [" + stat + "]");
            return null;
        }
        return _data[stat][datum];
    }

    public static bool HasDatumForStat(string stat, string datum) {
        _Initialize();
        if (_data == null) {
            return false;
        }
        if (!_data.ContainsKey(stat)) {
            ArborDebug.LogError("[Stat.GetDatumForStat] Failed to find stat with id [" + stat + "]");
            return false;
        }

        // A cell holding only whitespace counts as absent, so " " gives false.
        return _data[stat].ContainsKey(datum) && _data[stat][datum].Trim() != "";
    }

    public static Color GetColorForStat(string stat) {
        _Initialize();
        if (_data == null) {
            return Color.white;
        }
        if (!_data.ContainsKey(stat)) {
            ArborDebug.LogError("[Stat.GetColorForStat] Failed to find stat with id [" + stat + "]");
            return Color.white;
        }
        if (!_data[stat].ContainsKey("color_hex_string")) {
            ArborDebug.LogError("[Stat.GetColorForStat] Failed to find color_hex_string for stat with id [" + stat + "]");
            return Color.white;
        }

        Color result;

        string hex_string = _data[stat]["color_hex_string"];
        if (hex_string.Trim() == "") {
            return Color.white;
        }
        // A missing leading '#' is added, so "FF8800" is parsed as "#FF8800".
        if (hex_string.Length > 0 && hex_string[0] != '#') {
            hex_string = hex_string.Insert(0, "#");
        }

        if (!ColorUtility.TryParseHtmlString(hex_string, out result)) {
            ArborDebug.LogError("[Stat.GetColorForStat] Failed to parse color_hex_string of [" + hex_string + "] for stat with id [" + stat + "]");
            return Color.white;
        }

        return result;
    }


    public static StatIconResult GetIconForStat(string stat) {
        _Initialize();
        if (_data == null) {
            return null;
        }
        if (!_data.ContainsKey(stat)) {
            ArborDebug.LogError("[Stat.GetIconForStat] Failed to find stat with id [" + stat + "]");
            return null;
        }
        if (!_data[stat].ContainsKey("orb_center")) {
            ArborDebug.LogError("[Stat.GetIconForStat] Failed to find icon for stat with id [" + stat + "]");
            return null;
        }

        string icon = _data[stat]["orb_center"];
        if (icon == null || icon.Trim() == "") {
            ArborDebug.LogError("[Stat.GetIconForStat] Stat [" + stat + "] does not have an icon configured.");
            return null;
        }

        StatIconResult result = new StatIconResult();
        if (icon != null) {
            // Values starting with "https:" and longer than six characters are fetched as sprites.
            // Anything else is run as a Lua script whose name includes the stat id.
            if (icon.Length > 6 && icon.Substring(0,6) == "https:") {
                Sprite downloaded_sprite = ArborConfig.GetSprite(icon, "stats");
                result.image_icon = downloaded_sprite;
            } else if (icon.Trim() != "") {
                DynValue lua_result = ArborLuaManager.ExecuteLuaScript(icon, "get_orb_sprite_for_stat_" + stat, null);
                // A string result becomes a text icon and a userdata result is cast to Sprite. Any
                // other result type leaves both fields null, yet the object is still returned.
                if (lua_result.Type == DataType.String) {
                    result.text_icon = lua_result.String;
                } else if (lua_result.Type == DataType.UserData) {
                    Sprite sprite = (Sprite)lua_result.UserData.Object;
                    result.image_icon = sprite;
                }
            }
        }

        return result;
    }

    void Start() {
    }

    void Update() {
    }
}
