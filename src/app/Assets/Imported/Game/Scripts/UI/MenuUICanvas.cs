/*
 * Keeps a single menu canvas alive across scenes and, every frame, shows or hides its bars,
 * gradients and title icons based on the current scene name and gameplay state. Awake enforces one
 * instance, caches the child parts by name and sets the title sprites; Update then eases each part
 * toward a visible or hidden position. Each scene change also reads the mode-select colour
 * settings from the config.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuUICanvas : MonoBehaviour {

    static MenuUICanvas _instance;
    RectTransform top_bar_rt;
    RectTransform top_scrollbar_rt;
    RectTransform bottom_scroll_view;
    GameObject mode_select_title_icon;
    GameObject character_select_title_icon;
    GameObject back_icon;
    CanvasGroup cg_top_gradient, cg_bottom_gradient;

    Canvas canvas;
    private void Awake()
    {

        // Any later copy destroys itself and returns before caching anything, so only the first
        // instance runs.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        else
        {

            _instance = this;



            DontDestroyOnLoad(gameObject);

            canvas = GetComponent<Canvas>();


            top_bar_rt = transform.FindDescendentWithName("top_bar").GetComponent<RectTransform>();
            top_scrollbar_rt = transform.FindDescendentWithName("top_scroll_view").GetComponent<RectTransform>();
            bottom_scroll_view = transform.FindDescendentWithName("bottom_scroll_view").GetComponent<RectTransform>();
            cg_top_gradient = transform.FindDescendentWithName("top_gradient").GetComponent<CanvasGroup>();
            cg_bottom_gradient = transform.FindDescendentWithName("bottom_gradient").GetComponent<CanvasGroup>();

            mode_select_title_icon = transform.FindDescendentWithName("mode_select_title_icon").gameObject;
            character_select_title_icon = transform.FindDescendentWithName("character_select_title_icon").gameObject;

            mode_select_title_icon.GetComponent<Image>().sprite = ArborConfig.DBSprite("img_mode_select");
            character_select_title_icon.GetComponent<Image>().sprite = ArborConfig.DBSprite("img_character_select");

            // Only the kept instance subscribes, so the handler runs once per scene change.
            SceneManager.activeSceneChanged += _SceneChanged;
        }
    }

    void _SceneChanged(Scene a, Scene __)
    {
        string str_mode_select_numeric_normal_color_hex = ArborConfig.DB("str_mode_select_numeric_normal_color_hex");
        string str_mode_select_numeric_notice_color_hex = ArborConfig.DB("str_mode_select_numeric_notice_color_hex");
        string str_mode_select_numeric_font_color_hex = ArborConfig.DB("str_mode_select_numeric_font_color_hex");

        Color temp_c;

        // TryParseHtmlString returns false rather than throwing when the string does not parse.
        ColorUtility.TryParseHtmlString(str_mode_select_numeric_normal_color_hex, out temp_c);

    }

    void Update () {
        // During live gameplay the canvas is switched off, and the return skips all the layout
        // below, so the parts keep their last positions until the state changes.
        if(SceneTransitionManager.GetCurrentSceneName() == "gameplay" && GameplayManager.GetCurrentState() == GameplayState.GAMEPLAY)
        {
            canvas.enabled = false;
            return;
        }
        else
        {
            canvas.enabled = true;
        }


        // The camera is taken again from Camera.main whenever the reference is null, since the
        // canvas outlives scenes.
        if(canvas.worldCamera == null)
        {
            canvas.worldCamera = Camera.main;
        }



            Vector3 full_top_pos = Vector3.zero;
        Vector3 full_bottom_pos = Vector3.zero;
        Vector3 full_view_bottom_pos = new Vector3(20f, 20f);

        // Outside mode select, or while its selection animation plays, the bottom view drops by
        // half the screen height; on a 1080-pixel screen that is y = -540.
        if(SceneTransitionManager.GetCurrentSceneName() != "mode_select" || ModeSelectController.DoingModeSelectedAnimation())
        {
            full_view_bottom_pos = Vector3.down * Screen.height * 0.5f;
            mode_select_title_icon.SetActive(false); 

        }
        else
        {
            mode_select_title_icon.SetActive(true);
        }

        if(SceneTransitionManager.GetCurrentSceneName() != "character_select")
        {
            character_select_title_icon.SetActive(false);
        }
        else
        {
            character_select_title_icon.SetActive(true);
        }

        // && binds tighter than ||, so the parts hide when the scene is none of the four menu
        // scenes and the state is not BASE, or whenever the mode-selected animation plays.
        if (SceneTransitionManager.GetCurrentSceneName() != "mode_select" && SceneTransitionManager.GetCurrentSceneName() != "character_select" && SceneTransitionManager.GetCurrentSceneName() != "lab_stageselect" &&
            SceneTransitionManager.GetCurrentSceneName() != "shop" && GameplayManager.GetCurrentState() != GameplayState.BASE || ModeSelectController.DoingModeSelectedAnimation())
        {
            cg_top_gradient.alpha = Mathf.Lerp(cg_top_gradient.alpha, 0f, 0.1f);
            cg_bottom_gradient.alpha = Mathf.Lerp(cg_bottom_gradient.alpha, 0f, 0.1f);

            // The hidden targets move each bar up by that bar's height; the visible targets stay
            // at zero.
            full_top_pos = Vector3.up * top_bar_rt.sizeDelta.y;
            full_bottom_pos = Vector3.up * top_scrollbar_rt.sizeDelta.y;
        }
        else
        {
            cg_top_gradient.alpha = Mathf.Lerp(cg_top_gradient.alpha, 1f, 0.1f);
            cg_bottom_gradient.alpha = Mathf.Lerp(cg_bottom_gradient.alpha, 1f, 0.1f);
        }

        // Each lerp covers 10% of the remaining distance per frame, so after 10 frames about 65%
        // of the gap is closed, and the speed depends on the frame rate.
        top_bar_rt.anchoredPosition = Vector3.Lerp(top_bar_rt.anchoredPosition, full_top_pos, 0.1f);
        top_scrollbar_rt.anchoredPosition = Vector3.Lerp(top_scrollbar_rt.anchoredPosition, full_bottom_pos, 0.1f);
        bottom_scroll_view.anchoredPosition = Vector3.Lerp(bottom_scroll_view.anchoredPosition, full_view_bottom_pos, 0.1f);
	}
}
