/*
 * Runs the character select screen. Once the config has refreshed, _Launch reads the characters
 * database, runs each character's Lua availability script, and spawns an item with an icon and a
 * stats or lock-reason tooltip. Available characters can also be clicked to show their background.
 * An EventCharacterWasSelected stores the chosen id and closes the bar, and the status canvas is
 * shown a frame later. The class also holds activation-code helpers: a popup loop, a parser for an
 * address-bar query string and a clear routine. The static members go through the single instance
 * that Awake sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectBar : MonoBehaviour
{

    /// <summary>
    /// Set by the latest Awake; Launch and ClearActivationCode use it without a null check.
    /// </summary>
    static CharacterSelectBar instance;

    public RectTransform content_rt;

    const string PLAYER_ACTIVATION_CODE_DISK_KEY = "_activation_code_";

    CanvasGroup cg;

    float velocity;

    RectTransform rt;

    bool should_progress;

    CanvasGroup character_bg_cg;

    /// <summary>
    /// Stays -1 until an available character is clicked.
    /// </summary>
    int hovered_character_id = -1;

    Subscription<EventCharacterWasSelected> char_selected_sub;

    bool should_close = false;
    float should_close_velocity = 0f;

    public static int GetHoveredCharacterID()
    {
        if (instance == null) return -1;
        return instance.hovered_character_id;
    }

    public static void Launch()
    {
        // Runs the build as a coroutine on the instance, so it needs an active instance.
        instance.StartCoroutine(instance._Launch());
    }

    public static void ClearActivationCode()
    {
        ArborPlayerPrefs.DeleteKey(PLAYER_ACTIVATION_CODE_DISK_KEY);

        // Also removes the spawned character items.
        foreach(Transform child in instance.content_rt)
        {
            Destroy(child.gameObject);
        }
    }

    IEnumerator PromptForActivationCode()
    {
        // The Submit button's lambda sets this flag, and the while loop below reads it.
        bool code_valid = false;

        string activation_code = "";

        ArborPopupConfig config = new ArborPopupConfig();
        config.prompt = "Welcome! Please enter your activation code below to begin playing! You should only need to do this once."  ;
        config.input_fields.Add("Activation code...");
        config.buttons.Add(new StringFunctionPair("Submit Code", () =>
        {
            activation_code = ArborNotificationPopup.GetPopupInputValue("Activation code...");

            string return_str = "";
            try
            {
                // A code is valid when the kv_customers lookup returns a non-blank string; an
                // exception counts as invalid.
                return_str = ArborConfig.DB(activation_code, "kv_customers");
            }
            catch(Exception e)
            {
                return_str = "";
            }


            if (return_str != null && return_str.Trim().Length > 0)
            {
                code_valid = true;
            }

            if(!code_valid)
            {
                ArborPopupManager.Create("Error : The code you provided (" + activation_code + ") is not valid. Please re-check your code and retry. If problems persist, reach out to support@gamestudio.example and we'll get things fixed.") ;
            }
                
        }));
        // Calls Create with the same config every frame until a submitted code passes, and only
        // then stores the code.
        while(!code_valid)
        {

            ArborPopupManager.Create(config);
            yield return null;
        }
            

        ArborPlayerPrefs.SetString(PLAYER_ACTIVATION_CODE_DISK_KEY, activation_code);
    }

    void ApplyAddressBarCode(string address_bar_str)
    {
        // Example: for "x?ab", the last '?' is at index 1, so the code is Substring(2, 2) = "ab".
        // A missing or trailing '?' returns early.
        int last_index_of_question_mark = address_bar_str.LastIndexOf('?');
        if (last_index_of_question_mark == -1)
        {
            return;
        }

        // if it's in the url but is the very last character, don't worry about it
        if (last_index_of_question_mark >= address_bar_str.Length - 1)
        {
            return;
        }


        string code = address_bar_str.Substring(last_index_of_question_mark + 1, address_bar_str.Length - last_index_of_question_mark - 1);

        // A code that fails or is not found leaves the stored key untouched, and nothing is
        // reported.
        try
        {
            string return_str = ArborConfig.DB(code, "kv_customers") ;
            if (return_str != null && return_str.Trim().Length > 0)
            {
                ArborPlayerPrefs.SetString(PLAYER_ACTIVATION_CODE_DISK_KEY, code );
            }
        }
        catch(Exception e)
        {

        }
    }

    IEnumerator _Launch()
    {
        yield return new WaitForEndOfFrame();

        cg.interactable = true;

        Dictionary<int, Dictionary<string, string>> characters_data = ArborConfig.ParseLargeDatabase("characters");

        int counter = 0;
        foreach (int char_id in characters_data.Keys)
        {
            Dictionary<string, string> data = characters_data[char_id];

            string lua_script = "";

            if (data.ContainsKey("is_character_available_lua_script")) lua_script = data["is_character_available_lua_script"];

            // A missing script key runs an empty script. A Boolean true marks the character
            // available, a non-blank string becomes the lock reason, and any other result keeps
            // "Not Unlocked".
            DynValue res = ArborLuaManager.ExecuteLuaScript(lua_script, "is_char_available_" + char_id, (Script s) =>
            {
                s.Globals["char_id"] = char_id;
            }) ;

            bool is_available = false;
            string reason_not_available = "Not Unlocked";

            if(res.Type == DataType.Boolean && res.Boolean)
            {
                is_available = true;
            }
            if(res.Type == DataType.String && res.String.Trim().Length > 0)
            {
                reason_not_available = res.String ;
            }

            GameObject new_inspector_item = GameObject.Instantiate(PrefabBank.GetPrefab("character_select_item"));
            new_inspector_item.transform.SetParent(content_rt, false);
            // The counter passes each item's position in database key order.
            new_inspector_item.transform.Find("icon").Find("icon").GetComponent<CharacterSelectItemButton>().Launch(char_id ,counter, is_available);

            string hp_bar_png = "";
            // When the key is missing, TryGetValue leaves hp_bar_png null, and the sprite lookup
            // still runs with that null.
            if (!data.TryGetValue("character_healthbar_face_png", out hp_bar_png))
            {
                ArborDebug.LogError("[CharacterSelectBar._Launch] Failed to get character select sprite (character_healthbar_face_png) for char id [" + char_id + "]");
            }
            new_inspector_item.transform.Find("icon").Find("icon").GetComponent<Image>().sprite = ArborConfig.GetSprite(hp_bar_png, "characters");

            if (is_available)
            {
                // Only available characters get this click listener; each lambda captures its own
                // iteration's data.
                new_inspector_item.transform.Find("icon").Find("icon").GetComponent<Button>().onClick.AddListener(() =>
                {
                    ShowCharacterBackground(data);
                });
            }

            LevelStatus ls = Character.GetLevelForExp(Character.GetExpForChar(char_id));

            string tooltip_str = "???";

            if(is_available)
            {
                // Available characters must have a "unit_id", and their stats come from that unit
                // type. Example tooltip: "Name Lv. 3" on one line, then "hp  100 atk 5 def 2 spd 1
                // cld 4".
                int char_unit_id = int.Parse(data["unit_id"], CultureInfo.InvariantCulture);
                string char_hp = Unit.GetDatumForUnitType(char_unit_id, "max_hp");
                string char_atk = Unit.GetDatumForUnitType(char_unit_id, "atk");
                string char_def = Unit.GetDatumForUnitType(char_unit_id, "def");
                string char_spd = Unit.GetDatumForUnitType(char_unit_id, "spd");
                string char_cld = Unit.GetDatumForUnitType(char_unit_id, "cld");
                tooltip_str = data["display_name"] + " Lv. " + ls.lvl + "\n" +
                    "hp  " + char_hp + " atk " + char_atk + " def " + char_def + " spd " + char_spd + " cld " + char_cld ;
            }
            else
            {
                tooltip_str = reason_not_available ;
            }
            
            new_inspector_item.AddComponent<Selectable>().SetTooltip(tooltip_str, 0.25f);



            counter += 1;
        }

        should_progress = true;
    }

    void Close()
    {
        if (cg == null) return;

        // Blocks further input on the bar before the close coroutine runs.
        cg.interactable = false;
        should_close = true;

        StartCoroutine(_Close()) ;
    }

    IEnumerator _Close()
    {
        // Shows the status canvas one frame after closing.
        yield return null;
        CharacterStatusCanvas.SetVisible(true);
    }

    void Awake()
    {
        instance = this;

        cg = GetComponent<CanvasGroup>();

        rt = GetComponent<RectTransform>();

        // Registration waits 0.1 s, so Launch first runs on a config refresh after that delay.
        StartCoroutine(_delayed_arborconfig_registration()) ;

        AudioClip character_select_vocal = ArborConfig.DBClip("vocal_character_select");
        if (character_select_vocal != null)
        {
            ArborAudioManager2.RequestVocal(character_select_vocal);
        }

        // The background canvas is found among the parent's descendants and starts fully
        // transparent.
        character_bg_cg = transform.parent.FindDescendentWithName("character_bg").GetComponent<CanvasGroup>();
        character_bg_cg.alpha = 0f ;
    }

    IEnumerator _delayed_arborconfig_registration()
    {
        yield return new WaitForSeconds(0.1f);
        ArborConfig.RegisterOnRefreshedCallback(Launch);
        char_selected_sub = ArborEventBus.Subscribe<EventCharacterWasSelected>(_OnCharacterSelected);
    }

    private void OnDestroy()
    {
        // Removes the refresh callback so that a later config refresh does not launch through this
        // destroyed instance.
        ArborConfig.UnRegisterOnRefreshedCallback(Launch);
    }

    void _OnCharacterSelected(EventCharacterWasSelected e)
    {
        // Unsubscribing before handling means only the first selection is acted on.
        ArborEventBus.Unsubscribe<EventCharacterWasSelected>(char_selected_sub);
        Character.SetSelectedCharacterID(e.character_id);
        ArborEventBus.Unsubscribe<EventCharacterWasSelected>(char_selected_sub);

        Close();
    }

    float gain = 1f;

    private void ShowCharacterBackground(Dictionary<string, string> _data)
    { 
        // The hovered id is set before the background check, so it updates even for characters
        // without a background. A missing "id" throws.
        hovered_character_id = int.Parse(_data["id"], CultureInfo.InvariantCulture);
        string sprite_key = null;
        // A missing or blank background returns early and leaves the previous background showing.
        if(_data.ContainsKey( "background" ) && _data["background"].Trim() != "" )
        { 
            sprite_key = _data["background"];
        }else return;

        character_bg_cg.alpha = 0.65f;
        character_bg_cg.GetComponent<Image>().sprite = ArborConfig.GetSprite(sprite_key, "characters");
    }
}
