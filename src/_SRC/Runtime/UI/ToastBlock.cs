/*
 * Shows a toast that slides in, stays while a condition holds, then slides out and destroys
 * itself. CreateWithCondition instantiates the prefab under the toast canvas and fills its text
 * and icon. SetDesiredY then starts Proceed, which runs the enter, hold and exit phases. An
 * optional string generator rewrites the text every frame during the hold phase.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ToastBlock : MonoBehaviour
{

    public static void CreateTemporal(string message, float desired_y, float duration_sec, string desired_canvas = "Canvas") {
    }
    
    public static void CreateWithCondition(string message, float desired_y, DelegateBoolStringParam condition, Sprite icon, DelegateStringNoParam string_generator = null) {
        var toast_rt = ToastCanvas.GetRT();
        var toast_go = Instantiate(PrefabBank.GetPrefab("toast_block"));
        toast_go.transform.SetParent(toast_rt, false);
        // The message is padded with two spaces on each side.
        toast_go.transform.Find("message_block").Find("Text").GetComponent<Text>().text = $"  {message}  ";
        toast_go.transform.Find("message_block").Find("Text").GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
        toast_go.GetComponent<ToastBlock>().SetDesiredY(desired_y, condition, string_generator);
        // The cached Text is set after the coroutine has started. Proceed does not read it until
        // the hold phase, and looks it up itself if it is still null.
        toast_go.GetComponent<ToastBlock>().t = toast_go.transform.Find("message_block").Find("Text").GetComponent<Text>();
        toast_go.transform.Find("message_block").Find("Text").Find("character_icon").GetComponent<Image>().sprite = icon;
    }


    public AnimationCurve ease_in;
    public AnimationCurve ease_out;
    private float desired_y;
    private RectTransform rt;
    private CanvasGroup cg;
    private Text t;

    /// <summary>
    /// Starts the coroutine itself, so the toast's GameObject must be active when this is called.
    /// </summary>
    public void SetDesiredY(float y, DelegateBoolStringParam condition, DelegateStringNoParam string_generator = null) {
        desired_y = y;
        rt = GetComponent<RectTransform>();
        cg = GetComponent<CanvasGroup>();
        StartCoroutine(Proceed(condition, string_generator));
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private IEnumerator Proceed(DelegateBoolStringParam condition, DelegateStringNoParam string_generator = null)
    {
        float initial_time = Time.time;
        float duration_sec = 0.5f;
        float progress = (Time.time-initial_time)/(duration_sec);
        Vector3 middle_pos = new Vector3(0.0f, desired_y, 0.0f);
        // When the character status canvas is visible, the resting spot moves 200 units to the
        // right.
        if (CharacterStatusCanvas.IsVisible()) {
            middle_pos = new Vector3(200.0f, desired_y, 0.0f);
        }
        // The toast enters from half a screen width left and a tenth of the screen height below
        // the resting spot, and leaves by the same amounts to the right and above. On a 1920x1080
        // screen it travels from (-960, y-108) to (960, y+108).
        float x = Screen.width*0.5f;
        float y = Screen.height*0.1f;
        Vector3 initial_pos = middle_pos+(Vector3.left*x)+(Vector3.down*y);
        Vector3 end_pos = middle_pos+(Vector3.right*x)+(Vector3.up*y);
        // A 0.5-second time-based entry. On the last frame, progress can go past 1, and
        // LerpUnclamped carries that and any curve overshoot through without clamping.
        while (progress<1f) {
            progress = (Time.time-initial_time)/(duration_sec);
            rt.anchoredPosition = Vector3.LerpUnclamped(initial_pos, middle_pos, ease_in.Evaluate(progress));
            cg.alpha = progress;
            yield return null;
        }

        // The condition is called with null every frame, and the toast stays while it returns
        // true.
        while (condition(null)) {
            if (string_generator!=null) {
                if (t==null) t = transform.Find("message_block").transform.Find("Text").GetComponent<Text>();
                t.text = $"  {string_generator()}  ";
            }
            yield return null;
        }

        initial_time = Time.time;
        progress = (Time.time-initial_time)/(duration_sec);
        // The exit uses a clamped Lerp so the toast stops at end_pos at most, while alpha fades
        // from 1 toward 0 over 0.5 seconds.
        while (progress<1f) {
            progress = (Time.time-initial_time)/(duration_sec);
            rt.anchoredPosition = Vector3.Lerp(middle_pos, end_pos, ease_out.Evaluate(progress));
            cg.alpha = 1f-progress;
            yield return null;
        }

        Destroy(gameObject);
    }

}
