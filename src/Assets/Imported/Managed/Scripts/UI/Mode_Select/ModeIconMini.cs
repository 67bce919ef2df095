/*
 * Turns one mode-select database entry, chosen by mode_name, into a clickable icon: Start sets the
 * Image sprite from the entry's icon and hooks the Button so each click runs the entry's Lua,
 * labelled with mode_name.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModeIconMini : MonoBehaviour {

    public string mode_name; //linked to the key in the mode select db
	// Use this for initialization
	void Start () {

        Dictionary<string, Dictionary<string, string>> mode_db = ModeSelectController.GetModeData();

        Sprite icon_s = ArborConfig.GetSprite(mode_db[mode_name]["icon"], "mode_select");
        GetComponent<Image>().sprite = icon_s;

        string on_selected_lua = mode_db[mode_name]["on_selected_lua"];
        

       

        GetComponent<Button>().onClick.AddListener(() =>
        {
            _OnClick(on_selected_lua);
        }
        );

    }

    void _OnClick(string lua_code)
    {
        ArborLuaManager.ExecuteLuaScript(lua_code, "mode_mini_icon_" + mode_name);
    }


}
