/*
 * Runs a premium-currency shop panel as one persistent instance. Awake wires three deal buttons
 * plus confirm and back, and registers for config refreshes, which reload currency names and icon
 * and fetch the catalogue into the static current_inventory_data. Show is a coroutine that
 * refetches, waits for the fetch, and gives a notice if nothing came back. Otherwise it slides the
 * panel in, waits until waiting_for_user is cleared, then slides it out. Confirm opens a payment
 * page in a browser tab; Update animates the spotlight and label and sets button interactability.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ArborJSON;
using System;
using System.Globalization;
using UnityEngine.UI;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Analytics;

public class ArborPaymentsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; the static members reach the panel through it, so Show needs Awake
    /// to have run.
    /// </summary>
    private static ArborPaymentsManager instance;

    public AnimationCurve data_entry_ease_in;
    public AnimationCurve data_entry_ease_out;

    private CanvasGroup root_cg;
    private RectTransform root_rt;
    /// <summary>
    /// Anchored positions of the panel: shown at the origin, hidden 20% of screen height below,
    /// using Screen.height read once when the class initializes.
    /// </summary>
    private static readonly Vector3 data_entry_panel_visible_position = Vector3.zero;
    private static readonly Vector3 data_entry_panel_hidden_position = Vector3.down * Screen.height * 0.2f;

    RectTransform spotlight_rt;

    Button deal_1_button;
    Button deal_2_button;
    Button deal_3_button;
    Button selected_deal;
    Button confirm_purchase_button;
    Button back_button;
    List<Button> product_buttons = new List<Button>();
    /// <summary>
    /// Filled by RefreshViews; the deal handlers, confirm and Show index into it and throw
    /// KeyNotFoundException for a button that got no product.
    /// </summary>
    Dictionary<Button, JSONNode> product_button_to_product_datum = new Dictionary<Button, JSONNode>();

    RectTransform product_label;
    /// <summary>
    /// Stops Show from running twice at once.
    /// </summary>
    bool visible;
    /// <summary>
    /// Show keeps the panel open while this is true; back and the post-purchase coroutine clear it.
    /// </summary>
    bool waiting_for_user;
    bool performing_purchase;
    /// <summary>
    /// Static so the catalogue callback can fill it even when no instance exists.
    /// </summary>
    static List<JSONNode> current_inventory_data = new List<JSONNode>();

    Sprite premium_currency_icon;

    string premium_currency_name_singular = "Premium Currency";
    string premium_currency_name_plural = "Premium Currency";

    void Awake()
    {
        // Singleton rule: a second copy destroys itself before wiring anything.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        ArborGameObject.DontDestroyOnLoad(gameObject);
        instance = this;

        // These lookups need the prefab to have children with exactly these names.
        root_cg = ArborExtensions.FindDescendentWithName(transform, "Canvas").GetComponent<CanvasGroup>();
        root_rt = ArborExtensions.FindDescendentWithName(transform, "data_entry_panel").GetComponent<RectTransform>();

        spotlight_rt = ArborExtensions.FindDescendentWithName(transform, "spotlight").GetComponent<RectTransform>();

        deal_1_button = ArborExtensions.FindDescendentWithName(transform, "deal_1_button").GetComponent<Button>();
        deal_2_button = ArborExtensions.FindDescendentWithName(transform, "deal_2_button").GetComponent<Button>();
        deal_3_button = ArborExtensions.FindDescendentWithName(transform, "deal_3_button").GetComponent<Button>();

        // Deal 2 starts selected so the spotlight has a target before any click.
        selected_deal = deal_2_button;

        deal_1_button.onClick.AddListener(_OnClickDeal1);
        deal_2_button.onClick.AddListener(_OnClickDeal2);
        deal_3_button.onClick.AddListener(_OnClickDeal3);

        product_buttons.Add(deal_1_button);
        product_buttons.Add(deal_2_button);
        product_buttons.Add(deal_3_button);
        // After reversing, the list runs deal 3, deal 2, deal 1, so catalogue entry 0 is priced on
        // deal 3.
        product_buttons.Reverse();

        product_label = ArborExtensions.FindDescendentWithName(transform, "product_label").GetComponent<RectTransform>();

        confirm_purchase_button = ArborExtensions.FindDescendentWithName(transform, "confirm_purchase_button").GetComponent<Button>();
        confirm_purchase_button.onClick.AddListener(_OnClickConfirmPurchaseButton);

        back_button = ArborExtensions.FindDescendentWithName(transform, "back_button").GetComponent<Button>();
        back_button.onClick.AddListener(_OnClickBackButton);

        // Config refresh drives both the currency branding and a catalogue fetch.
        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    void _OnConfigRefreshed()
    {
        // Canonical source for this icon.  Sloppy, I know.
        premium_currency_icon = ArborConfig.DBSprite("img_premium_currency_icon");
        premium_currency_name_singular = ArborConfig.DB("premium_currency_name_singular");
        premium_currency_name_plural = ArborConfig.DB("premium_currency_name_plural");

        deal_1_button.GetComponent<Image>().sprite = premium_currency_icon;
        deal_2_button.GetComponent<Image>().sprite = premium_currency_icon;
        deal_3_button.GetComponent<Image>().sprite = premium_currency_icon;
        // The header reads as the singular name followed by Shop.
        ArborExtensions.FindDescendentWithName(transform, "header").GetComponent<Text>().text = premium_currency_name_singular + " Shop";

        RefreshProductListing();
    }

    public static bool IsShopOpen()
    {
        // The shop counts as open only when the last successful fetch gave at least one product.
        return current_inventory_data != null && current_inventory_data.Count > 0;
    }

    private static bool refreshing_product_listing = false;
    public static void RefreshProductListing()
    {
        // Cleared in both callbacks, so IsCatalogueRefreshFinished turns true after success or
        // failure.
        refreshing_product_listing = true;

        // Grab the data concerning the available list of products to buy for this game and store it in "current_inventory_data".
        ArborWeb.RequestCalmeTec(new CalmeTecStripeProductListingRequest(),
            delegate(string s, byte[] b) // Success.
            {
                refreshing_product_listing = false;
                // The list is replaced only on success, so a failed fetch keeps the previous
                // catalogue.
                current_inventory_data.Clear();
                foreach (KeyValuePair<string, JSONNode> kvp in JSON.Parse(s)["available_products"].AsArray)
                {
                    JSONNode datum = kvp;
                    current_inventory_data.Add(datum);
                }

                // Buttons are relabelled only if the panel exists.
                if (instance != null) { instance.RefreshViews(); }
            },
            delegate(string error_id, string error_msg, int http_response) // Failure.
            {
                refreshing_product_listing = false;
            }
        );
    }

    private void RefreshViews()
    {
        // A button unused by a shorter catalogue keeps its old price text but loses its mapping.
        product_button_to_product_datum.Clear();

        int product_button_index = 0;
        foreach (JSONNode current_inventory_datum in current_inventory_data)
        {
            // Entries past the third are dropped.
            if (product_button_index >= product_buttons.Count)
            {
                return; // We have more purchase-distinct deals than we can show.
            }

            Button product_button = product_buttons[product_button_index];

            // 1999 cents gives 19 dollars and remainder 99, shown as $19.99; 500 gives $5.00
            // through the two-digit format.
            int price_cents = int.Parse(current_inventory_datum["price_usa_cents"].Value, CultureInfo.InvariantCulture);
            int price_dollars = price_cents / 100;
            int price_remainder = price_cents - (price_dollars * 100);

            product_button.transform.Find("Text").GetComponent<Text>().text = "$" + price_dollars + "." + price_remainder.ToString("00", CultureInfo.InvariantCulture);
            product_button_to_product_datum[product_button] = current_inventory_datum;

            product_button_index++;
        }
    }

    private void _OnClickDeal1()
    {
        // The analytics item id is the product's price_id.
        AnalyticsEvent.StoreItemClick(StoreType.Premium, product_button_to_product_datum[deal_1_button]["price_id"]);

        selected_deal = deal_1_button;
        // The label reads the amount acquired, then the plural currency name.
        _RefreshProductLabel(product_button_to_product_datum[selected_deal]["premium_currency_acquired"] + " " + premium_currency_name_plural);
    }

    private void _OnClickDeal2()
    {
        AnalyticsEvent.StoreItemClick(StoreType.Premium, product_button_to_product_datum[deal_2_button]["price_id"]);

        selected_deal = deal_2_button;
        _RefreshProductLabel(product_button_to_product_datum[selected_deal]["premium_currency_acquired"] + " " + premium_currency_name_plural);
    }

    private void _OnClickDeal3()
    {
        AnalyticsEvent.StoreItemClick(StoreType.Premium, product_button_to_product_datum[deal_3_button]["price_id"]);

        selected_deal = deal_3_button;
        _RefreshProductLabel(product_button_to_product_datum[selected_deal]["premium_currency_acquired"] + " " + premium_currency_name_plural);
    }

    private void _RefreshProductLabel(string text)
    {
        // Pops the label to 1.5 times its size; _DoProductLabel eases it back to 1 each frame.
        product_label.localScale = Vector3.one * 1.5f;

        product_label.GetComponent<Text>().text = text;
    }

    private void _OnClickConfirmPurchaseButton()
    {
        // The asynch version of this was tricky to implement in C# with ".Result", so we'll open up a tab instead,
        // and reconcile the local account with the server account on the user's re-opening the game (or if the user presses the back button).

        if (performing_purchase)
        {
            return;
        }

        // Price data comes from the selected deal, so that button must have a mapping.
        string price_id = product_button_to_product_datum[selected_deal]["price_id"].Value;
        string price_usa_cents = product_button_to_product_datum[selected_deal]["price_usa_cents"].Value;

        // The query string carries user id, project shortcode, price id and user email.
        string encoded_parameters =
            "user_id=" + ArborUserManager.GetUserID() +
            "&game_id=" + ArborConfig.GetCurrentProjectShortcode() +
            "&price_id=" + price_id +
            "&user_email=" + ArborUserManager.GetUserEmail();

        string full_url = "https://payments.example/pay/index.html?" + encoded_parameters;

        // Record a transaction event to Unity's ad/analytics services.
        try
        {
            // The price is given in cents as parsed from the catalogue string; any exception here,
            // a bad number included, is logged and the tab still opens.
            AnalyticsEvent.IAPTransaction(SceneTransitionManager.GetCurrentSceneName(), float.Parse(price_usa_cents, CultureInfo.InvariantCulture), price_id);
            ArborWebGLUtilities.DoSendGoogleAdsConversion();
        }
        catch (Exception e)
        {
            ArborDebug.LogError("[ArborPaymentsManager._OnClickConfirmPurchaseButton] " + e.Message);
        }

        // The payment is completed outside the game; the coroutine below only waits a fixed time.
        ArborWebGLUtilities.DoOpenTab(full_url);
        StartCoroutine(_DoClickConfirmPurchaseButton());
    }

    IEnumerator _DoClickConfirmPurchaseButton()
    {
        // After 3 seconds Show sees waiting_for_user false and closes the panel, and the user
        // manager is told inventory may have changed.
        yield return new WaitForSeconds(3.0f);
        waiting_for_user = false;

        ArborUserManager.NotifyOfPossibleInventoryChange();
    }

    private void _OnClickBackButton()
    {
        if (performing_purchase)
        {
            return;
        }

        waiting_for_user = false;
    }

    /// <summary>
    /// Takes the text before _secret_ as the id, so abc_secret_xyz gives abc, and returns base plus
    /// id plus /confirm; without _secret_, IndexOf gives -1 and Substring throws.
    /// </summary>
    string GetPaymentsURL(string client_secret)
    {
        // Note that this secret is public (the client holds it) - thus is visible in Inspect Element.
        string base_url = "https://api.stripe.com/v1/payment_intents/";

        int id_index = client_secret.IndexOf("_secret_");
        string payment_id = client_secret.Substring(0, id_index);

        return base_url.Trim() + payment_id.Trim() + "/confirm";
    }

    void Update()
    {
        // Animations run first; the interactability below is set every frame from
        // performing_purchase.
        _DoSpotlightAnimation();
        _DoProductLabel();
        _DoTabUpdating();

        // While performing_purchase is true, every deal plus confirm and back are locked and their
        // text dimmed to 25% alpha.
        bool is_purchasable = !performing_purchase;
        if (!is_purchasable)
        {
            confirm_purchase_button.interactable = false;
            confirm_purchase_button.transform.Find("Text").GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
        }
        else
        {
            confirm_purchase_button.interactable = true;
            confirm_purchase_button.transform.Find("Text").GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        if (performing_purchase)
        {
            deal_1_button.interactable = false;
            deal_2_button.interactable = false;
            deal_3_button.interactable = false;
            back_button.interactable = false;
            confirm_purchase_button.interactable = false;
            back_button.transform.Find("Text").GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
        }
        else
        {
            deal_1_button.interactable = true;
            deal_2_button.interactable = true;
            deal_3_button.interactable = true;
            back_button.interactable = true;
            back_button.transform.Find("Text").GetComponent<Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }

    private void _DoSpotlightAnimation()
    {
        // The spotlight circles a point a quarter of the button height below its anchored
        // position, with radius 10% of its width, at -3 radians per second.
        Vector2 size = selected_deal.GetComponent<RectTransform>().sizeDelta;
        Vector3 base_pos = selected_deal.GetComponent<RectTransform>().anchoredPosition + (Vector2.down * size.y * 0.25f);

        float angle = Time.time * -3.0f;
        Vector3 target_pos = base_pos + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * size.x * 0.1f;
        // Moving a quarter of the way each frame makes it trail smoothly when the selection
        // changes.
        spotlight_rt.anchoredPosition = Vector3.Lerp(spotlight_rt.anchoredPosition, target_pos, 0.25f);
    }

    private void _DoProductLabel()
    {
        // Closes 10% of the gap to scale 1 per frame, so the speed follows frame rate.
        product_label.localScale = Vector3.Lerp(product_label.localScale, Vector3.one, 0.1f);
    }

    private void _DoTabUpdating()
    {
    }

    public static bool IsCatalogueRefreshFinished()
    {
        // Also true before any refresh has started.
        return !refreshing_product_listing;
    }

    public static IEnumerator Show()
    {
        // A second call while the panel is open ends at once.
        if (instance.visible) { yield break; }
        instance.visible = true;
        instance.waiting_for_user = true;

        AnalyticsEvent.StoreOpened(StoreType.Premium);

        // RefreshViews runs on the old data here; the success callback calls it again with the new
        // catalogue.
        RefreshProductListing();
        instance.RefreshViews();

        // Shows a waiting notice until either catalogue callback clears the flag.
        yield return ArborCoroutine.ArborStartCoroutineAlt(ArborUIManager.DoWaitingNotification("Refreshing Catalogue...", IsCatalogueRefreshFinished));

        // An empty catalogue shows a notice and resets both flags so Show can run again.
        if (!IsShopOpen())
        {
            yield return ArborCoroutine.ArborStartCoroutineAlt(ArborUIManager.DoSimpleNotification("Our apologies!\nThe shop is currently closed. Please come back later!"));
            instance.visible = false;
            instance.waiting_for_user = false;
            yield break;
        }

        // Do opening transition to make sure user sees the display.
        Vector3 initial_pos = instance.root_rt.anchoredPosition;
        float initial_alpha = instance.root_cg.alpha;
        instance.root_cg.blocksRaycasts = true;
        float initial_time = Time.time;
        float duration_sec = 0.25f;
        // Progress comes from Time.time, so the slide takes about 0.25 s at any frame rate; no
        // snap follows the opening, so the last evaluated frame is where the panel rests.
        float progress = (Time.time - initial_time) / duration_sec;
        while (progress < 1.0f)
        {
            progress = (Time.time - initial_time) / duration_sec;
            float ease_p = instance.data_entry_ease_in.Evaluate(progress);
            instance.root_rt.anchoredPosition = Vector3.LerpUnclamped(initial_pos, data_entry_panel_visible_position, ease_p);
            instance.root_cg.alpha = Mathf.LerpUnclamped(initial_alpha, 1.0f, ease_p);
            yield return null;
        }
        // Input is enabled only after the slide-in ends.
        instance.root_cg.interactable = true;

        yield return null;

        // Each opening resets the selection to deal 2 and relabels it.
        instance.selected_deal = instance.deal_2_button;
        instance._RefreshProductLabel(instance.product_button_to_product_datum[instance.selected_deal]["premium_currency_acquired"] + " " + instance.premium_currency_name_plural);

        // Held open until back or the post-purchase coroutine clears the flag.
        while (instance.waiting_for_user)
        {
            yield return null;
        }

        // Do closing transition (we could have different contextual things happen in the future based on what button they press).
        initial_pos = instance.root_rt.anchoredPosition;
        initial_alpha = instance.root_cg.alpha;
        initial_time = Time.time;
        duration_sec = 0.25f;
        progress = (Time.time - initial_time) / duration_sec;
        while (progress < 1.0f)
        {
            progress = (Time.time - initial_time) / duration_sec;
            float ease_p = instance.data_entry_ease_in.Evaluate(progress);
            instance.root_rt.anchoredPosition = Vector3.LerpUnclamped(initial_pos, data_entry_panel_hidden_position, ease_p);
            instance.root_cg.alpha = Mathf.LerpUnclamped(initial_alpha, 0.0f, ease_p);
            yield return null;
        }
        // Snaps to the exact hidden state, then turns off raycasts and input so the invisible
        // panel stops catching clicks.
        instance.root_rt.anchoredPosition = data_entry_panel_hidden_position;
        instance.root_cg.alpha = 0.0f;
        instance.root_cg.blocksRaycasts = false;
        instance.root_cg.interactable = false;

        // Cleared last so a new Show cannot start mid-close.
        instance.visible = false;
    }

    // Stripe's documentation on this:
    // https://stripe.com/docs/payments/quickstart-account-no-ui#special-cases
    private static string GenerateStripePaymentRequest(string name, string postal_code, string card_number, string card_security_code, string month, string year, string publishable_key, string client_secret)
    {
        // Which is basically x-www-form-urlencoded content.
        List<KeyValuePair<string, string>> key_value_pairs = new List<KeyValuePair<string, string>>();
        key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[type]", "card"));
        // Name and postal code are sent only when not null.
        if (name != null) { key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[billing_details][name]", name)); } // Optional
        if (postal_code != null) { key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[billing_details][address][postal_code]", postal_code)); } // Optional
        key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[card][number]", card_number));
        key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[card][cvc]", card_security_code));
        key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[card][exp_month]", month));
        key_value_pairs.Add(new KeyValuePair<string, string>("payment_method_data[card][exp_year]", year));
        key_value_pairs.Add(new KeyValuePair<string, string>("expected_payment_method_type", "card"));
        key_value_pairs.Add(new KeyValuePair<string, string>("use_stripe_sdk", "true"));
        key_value_pairs.Add(new KeyValuePair<string, string>("key", publishable_key));
        key_value_pairs.Add(new KeyValuePair<string, string>("client_secret", client_secret));

        string result = "";
        int i = 0;
        // Joins the pairs as key=value, each side escaped by Uri.EscapeDataString, so a value of A
        // B is sent as A%20B.
        foreach (KeyValuePair<string, string> key_value in key_value_pairs)
        {
            // Only the last pair has no trailing &.
            if (i < key_value_pairs.Count - 1)
            {
                result += Uri.EscapeDataString(key_value.Key) + "=" + Uri.EscapeDataString(key_value.Value) + "&";
            }
            else
            {
                result += Uri.EscapeDataString(key_value.Key) + "=" + Uri.EscapeDataString(key_value.Value);
            }
            i += 1;
        }

        return result;
    }
}
