/*
 * Runs the gacha screen that lives across scene loads and shows its canvas only while the "shop"
 * scene is active. The purchase button sends a pull request and polls each frame until a callback
 * reports back. A parsed response starts a vortex animation: spawned currency icons are pulled to
 * the centre, shrunk while the camera shakes, then burst outward as eight cube cards appear in a
 * row. A static flag blocks both buttons and a second animation while one runs. A run counter lets
 * only the latest animation destroy its icons after the 20 second wait.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ArborGachaManager : MonoBehaviour
{
    /// <summary>
    /// The first instance keeps this reference; any later copy destroys itself in Awake, so only
    /// one survives scene loads.
    /// </summary>
    private static ArborGachaManager instance;
    /// <summary>
    /// Static and shared; set by DoAnim from its start until the burst, not during the web request.
    /// </summary>
    private static bool operation_in_progress;

    public GameObject blackhole_icon_prefab;
    public List<Sprite> icons = new List<Sprite>();

    private CanvasGroup root_cg;
    private Button confirm_purchase_button;
    private Button back_button;
    private List<Rigidbody> gacha_spend_icons = new List<Rigidbody>();
    /// <summary>
    /// Incremented by each animation run; the delayed cleanup compares against it so an older run
    /// never removes a newer run's icons.
    /// </summary>
    private int anim_run_id;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        ArborGameObject.DontDestroyOnLoad(gameObject);

        root_cg = ArborExtensions.FindDescendentWithName(transform, "Canvas").GetComponent<CanvasGroup>();
        confirm_purchase_button = ArborExtensions.FindDescendentWithName(transform, "confirm_purchase_button").GetComponent<Button>();
        back_button = ArborExtensions.FindDescendentWithName(transform, "back_button").GetComponent<Button>();

        back_button.onClick.AddListener(_OnClickBackButton);
        confirm_purchase_button.onClick.AddListener(_OnClickPurchaseButton);
        SceneManager.activeSceneChanged += _OnSceneChange;

        // Starts hidden; _OnSceneChange shows the canvas again when the shop scene becomes active.
        _Disable();
    }

    private void _OnSceneChange(Scene previous, Scene next)
    {
        if (next.name == "shop")
        {
            root_cg.gameObject.SetActive(true);
            root_cg.interactable = true;
            root_cg.blocksRaycasts = true;
            root_cg.alpha = 1f;
            return;
        }
        _Disable();
    }

    private void _OnClickPurchaseButton()
    {
        if (operation_in_progress)
            return;
        StartCoroutine(_DoCloudGachaPull());
    }

    private IEnumerator _DoCloudGachaPull()
    {
        // Captured by both callbacks; the loop below polls this each frame until either callback
        // fires.
        bool download_finished = false;
        JObject new_card_data = null;

        ArborWeb.RequestCalmeTec(
            new CalmeTecGachaPullRequest(5),
            new DelegateVoidStringByteParam((string response, byte[] bytes) =>
            {
                new_card_data = JObject.Parse(response);
                ArborDebug.Log(new_card_data.ToString());
                download_finished = true;
                ArborUserManager.NotifyOfPossibleInventoryChange();
            }),
            new DelegateVoidStringStringIntParam((string error, string message, int code) =>
            {
                // The error path marks the request finished but leaves new_card_data null, so the
                // coroutine stops before any animation.
                download_finished = true;
            }));

        while (!download_finished)
            yield return null;
        if (new_card_data == null)
            yield break; // refused (no premium currency) or failed: no cards, no vortex

        // Leaves a single currency sprite, so CreateIcons spawns 1 * 10 = 10 icons.
        icons.Clear();
        Sprite currency_icon = ArborConfig.DBSprite("img_premium_currency_icon", "db_img");
        icons.Add(currency_icon);
        StartCoroutine(DoAnim(new_card_data));
    }

    private void _OnClickBackButton()
    {
        if (operation_in_progress)
            return;
        ArborEventBus.Publish(new EventBackButtonIntent());
        ArborSceneManagerLuaProxy.RequestFade("mode_select");
    }

    private void _Disable()
    {
        root_cg.gameObject.SetActive(false);
        root_cg.interactable = false;
        root_cg.blocksRaycasts = false;
        root_cg.alpha = 0f;
    }

    private IEnumerator DoAnim(JObject new_card_data)
    {
        if (operation_in_progress)
            yield break;
        operation_in_progress = true;
        // Captured so the cleanup after the 20 second wait can tell whether another run has
        // started since.
        int run_id = ++anim_run_id;

        foreach (Rigidbody icon in gacha_spend_icons)
        {
            if (icon != null)
                Destroy(icon.gameObject);
        }
        gacha_spend_icons.Clear();

        Vector3 origin = Vector3.zero;
        // Turned on for the icons' rigidbodies; only this run's final cleanup turns it off again.
        Physics.autoSimulation = true;
        // Runs alongside this loop, adding one body every 0.02 s, so the pull acts on a list that
        // is still growing.
        StartCoroutine(CreateIcons());

        // Pull the spawned icons towards the centre.
        float duration_sec = 4f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;
        while (progress < 1f)
        {
            progress = (Time.time - initial_time) / duration_sec;
            foreach (Rigidbody icon in gacha_spend_icons)
            {
                float pull_strength = 0.25f;
                // The pull grows with distance: an icon 10 units from the origin gains 2.5 units
                // per frame, then damping by 0.95 and the cap of 30 keep it from overshooting
                // wildly.
                Vector3 pull = (origin - icon.position) * pull_strength;
                icon.velocity += pull;
                icon.velocity *= 0.95f;
                if (icon.velocity.magnitude > 30f)
                    icon.velocity = icon.velocity.normalized * 30f;
            }
            yield return null;
        }

        // Collapse the icons while shaking the camera.
        duration_sec = 2f;
        initial_time = Time.time;
        progress = (Time.time - initial_time) / duration_sec;
        Vector3 initial_cam_pos = Camera.main.transform.position;
        while (progress < 1f)
        {
            progress = (Time.time - initial_time) / duration_sec;
            foreach (Rigidbody icon in gacha_spend_icons)
            {
                float pull_strength = 0.25f;
                Vector3 pull = (origin - icon.position) * pull_strength;
                icon.velocity += pull;
                // Heavier damping than the first phase settles the icons while their scale falls
                // from 1 to 0 over the 2 seconds.
                icon.velocity *= 0.6f;
                if (icon.velocity.magnitude > 30f)
                    icon.velocity = icon.velocity.normalized * 30f;
                icon.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, progress);
            }
            // The shake offset grows with progress up to 0.25 units; the starting position is
            // restored after the one second wait.
            Camera.main.transform.position = initial_cam_pos + Random.onUnitSphere * progress * 0.25f;
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        Camera.main.transform.position = initial_cam_pos;

        // Lay out the received cards in a row.
        float card_count = 8f;
        float card_spacing = 0.25f;
        for (int card_index = 0; card_index < card_count; card_index++)
        {
            // With 8 cards and 0.25 spacing, row_start is x = -5, so cards sit at -5, -3.75, and
            // so on up to 3.75.
            Vector3 row_start = Vector3.left * (1f + card_spacing) * card_count * 0.5f;
            GameObject card = GameObject.CreatePrimitive(PrimitiveType.Cube);
            card.name = "gacha_card";
            card.AddComponent<MeshFilter>();
            card.AddComponent<MeshRenderer>();
            card.transform.position = row_start + Vector3.right * (1f + card_spacing) * card_index;
        }

        // Burst the icons outwards.
        foreach (Rigidbody icon in gacha_spend_icons)
        {
            // Scale is reset because the collapse phase left every icon at zero size.
            icon.velocity = Random.onUnitSphere * 25f;
            icon.transform.localScale = Vector3.one;
        }

        // Cleared before the long wait, so both buttons work again while the burst icons are still
        // flying.
        operation_in_progress = false;
        ArborAudioManager2.RequestVocal("vocal_cardsacquired", "db_aud");

        yield return new WaitForSeconds(20f);
        // A newer run has taken over the icon list, so this run leaves cleanup to it.
        if (run_id != anim_run_id)
            yield break;

        foreach (Rigidbody icon in gacha_spend_icons)
        {
            if (icon != null)
                Destroy(icon.gameObject);
        }
        Physics.autoSimulation = false;
        yield return null;
    }

    private IEnumerator CreateIcons()
    {
        for (int i = 0; i < icons.Count * 10; i++)
        {
            Sprite sprite = icons[i % icons.Count];
            GameObject icon_object = Instantiate(blackhole_icon_prefab);
            icon_object.name = "gacha_spend_icon";

            // With one sprite the angle advances by 2π every 2.5 icons, so the 10 icons wind four
            // times around a circle of radius 10 in front of the camera.
            float angle = i / (icons.Count * 2.5f) * Mathf.PI * 2f;
            Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 10f;
            icon_object.transform.position = offset + Camera.main.transform.position + Camera.main.transform.forward;

            Rigidbody body = icon_object.GetComponent<Rigidbody>();
            GameObject holder = new GameObject();
            icon_object.transform.Find("view").GetComponent<SpriteRenderer>().sprite = sprite;
            holder.transform.localPosition = Vector3.zero;
            // A large random spin so each icon tumbles as it is drawn inward.
            body.angularVelocity = Random.onUnitSphere * 3000f;

            gacha_spend_icons.Add(body);
            // Staggers spawning, so 10 icons take about 0.2 seconds to appear.
            yield return new WaitForSeconds(0.02f);
        }
    }
}
