/*
 * Fills the scroll view's Content once, in Awake, with one button per row of the "other_games"
 * table, in reverse key order. It skips the row whose key matches the current project's shortcode
 * and any row whose availability_lua evaluates false. Each button gets the game's icon and
 * tooltip, has its quantity and notification badges hidden, and on click logs a custom analytics
 * event and opens the row's desktop_url.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
public class ModeSelectBottomScrollView : MonoBehaviour {
    RectTransform content_rt;

    public GameObject mode_select_bottom_bar_item_prefab;
    void Awake() {
        content_rt = transform.FindDescendentWithName("Content").GetComponent<RectTransform>();
        _Init();
    }
    void _Init() {
        Dictionary<string, Dictionary<string, string>> crosspromo_data = ArborConfig.ParseLargeDatabaseSTR("other_games", 100, 500);
        // Reverse comes from LINQ over the key collection, so the table is not modified.
        foreach (string game_id in crosspromo_data.Keys.Reverse()) {

            // Both sides are trimmed, so stray whitespace in the table still matches.
            if (game_id.Trim() == ArborConfig.GetCurrentProjectShortcode().Trim()) {
                continue;
            }
            Dictionary<string,string> other_game_data = crosspromo_data[game_id];
            string availability_lua = crosspromo_data[game_id]["availability_lua"];
            if (availability_lua != null && availability_lua.Trim() != "") {
                if (!ArborLuaManager.ExecuteLuaScript(availability_lua).Boolean)
                    continue;
            }
            GameObject new_item = GameObject.Instantiate(mode_select_bottom_bar_item_prefab, content_rt, false);
            // The button's image is pointed at the child Image that receives the sprite.
            new_item.transform.GetComponent<Button>().image = new_item.transform.FindDescendentWithName("Image").GetComponent<Image>();
            new_item.transform.FindDescendentWithName("Image").GetComponent<Image>().sprite = ArborConfig.GetSprite(other_game_data["game_icon_url"], "other_games");
            new_item.AddComponent<Selectable>().SetTooltip(other_game_data["description_text"]);
            new_item.transform.FindDescendentWithName("quantity_icon").gameObject.SetActive(false);
            new_item.transform.FindDescendentWithName("notification_icon").gameObject.SetActive(false);
            if (other_game_data.ContainsKey("game_icon_url")) {
                new_item.GetComponent<ArborButtonAesthetics>().default_image = ArborConfig.GetSprite(other_game_data["game_icon_url"], "other_games");
            }
            // The hovered sprite is optional; without the column the aesthetics component keeps
            // its prefab value.
            if (other_game_data.ContainsKey("game_icon_hovered_url")) {
                new_item.GetComponent<ArborButtonAesthetics>().hovered_image = ArborConfig.GetSprite(other_game_data["game_icon_hovered_url"], "other_games");
            }
            // The lambda captures this iteration's game_id and row, so each button opens its own
            // URL.
            new_item.GetComponent<Button>().onClick.AddListener(() => {
                AnalyticsEvent.Custom("bar_icon_clicked", new Dictionary<string, object> { 
                    { "icon_name", game_id },
                });
                Application.OpenURL(other_game_data["desktop_url"]);             
            });
        }
    }
}
