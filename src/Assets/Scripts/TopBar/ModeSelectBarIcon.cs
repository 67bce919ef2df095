/*
 * Drives one mode-select top-bar icon: it gets its sprite, tooltip, click script and two badge
 * counters (quantity and notification) from a string dictionary whose Lua snippets are run through
 * ArborLuaManager. SetIconData stores that dictionary, wires the click and scene-loaded handlers
 * and calls Refresh. Refresh turns the Lua results into target counts and runs again on inventory
 * refresh events and scene loads. Update eases the shown numbers toward those targets every frame
 * and re-runs the notification script on staggered frames. DoIntro scales the icon up from zero,
 * with a delay set by its horizontal position.
 */
using System.Collections;
using System.Collections.Generic;
using Cutscene;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using Newtonsoft.Json;
using MoonSharp.Interpreter;

public class ModeSelectBarIcon : MonoBehaviour {
    private static int frames_per_bar_icon_update = 5;
    /// <summary>
    /// Static, so every icon shares it; Start hands each instance the next index for staggering its
    /// Lua polling.
    /// </summary>
    private static int bar_icons = 0;
    private Dictionary<string, string> _icon_data = new Dictionary<string, string>();
    Image notification_icon;
    Text notification_text;
    RectTransform notification_icon_rt;
    Subscription<EventInventoryRefreshed> sub_on_inventory_refreshed;

    /// <summary>
    /// Static cache of script ids, filled only through GetIconScriptID.
    /// </summary>
    static Dictionary<string,string> quantity_script_ids = new Dictionary<string,string>();
    Image quantity_icon;
    Text quantity_text;
    
    string lua_notification_quantity_caching_id = null;
    string lua_notification_quantity_text = null;
    int my_bar_icon_no = 0;
    /// <summary>
    /// -1 marks "no quantity result"; Update hides the quantity badge at or below -1.
    /// </summary>
    float actual_quantity_count = -1;
    float visible_quantity_count = 0;
    float visible_notification_count = 0;
    float actual_notification_count = 0;
    DynValue notification_quantity_result = null;
    public AnimationCurve intro_ease;
    void Start() {
        // Post-increment: the first icon to start gets 0 and the second gets 1.
        my_bar_icon_no = bar_icons++;
        notification_icon = transform.FindDescendentWithName("notification_icon").GetComponent<Image>();
        notification_text = transform.FindDescendentWithName("notification_text").GetComponent<Text>();

        quantity_icon = transform.FindDescendentWithName("quantity_icon").GetComponent<Image>();
        quantity_text = transform.FindDescendentWithName("quantity_text").GetComponent<Text>();
        SceneManager.activeSceneChanged += _OnSceneChanged;
        sub_on_inventory_refreshed = ArborEventBus.Subscribe<EventInventoryRefreshed>(_OnEventInventoryRefreshed);
        StartCoroutine(DoIntro());
        notification_quantity_result = ArborLuaManager.ExecuteLuaScript(lua_notification_quantity_text, lua_notification_quantity_caching_id);
    }
    void _OnEventInventoryRefreshed(EventInventoryRefreshed e) {
        Refresh();
    }
    /// <summary>
    /// Leaving mode_select stops the intro and every other coroutine on this icon; returning to it
    /// replays the intro.
    /// </summary>
    void _OnSceneChanged(Scene s, Scene a) {
        if (ArborSceneManagerLuaProxy.GetActiveSceneName() != "mode_select") {
            StopAllCoroutines();
        } else {        
            StartCoroutine(DoIntro());
        }
    }
    public void SetIconData(Dictionary<string,string> d) {
        _icon_data = d;
        if (_icon_data.ContainsKey("id")) {
            lua_notification_quantity_caching_id = "mode_select_bar_icon_notification_quantity_" + _icon_data["id"];
        }
        if (_icon_data.ContainsKey("notification_quantity_lua")) {
            lua_notification_quantity_text = _icon_data["notification_quantity_lua"];
        }
        Selectable s = gameObject.AddComponent<Selectable>();
        if (_icon_data.ContainsKey("description_text"))
            s.SetTooltip(_icon_data["description_text"]);

        GetComponent<Button>().onClick.AddListener(_OnClicked);
        // Uses the (Scene, LoadSceneMode) overload below, which only calls Refresh; OnDestroy
        // removes it.
        SceneManager.sceneLoaded += _OnSceneChanged;
        Refresh();
    }

    void _OnClicked() {
        AnalyticsEvent.Custom("bar_icon_clicked", new Dictionary<string, object> { 
            { "icon_name", _icon_data["id"] },
        });
        ArborLuaManager.ExecuteLuaScript(_icon_data["on_clicked_lua"], "mode_select_bar_icon_on_clicked_" + _icon_data["id"]);
    }
    /// <summary>
    /// Distinct signature from the activeSceneChanged handler, so the two events reach different
    /// code.
    /// </summary>
    void _OnSceneChanged(Scene a, LoadSceneMode __) {
        Refresh();
    }
    void OnDestroy() {
        ArborEventBus.Unsubscribe<EventInventoryRefreshed>(sub_on_inventory_refreshed);
        GetComponent<Button>().onClick.RemoveListener(_OnClicked);
        SceneManager.activeSceneChanged -= _OnSceneChanged;
        SceneManager.sceneLoaded -= _OnSceneChanged;
    }
    void Refresh() {
        // Nothing to show until SetIconData has supplied a non-empty dictionary.
        if (_icon_data == null || _icon_data.Count <= 0) {
            return;
        }
        notification_icon_rt = transform.FindDescendentWithName("notification_icon").GetComponent<RectTransform>();
        transform.GetComponent<Button>().image = transform.FindDescendentWithName("Image").GetComponent<Image>();
        transform.FindDescendentWithName("Image").GetComponent<Image>().sprite = ArborConfig.GetSprite(_icon_data["icon"], "top_bar_icons");
        // Without a quantity_lua entry the result is Nil, so the count becomes -1 and the quantity
        // badge stays hidden.
        DynValue quantity_lua_result = _icon_data.ContainsKey("quantity_lua") ? ArborLuaManager.ExecuteLuaScript(_icon_data["quantity_lua"], "mode_select_bar_icon_quantity_" + _icon_data["id"]) : DynValue.Nil;
        if (quantity_lua_result.IsNil()) {
            actual_quantity_count = -1;
        } else {
            actual_quantity_count = (float)quantity_lua_result.Number;
        }
        DynValue notification_quantity_lua_result = _icon_data.ContainsKey("notification_quantity_lua") ? ArborLuaManager.ExecuteLuaScript(_icon_data["notification_quantity_lua"], "mode_select_bar_icon_notification_quantity_" + _icon_data["id"]) : DynValue.Nil;
        // Nil, zero or negative results all collapse to 0, which hides the notification badge in
        // Update.
        if (notification_quantity_lua_result.IsNil() || notification_quantity_lua_result.Number <= 0) {
            actual_notification_count = 0;
        } else {
            actual_notification_count = (float)notification_quantity_lua_result.Number;
        }
    }

    /// <summary>
    /// Builds the id once per icon name and returns the cached string on later calls.
    /// </summary>
    string GetIconScriptID(string icon_name) {
        if (!quantity_script_ids.ContainsKey(icon_name)) {
            quantity_script_ids[icon_name] = "_script_notification_quantity_" + icon_name;
        }
        return quantity_script_ids[icon_name];
    }
    
    void Update() {
        // Retries the notification script each frame until it returns a value, because the pulse
        // check below needs one.
        if (notification_quantity_result == null) {
            notification_quantity_result = ArborLuaManager.ExecuteLuaScript(lua_notification_quantity_text, lua_notification_quantity_caching_id);
        }
        if (actual_notification_count <= 0) {
            notification_icon.gameObject.SetActive(false);
        } else {
            notification_icon.gameObject.SetActive(true);
            // Each frame closes 5% of the remaining gap, so the effect depends on frame rate.
            // Going from 0 to 10, the value is 0.5 and then 0.975, shown as 0 and then 1.
            visible_notification_count = Mathf.Lerp(visible_notification_count, actual_notification_count, 0.05f);
            notification_text.text = Mathf.RoundToInt(visible_notification_count).ToString();
        }
        if (actual_quantity_count <= -1) {
            quantity_icon.gameObject.SetActive(false);
        } else {
            quantity_icon.gameObject.SetActive(true);
            visible_quantity_count = Mathf.Lerp(visible_quantity_count, actual_quantity_count, 0.05f);
            quantity_text.text = Mathf.RoundToInt(visible_quantity_count).ToString();
        }
        if (notification_quantity_result != null) {
            if (notification_quantity_result.Number > 0) {
                // |sin(5t)| * 1.1 spans 0 to 1.1, so the badge pulses between 1x and 2.1x scale
                // about every 0.63 seconds.
                float scale = Mathf.Abs(Mathf.Sin(Time.time * 5)) * 1.1f;
                notification_icon_rt.localScale = Vector3.one * (1+scale);
            }
        }
        // Offsets the frame count by the icon index so that with 5 icons each one polls on a
        // different frame.
        if ((Time.frameCount + my_bar_icon_no) % frames_per_bar_icon_update != 0)
            return;
        if (_icon_data == null || !_icon_data.ContainsKey("notification_quantity_lua"))
            return;
        // Skips the notification script while the gameplay scene is current.
        if (SceneTransitionManager.GetCurrentSceneName() == "gameplay")
            return;
        notification_quantity_result = ArborLuaManager.ExecuteLuaScript(lua_notification_quantity_text, lua_notification_quantity_caching_id);
    }
    IEnumerator DoIntro() {
        transform.localScale = Vector3.zero;
        // Lets one frame pass at zero scale before the position is read.
        yield return null;
        // Icons further right wait less. With a screen width of 1000, x = 0 waits 0.75 s and x =
        // 500 waits 0.25 s.
        yield return new WaitForSeconds((Screen.width - GetComponent<RectTransform>().anchoredPosition.x)/Screen.width - 0.25f);
        
        float duration_sec = 0.5f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;
        // Progress can slightly pass 1 on the final pass, and LerpUnclamped follows any overshoot
        // in the curve.
        while (progress <= 1) {
            progress = (Time.time - initial_time) / duration_sec;
            transform.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, intro_ease.Evaluate(progress));
            yield return null;
        }
        // Snaps to exact full size after the curve's last sample.
        transform.localScale = Vector3.one;
    }
}
