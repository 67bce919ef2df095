/*
 * Keeps one persistent toast canvas. Request shows a text, and Update fades the canvas in while
 * the last request is under one second old, then fades it out and disables the canvas. GetRT
 * exposes the canvas rect that ToastBlock parents its toasts under.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToastCanvas : MonoBehaviour
{
    private static ToastCanvas instance;
    private CanvasGroup cg;
    private Canvas canvas;
    /// <summary>
    /// Starts at -10 so nothing shows before the first request.
    /// </summary>
    private float timestamp = -10f;
    private Text t;
    private RectTransform rt;


    public static RectTransform GetRT() { return instance.rt; }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        ArborGameObject.DontDestroyOnLoad(gameObject);
        canvas = GetComponent<Canvas>();
        cg = transform.Find("fade").GetComponent<CanvasGroup>();
        t = cg.transform.Find("Text").GetComponent<Text>();
        rt = GetComponent<RectTransform>();
    }
    
    public static void Request(string s) {
        // Requests made before Awake, or with no Canvas component found, are ignored.
        if (instance==null || instance.canvas==null) return;
        instance.canvas.enabled = true;
        instance.timestamp = Time.time;
        instance.t.text = s;
    }

    void Update()
    {
        // default state
        float target_a = 0f;
        if (Time.time-timestamp<1f) {
            target_a = 1f;
        }
        // Alpha moves a fifth of the remaining gap each frame, and the canvas is disabled only
        // once alpha reaches 0. A new Request re-enables it.
        cg.alpha = Mathf.Lerp(cg.alpha, target_a, 0.2f);
        if (cg.alpha<=0f) {
            canvas.enabled = false;
        }
    }
}
