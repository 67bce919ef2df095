/*
 * Builds icons from the table named by sheet_name, in key order or reversed, once in Awake. It
 * skips rows whose visibility_lua evaluates false. Each kept row's column dictionary is handed to
 * the spawned item's ModeSelectBarIcon.SetIconData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
public class ModeSelectScrollView : MonoBehaviour {
    RectTransform content_rt;

    public string sheet_name = "top_bar_icons";
    public bool reverse_list = false;
    public GameObject mode_select_bottom_bar_item_prefab;
    void Awake() {
        content_rt = transform.FindDescendentWithName("Content").GetComponent<RectTransform>();
        _Init();
    }
    void _Init() {
        Dictionary<string, Dictionary<string, string>> top_bar_data = ArborConfig.ParseLargeDatabaseSTR(sheet_name, 100, 500);
        // The keys are copied into a list so they can be reversed without touching the table.
        List<string> keys = new List<string>(top_bar_data.Keys);
        if (reverse_list) {
            keys.Reverse();
        }
        foreach (string icon_name in keys) {
            Dictionary<string,string> iter_data = top_bar_data[icon_name];
            string visibility_lua = iter_data["visibility_lua"];
            if (visibility_lua != null && visibility_lua != "") {
                MoonSharp.Interpreter.DynValue visibility_result = ArborLuaManager.ExecuteLuaScript(visibility_lua, "availability_lua_" + icon_name);

                // A null result counts as visible; only an explicit false hides the icon.
                if (visibility_result != null && !visibility_result.Boolean) {
                    continue;
                }
            }
            GameObject new_item = GameObject.Instantiate(mode_select_bottom_bar_item_prefab, content_rt, false);
            new_item.GetComponent<ModeSelectBarIcon>().SetIconData(iter_data);
        }
    }
}
