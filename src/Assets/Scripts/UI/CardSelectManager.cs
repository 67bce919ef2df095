/*
 * Builds the loadout screen, where owned cards are listed by category and chosen into a fixed set
 * of slots. Each category button lists owned cards whose card type has that tag and that are not
 * already in a slot. Each listed card gets a card_view prefab with its data, a category-specific
 * icon and a tooltip. Clicking a listed card moves it into the first empty slot. Clicking a card
 * that is already in a slot removes it from selected_cards and reparents it according to the
 * current category. selected_cards is the state that both the listing and the click handler read,
 * and it decides what appears where.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class CardSelectManager : MonoBehaviour
{

    /// <summary>
    /// A slot counts as open when it has no children, and slots fill in list order.
    /// </summary>
    public List<RectTransform> selected_spots= new List<RectTransform>();

    /// <summary>
    /// Maps each chosen card to the view that now sits in its slot; its keys are excluded from
    /// every category listing.
    /// </summary>
    Dictionary<CardInfo, RectTransform> selected_cards = new Dictionary<CardInfo, RectTransform>() ;

    public RectTransform scrollview_content_rt;

    /// <summary>
    /// Remembers the category shown last, so a card taken out of a slot goes back to the list only
    /// if it belongs to that category.
    /// </summary>
    string selected_category = "";

    public Button tower_button;
    public Button allies_button;
    public Button items_button;

    void Start()
    {
        tower_button.onClick.AddListener(() => SpawnAvailableCards("towers"));
        allies_button.onClick.AddListener(() => SpawnAvailableCards("units"));
        items_button.onClick.AddListener(() => SpawnAvailableCards("items"));

        // The counts are computed once, when nothing is selected yet, so they cover every owned
        // card with the tag and are not updated afterwards.
        tower_button.transform.FindDescendentWithName("Text").GetComponent<Text>().text = "Towers (" + GetOwnedCardsWithTag("towers").Count + ")";
        allies_button.transform.FindDescendentWithName("Text").GetComponent<Text>().text = "Allies (" + GetOwnedCardsWithTag("units").Count + ")";
        items_button.transform.FindDescendentWithName("Text").GetComponent<Text>().text = "Items (" + GetOwnedCardsWithTag("items").Count + ")";

        tower_button.Select();
        SpawnAvailableCards("towers");
    }

    List<CardInfo> GetOwnedCardsWithTag(string tag)
    {
        List<CardInfo> owned_cards = Character.GetOwnedCards();

        List<CardInfo> cards_for_category = new List<CardInfo>() ;
        foreach (CardInfo card in owned_cards)
        {
            // A card type with several tags appears under each matching category.
            if(!ArborCardManager.GetCardType(card.card_type_id).tags.Contains(tag))
            {
                continue;
            }

            if (selected_cards.ContainsKey(card)) { continue; }
            
            cards_for_category.Add(card);
        }

        return cards_for_category ;
    }

    void SpawnAvailableCards(string required_tag)
    {
        selected_category = required_tag;

        // Destroy is deferred to the end of the frame, so iterating the children while destroying
        // them is fine. Selected cards have been reparented into slots, so this loop never reaches
        // them.
        foreach (Transform child in scrollview_content_rt)
        {
            Destroy(child.gameObject);
        }
        
        foreach (CardInfo card_to_exhibit in GetOwnedCardsWithTag(required_tag))
        {
            CardType ct = ArborCardManager.GetCardType(card_to_exhibit.card_type_id);
            // The card type must have an "id" attribute, otherwise this throws; the id is parsed
            // as an int for the aesthetic lookups below.
            string entity_id = ct.attributes["id"];
            GameObject new_inspector_item = Instantiate(PrefabBank.GetPrefab("card_view"));
            new_inspector_item.GetComponent<CardButton>().SetData(ct.attributes);

            // This fallback icon is kept for unknown tags and whenever aesthetic data is missing.
            Sprite aesthetic_sprite = SpriteBank.GetSprite("default_error_image"); 
            if (required_tag == "towers")
            {
                Dictionary<string, string> aesthetic_data = Tower.GetTowerAestheticData(int.Parse(entity_id, CultureInfo.InvariantCulture));
                if (aesthetic_data != null)
                {
                    aesthetic_sprite = ArborConfig.GetSprite(aesthetic_data["standard"], "tower_aesthetics");

                }
                else
                {
                    ArborDebug.LogError("[CardSelectManager.SpawnAvailableCards] Failed to find aesthetic data for [" + entity_id + "] [" + card_to_exhibit.card_type_id + "]");
                }
            }
            else if (required_tag == "units")
            {
                Dictionary<string, string> aesthetic_data = Unit.GetAestheticPackForUnit(int.Parse(entity_id, CultureInfo.InvariantCulture));
                if (aesthetic_data != null)
                {
                    aesthetic_sprite = ArborConfig.GetSprite(aesthetic_data["standard"], "unit_gameplay_aesthetics");
                }
                else
                {
                    ArborDebug.LogError("[CardSelectManager.SpawnAvailableCards] Failed to find aesthetic data for [" + entity_id + "] [" + card_to_exhibit.card_type_id + "]");
                }
            }
            else if (required_tag == "items")
            {
                Dictionary<string, string> aesthetic_data = Item.GetAestheticData(int.Parse(entity_id, CultureInfo.InvariantCulture));
                if (aesthetic_data != null)
                {
                    aesthetic_sprite = ArborConfig.GetSprite(aesthetic_data["standard"], "item_aesthetics");
                }
                else
                {
                    ArborDebug.LogError("[CardSelectManager.SpawnAvailableCards] Failed to find aesthetic data for [" + entity_id + "] [" + card_to_exhibit.card_type_id + "]");
                }
            }
            new_inspector_item.GetComponent<CardButton>().SetAestheticData(aesthetic_sprite);


            string tooltip = "";
            if(ct.attributes.ContainsKey("display_name"))
            {
                tooltip += ct.attributes["display_name"] + "\n";
            }

            if (ct.attributes.ContainsKey("description"))
            {
                tooltip += ct.attributes["description"];
            }

            // The tooltip is the display name on one line followed by the description; either part
            // is skipped if its attribute is absent.
            new_inspector_item.AddComponent<Selectable>().SetTooltip(tooltip, 0f);

            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            new_inspector_item.transform.SetParent(scrollview_content_rt, false);


            // Since C# 5 the foreach variable is fresh on each iteration, so each button's lambda
            // captures its own card.
            new_inspector_item.GetComponent<Button>().onClick.AddListener(() => _OnClickCard(card_to_exhibit, new_inspector_item.GetComponent<RectTransform>()));
        }
    }

    void _OnClickCard(CardInfo clicked_card, RectTransform card_rt)
    {
        if (!selected_cards.ContainsKey(clicked_card)) // if the card wasn't selected
        {
            RectTransform open_slot_rt = GetFirstOpenSelectedSlot();
            if (open_slot_rt == null) { return; } // if there isn't an open slot, nothing happens when clicked

            selected_cards.Add(clicked_card, card_rt);

            card_rt.SetParent(open_slot_rt, false);
            // Centred anchors together with the zero anchoredPosition set in MoveCardToSlot place
            // the card in the middle of its slot.
            card_rt.anchorMax = new Vector2(0.5f, 0.5f) ;
            card_rt.anchorMin = new Vector2(0.5f, 0.5f) ;
            StartCoroutine(MoveCardToSlot(card_rt, open_slot_rt));
        }
        else
        {
            selected_cards.Remove(clicked_card);

            // A card whose category is not currently listed has no list to return to, so it is
            // detached to the scene root instead.
            if (ArborCardManager.GetCardType(clicked_card.card_type_id).tags.Contains(selected_category) )
            {
                card_rt.SetParent(scrollview_content_rt);
            }
            else
            {
                card_rt.SetParent(null);
            }

        }

    }

    /// <summary>
    /// Snaps the card into place straight away and then waits for the end of the frame; there is no
    /// interpolation.
    /// </summary>
    IEnumerator MoveCardToSlot(RectTransform card_rt, RectTransform slot_rt)
    {
        card_rt.anchoredPosition = Vector2.zero ;

        yield return new WaitForEndOfFrame();
    }
    RectTransform GetFirstOpenSelectedSlot()
    {

        foreach (RectTransform rt in selected_spots)
        {
            if (rt.childCount <= 0)
            {
                return rt;
            }
        }


        return null;
    }

    private void Update()
    {
    }

}
