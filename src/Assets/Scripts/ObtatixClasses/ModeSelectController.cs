/*
 * Builds the mode select screen from the "mode_select" config table and runs a chosen mode. Rows
 * whose availability Lua is empty or true become buttons under the mode_canvas scroll view's
 * Content. A click runs the row's on_clicked_lua, then a coroutine scatters the other icons with
 * physics, moves the chosen one to a target and publishes EventModeSelection. _SelectMode,
 * subscribed in Start, handles that event by running on_selected_lua and recording current_mode.
 * The static members rely on the instance that Start assigns, and Start clears the shared
 * mode_icons list each time it runs.
 */
using System.Collections;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ModeSelectController : MonoBehaviour {
    /// <summary>
    /// Assigned in Start and read by every static member; only DoingModeSelectedAnimation checks it
    /// for null.
    /// </summary>
    static ModeSelectController instance;

    public Sprite debug_mode_logo;
    
    [HideInInspector]
    public static string current_mode = "";
    /// <summary>
    /// Lazily filled cache of the parsed table, keyed by row name; see GetModeData.
    /// </summary>
    Dictionary<string, Dictionary<string,string>> _mode_data = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Set true when the selection animation starts; nothing in this class sets it back to false.
    /// </summary>
    bool mode_selected = false;
    public GameObject mode_icon_prefab;
    /// <summary>
    /// Static so the static coroutine can reach every spawned icon.
    /// </summary>
    static List<RectTransform> mode_icons = new List<RectTransform>();
    RectTransform mode_scrollview_rt;

    Subscription<EventModeSelection> sub;

    public AnimationCurve mode_button_clicked_ease;
    
    /// <summary>
    /// Returns false when no controller has started yet, otherwise whether a mode button has been
    /// clicked.
    /// </summary>
    public static bool DoingModeSelectedAnimation() {
        if (instance == null)
            return false;
        return instance.mode_selected;
    }

    void Start() {
        instance = this;
        mode_icons.Clear();

        mode_scrollview_rt = GameObject.Find("mode_canvas").transform.FindDescendentWithName("Content").GetComponent<RectTransform>();
        _InitModes();

#region new stuff
        Character.InitializeIfNecessary();
        // The static flag limits the analytics start event, the conversion call and the warning
        // prompt to the first time this screen starts while the flag stays true.
        if (!TitleManager.game_started_already) {
            AnalyticsEvent.GameStart();
            ArborWebGLUtilities.DoSendGoogleAdsConversion();
            
            TitleManager.WarningPrompt();
            
            TitleManager.game_started_already = true;
        }
        // The subscription handle is kept so OnDestroy can remove it.
        sub = ArborEventBus.Subscribe<EventModeSelection>(_SelectMode);
        ArborAudioManager2.RequestBGM("bgm_character_select", 1.5f, true);
        // The vocal is optional and is requested only when the lookup returns a clip.
        AudioClip cur_vocal = ArborConfig.DBClip("vocal_mode_select", "db_aud");
        if (cur_vocal != null) {
            ArborAudioManager2.RequestVocal(cur_vocal);
        }
#endregion
    }
    public static Dictionary<string, Dictionary<string, string>> GetModeData() {
        // An empty cache counts as unloaded, so an empty table is parsed again on every call.
        if (instance._mode_data == null || instance._mode_data.Count <= 0) {
            instance._mode_data = ArborConfig.ParseLargeDatabaseSTR("mode_select", 100, 500);
        }
        return instance._mode_data;
    }
    /// <summary>
    /// Each row must have availability_lua, id, display_name and description_text columns, because
    /// they are read with the indexer and a missing key throws.
    /// </summary>
    public static List<GameModeIcon> GetAvailableModes() {
        List<GameModeIcon> list = new List<GameModeIcon>();
        Dictionary<string, Dictionary<string,string>> mode_data = GetModeData();
        foreach(string name in mode_data.Keys) {

            string availability_lua = mode_data[name]["availability_lua"];
            // Rows with no script are always available; otherwise only a truthy Lua result keeps
            // the row.
            if (availability_lua != null && availability_lua != "") {
                DynValue result = ArborLuaManager.ExecuteLuaScript(availability_lua);
                if (!result.Boolean)
                    continue;
            }
            
            Dictionary<string,string> current_mode_data = mode_data[name];
            // This fallback sprite stays when the row has no icon column.
            Sprite icon_sprite = SpriteBank.GetSprite("default_error_image");
            if (current_mode_data.ContainsKey("icon")) {
                icon_sprite = ArborConfig.GetSprite(current_mode_data["icon"], "mode_select");
            }
            
            // The script is looked up again at click time through the captured table and row name.
            UnityEngine.Events.UnityAction callback = delegate {
                ArborLuaManager.ExecuteLuaScript(mode_data[name]["on_clicked_lua"]);
            };
            
            GameModeIcon gmi = new GameModeIcon(current_mode_data["id"], current_mode_data["display_name"], icon_sprite, callback, current_mode_data["description_text"]);
            list.Add(gmi);
        }
        return list;
    }
    void _InitModes() {
        List<GameModeIcon> _modes = GetAvailableModes();

        // Removes previously spawned children so a rebuild does not duplicate buttons.
        foreach(Transform c in mode_scrollview_rt) {
            GameObject.Destroy(c.gameObject);
        }
        int ind = 0;
        foreach(GameModeIcon gmi in _modes) {
            GameObject new_icon = GameObject.Instantiate(mode_icon_prefab);
            ColorBlock prev_colors = new_icon.GetComponent<Button>().colors;
            prev_colors.highlightedColor = new Color(0.75f, 0.75f, 0.75f, 1f);
            new_icon.GetComponent<Button>().colors = prev_colors;
            
            new_icon.transform.FindDescendentWithName("icon").GetComponent<Image>().sprite = gmi.game_mode_icon;
            // The row's Lua runs before the animation; the coroutine runs on this controller even
            // though it is static.
            new_icon.GetComponent<Button>().onClick.AddListener(delegate {
                if (gmi.click_callback != null)
                    gmi.click_callback();
                StartCoroutine(DoModeSelectionAnimation(new_icon.GetComponent<RectTransform>()));
            });
            new_icon.GetComponent<ModeSelectIcon>().SetIndex(ind, gmi.mode_id, gmi.mode_display_name);
            // Pointing targetGraphic at the icon image makes the grey highlight tint apply to the
            // icon rather than the root.
            new_icon.GetComponent<Button>().targetGraphic = new_icon.transform.FindDescendentWithName("icon").GetComponent<Image>();

            // Passing false keeps the prefab's local layout instead of its world position.
            new_icon.GetComponent<RectTransform>().SetParent(mode_scrollview_rt, false);
            mode_icons.Add(new_icon.GetComponent<RectTransform>());
            new_icon.transform.Find("mode_name").GetComponent<Text>().text = gmi.mode_display_name;
            new_icon.AddComponent<Selectable>().SetTooltip(gmi.description_text);
            ind++;
        }
    }

    /// <summary>
    /// Every icon is reparented to the canvas so it leaves the scroll view's layout, and its button
    /// is disabled so no second click registers. The others become non-kinematic Rigidbodies: a
    /// unit direction times 10 plus (0, 2) gives a launch speed between 8 and 12 with an upward
    /// bias, and the spin around z is chosen from -40 to 40.
    /// </summary>
    static IEnumerator DoModeSelectionAnimation(RectTransform mode_button_rt) {
        instance.mode_selected = true;

        string mode_name = mode_button_rt.GetComponent<ModeSelectIcon>().mode_name;
        string mode_id = mode_button_rt.GetComponent<ModeSelectIcon>().mode_id;
        RectTransform canvas_rt = GameObject.Find("mode_canvas").GetComponent<RectTransform>();
        foreach(RectTransform rt in mode_icons) {
            rt.GetComponent<Button>().enabled = false;
            rt.SetParent(canvas_rt);
            rt.GetComponent<ModeSelectIcon>().enabled = false;
            if (rt != mode_button_rt) {
                Rigidbody rb = rt.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.useGravity = true;
                rb.velocity = UnityEngine.Random.insideUnitCircle.normalized * 10 + Vector2.up * 2;
                rb.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(-40f, 40f));
            }
        }
        // Drawing last keeps the chosen button above the falling icons.
        mode_button_rt.SetAsLastSibling();
        GameObject.Destroy(mode_button_rt.GetComponent<Selectable>());
        float duration_sec = 0.5f;
        float initial_time = Time.time;
        // Starts at 0, so the loop always runs at least once.
        float progress = (Time.time - initial_time) / duration_sec;
        
        Vector3 initial_pos = mode_button_rt.anchoredPosition;
        Vector3 final_pos = new Vector3(canvas_rt.sizeDelta.x * 0.5f, canvas_rt.sizeDelta.y * -0.5f, 0);
        // Over 0.5 s the button eases to the target and grows to 1.5 times its size while the
        // others shrink to half; 0.25 s in, progress is 0.5. LerpUnclamped lets the curve
        // overshoot the target position, while Lerp clamps the scales.
        while (progress < 1) {
            progress = (Time.time - initial_time) / duration_sec;
            
            mode_button_rt.anchoredPosition = Vector3.LerpUnclamped(initial_pos, final_pos, instance.mode_button_clicked_ease.Evaluate(progress));
            mode_button_rt.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.5f, instance.mode_button_clicked_ease.Evaluate(progress));
            // A click during the motion publishes the selection at once and skips the remaining
            // motion and the wait.
            if (ArborInput.GetMouseButtonDown(0)) {
                ArborEventBus.Publish<EventModeSelection>(new EventModeSelection(mode_id));
                yield break;
            }
            foreach(RectTransform rt in mode_icons) {
                if (rt == mode_button_rt)
                    continue;
                rt.localScale = Vector3.Lerp(Vector3.one * 1, Vector3.one * 0.5f, instance.mode_button_clicked_ease.Evaluate(progress));
            }
            yield return null;
        }
        // The curve at the last frame's progress (at least 1) need not equal 1, so the position is
        // snapped.
        mode_button_rt.anchoredPosition = final_pos;
        // A one-second pause that a click can cut short, then the selection is published.
        yield return ArborCoroutine.ArborStartCoroutineAlt(ArborCoroutine.WaitForSecondsClickToSkip(1f), null, "");
        ArborEventBus.Publish<EventModeSelection>(new EventModeSelection(mode_id));
    }
    /// <summary>
    /// The event's mode_id comes from the row's "id" column but is used as a table key, so id must
    /// equal the row name or the lookup throws.
    /// </summary>
    void _SelectMode(EventModeSelection e) {
        if (e == null || e.mode_id == null || e.mode_id.Trim() == "")
            return;
        Dictionary<string, Dictionary<string, string>> mode_data = ModeSelectController.GetModeData();
        ArborDebug.Log("BOOOO [" + e.mode_id + "]");
        string on_selected_lua = mode_data[e.mode_id]["on_selected_lua"];
        // A blank script returns early, leaving current_mode unchanged.
        if (on_selected_lua == null || on_selected_lua.Trim() == "")
            return;
        ArborLuaManager.ExecuteLuaScript(on_selected_lua, "mode_select_lua_" + e.mode_id);
        current_mode = e.mode_id;
    }
    void OnDestroy() {
        // Removes the handler so the bus does not call into a destroyed controller.
        ArborEventBus.Unsubscribe<EventModeSelection>(sub);
    }
}
/// <summary>
/// Plain data for one mode button, filled by GetAvailableModes and read by _InitModes.
/// </summary>
public class GameModeIcon {
    public Sprite game_mode_icon;
    public UnityEngine.Events.UnityAction click_callback;
    public string mode_id;
    public string mode_display_name;
    public string description_text;

    public GameModeIcon(string _mode_id, string _mode_display_name, Sprite _icon, UnityEngine.Events.UnityAction _callback, string _description_text) {
        mode_id = _mode_id;
        mode_display_name = _mode_display_name;
        game_mode_icon = _icon;
        click_callback = _callback;
        description_text = _description_text;
    }
}
/// <summary>
/// Payload published when the selection animation ends and consumed by _SelectMode.
/// </summary>
public class EventModeSelection {
    public string mode_id;
    public EventModeSelection(string _mode_id) {
        mode_id = _mode_id;
    }
}
