/*
 * Shows one tower card in the card bar and keeps it in step with what the player can afford.
 * SetData takes the card's attribute dictionary, picks the tower id and sight distance from it,
 * and starts a coroutine that fetches the tower cost one frame later. In the gameplay scene, each
 * frame eases a ratio of currency to cost, then uses it to fill and tint the background icon,
 * enable the button and slide the card down while it is unaffordable. Hovering draws a brief
 * visibility circle at the selected grid cell. A tower-creation event reloads the tower data and
 * so refreshes the cost; the subscription is removed on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardButton : MonoBehaviour
{
    Selectable selectable;

    Image background_icon_im;
    Button button;

    /// <summary>
    /// Empty until SetData runs; OnHover and the tower-creation handler do nothing while it is null
    /// or empty.
    /// </summary>
    string tower_id = "";

    RectTransform rt;

    Subscription<EventCreateTower> sub_create_tower;

    public Dictionary<string, string> card_data = new Dictionary<string, string>();

    /// <summary>
    /// Stays 0 until UpdateTowerCost sets it; GameplayUpdate swaps 0 for int.MaxValue so that the
    /// ratio stays near zero instead of dividing by zero.
    /// </summary>
    int use_cost;

    float sight_distance = 10f;

    /// <summary>
    /// Smoothed version of currency divided by cost, so fill and colour changes animate rather than
    /// jump.
    /// </summary>
    float exhibited_cost_ratio;

    void Start()
    {
        selectable = GetComponent<Selectable>();
        button = GetComponent<Button>();
        rt = GetComponent<RectTransform>();

        background_icon_im = transform.FindDescendentWithName("background_icon").GetComponent<Image>();

        sub_create_tower = ArborEventBus.Subscribe<EventCreateTower>(_OnEventCreateTower) ;

        string ship_pfp_k = Item.GetAestheticData(7)["standard"];
        transform.FindDescendentWithName("cost_icon").GetComponent<Image>().sprite = ArborConfig.GetSprite(ship_pfp_k, "item_aesthetics");
    }

    private void OnHover()
    {
        ArborDebug.Log("CARD HOVER");
        if(tower_id == null ||tower_id == "")
        {
            return;
        }

        ArborDebug.Log("CARD HOVER 2");

        Color color = new Color(1f, 1f, 1f, 0.7f);
        // The grid cell maps x to world x and y to world z, with the circle at height 0.5; OnHover
        // is called every frame while hovered, so the short lifetime lets the circle fade soon
        // after hover ends.
        Vector2Int grid_cell = TDSelectionManager.GetSeletedGridCell();
        VisibilityCircleManager.Create(new VisibilityScanRequest(
            new Vector3(grid_cell.x, 0.5f, grid_cell.y),
            sight_distance,
            color,
            _lifetime_sec: 0.25f,
            _change_ease_factor: 0.1f),
            gameObject.name);

    }

    private void _OnEventCreateTower(EventCreateTower e)
    {
        if (tower_id == null || tower_id == "")
        {
            return;
        }

        // Going through SetData restarts UpdateTowerCost, which refetches the cost for this tower
        // id.
        SetData(Tower.GetTowerData(int.Parse(tower_id, CultureInfo.InvariantCulture)));
    }
    IEnumerator UpdateTowerCost()
    {
        // Cards without a "cst" attribute show the current use_cost, which is 0 if it was never
        // fetched, and skip the lookup.
        if (!card_data.ContainsKey("cst"))
        {
            transform.FindDescendentWithName("cost_text").GetComponent<Text>().text = Mathf.CeilToInt(use_cost).ToString();
            yield break;
        }

        // The cost lookup is delayed by one frame after SetData.
        yield return null;
        use_cost = Tower.GetTowerCost(int.Parse(tower_id, CultureInfo.InvariantCulture));
        transform.FindDescendentWithName("cost_text").GetComponent<Text>().text = Mathf.CeilToInt(use_cost).ToString();
    }

    void Update()
    {
        if(SceneTransitionManager.GetCurrentSceneName() == "gameplay")
        {
            GameplayUpdate();

        }
        else
        {
            button.interactable = true;
            background_icon_im.color = Color.white;
            background_icon_im.fillAmount = 1f;
        }


    }

    void GameplayUpdate()
    {
        Vector3 desired_position = new Vector3(rt.anchoredPosition.x, -100f, 0f);


        Color original_icon_color = new Color(1, 0f / 255, 0f / 255, 0.25f);
        Color full_icon_color = new Color(1, 0.5f, 0.5f, 1f);

        if(use_cost == 0)
        {
            // Once a real cost arrives, UpdateTowerCost overwrites this placeholder.
            use_cost = int.MaxValue;
        }
        // Example: 50 currency and a cost of 100 give 0.5; starting from 0, each frame moves the
        // shown ratio 10% of the way, so 0.05, then 0.095, and so on toward 0.5. The easing is per
        // frame, so its speed depends on frame rate.
        float cost_ratio = (float)Item.GetPlayerCurrency() / use_cost;
        exhibited_cost_ratio = Mathf.Lerp(exhibited_cost_ratio, cost_ratio, 0.1f);

        // The button turns on only once the smoothed ratio reaches 1, which can be a few frames
        // after the player can actually afford the card.
        if (exhibited_cost_ratio >= 1f)
        {
            button.interactable = true;

            background_icon_im.color = Color.white;
            background_icon_im.fillAmount = 1f;
            button.enabled = true;
        }
        else
        {
            background_icon_im.color = Color.Lerp(original_icon_color, full_icon_color, exhibited_cost_ratio);

            button.interactable = false;
            background_icon_im.fillAmount = exhibited_cost_ratio;
            button.enabled = false;

            // An unaffordable card aims 25 units lower than the normal -100.
            desired_position = new Vector3(rt.anchoredPosition.x, -125f, 0f); ;
        }

        // Eases the card 10% of the way toward its target height each frame.
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desired_position, 0.1f);

        if (selectable != null)
        {

            if (selectable.AmIHovered())
            {
                OnHover();
            }
        }
    }

    public void SetData(Dictionary<string, string> _card_data)
    {
        if (_card_data == null)
        {
            return;
        }

        card_data = _card_data;

        if(card_data.ContainsKey("id"))
        {
            tower_id = card_data["id"];

        }
        else
        {
            // Cards without "id" must have "tower_id"; if both are missing, the indexer throws
            // KeyNotFoundException.
            tower_id = card_data["tower_id"];
        }
            

        if (card_data.ContainsKey("dst"))
        {
            // Parsed with the invariant culture so that "12.5" reads the same in every locale; a
            // malformed value throws FormatException.
            sight_distance = float.Parse(card_data["dst"], CultureInfo.InvariantCulture);
        }
        StartCoroutine(UpdateTowerCost());
    }

    public void SetAestheticData(Sprite icon)
    {
        if(icon == null)
        {
            return;
        }

        transform.FindDescendentWithName("icon").GetComponent<Image>().sprite = icon;
    }

    private void OnDestroy()
    {
        ArborEventBus.Unsubscribe<EventCreateTower>(sub_create_tower) ;
    }
}
