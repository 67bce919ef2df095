using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// This manages an instance of a notification popup in the actual game.
///
/// It animates in, waits until the user picks an option, then animates out and destroys itself.
/// </summary>
public class ArborNotificationPopup : MonoBehaviour
{
    private static ArborNotificationPopup instance;
    public static ArborPopupConfig active_config;
    private CanvasGroup cg;
    public Text t;

    /// <summary>
    // Below the center of the screen, outside the bounds of the canvas.
    /// </summary>
    private Vector3 start_pos;

    /// <summary>
    // The center of the screen.
    /// </summary>
    private Vector3 middle_pos;

    /// <summary>
    // Above the center of the screen, outside the bounds of the canvas.
    /// </summary>
    private Vector3 end_pos;

    /// <summary>
    // The master RectTransform component that resides on the Prefabs/ui_notification_popup object.
    /// </summary>
    private RectTransform rt;

    /// <summary>
    /// Eases the popup in.
    /// </summary>
    public AnimationCurve ease_in;

    /// <summary>
    // Eases the popup out.
    /// </summary>
    public AnimationCurve ease_out;

    private static Dictionary<string, string> popup_input_values = new Dictionary<string, string>();
    public static Dictionary<string, string> input_values = new Dictionary<string, string>();

    public static Dictionary<string, string> GetPopupInputValues()
    {
        return popup_input_values;
    }

    public static string GetPopupInputValue(string placeholder_key)
    {
        if (popup_input_values.ContainsKey(placeholder_key))
        {
            return popup_input_values[placeholder_key];
        }
        return "";
    }

    public static bool IsPopupPresent()
    {
        return instance != null;
    }

    private void Awake()
    {
        //This is a singleton
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;


        rt = GetComponent<RectTransform>();

        start_pos = new Vector3(
            0,
            -829,
            0
        );

        middle_pos = new Vector3(
            0,
            0,
            0
        );

        end_pos = new Vector3(
            0,
            863,
            0
        );

        cg = GetComponent<CanvasGroup>();
        t = transform.Find("PanelInner").Find("Text").GetComponent<Text>();

        ArborCoroutine.ArborStartCoroutine(Animate(), null);
    }

    /// <summary>
    /// When the parent object gets a callback from one of the instantiated buttons...
    /// </summary>
    /// <param name="clicked_option"></param>
    public void ClickedOption(StringFunctionPair clicked_option, ArborPopupConfig config)
    {
        input_values.Clear();

        //Grab all input and place them in an exposed dictionary.
        if (clicked_option.callback != null)
        {
            foreach (Transform child in transform.Find("PanelInner").Find("input_container"))
            {
                string key = child.Find("Placeholder").GetComponent<Text>().text;
                popup_input_values[key] = child.GetComponent<InputField>().text;
            }
        }

        if (clicked_option.callback != null)
        {
            clicked_option.callback();
        }

        selection_made = true;
    }
    private bool continue_clicked;
    private bool selection_made;

    private IEnumerator Animate()
    {
        {
            // Animate in
            // Initialization phase
            float duration = 0.5f;
            float initial_time = UnityEngine.Time.time;

            float progress = (UnityEngine.Time.time - initial_time) / duration;

            while (progress < 1)
            {
                progress = (UnityEngine.Time.time - initial_time) / duration;

                rt.anchoredPosition = Vector3.LerpUnclamped(
                    start_pos,
                    middle_pos,
                    ease_in.Evaluate(progress)
                );

                cg.alpha = progress;

                yield return null;
            }

            cg.alpha = 1;
            rt.anchoredPosition = middle_pos;
        }

        // Wait for a button to animate out notification
        while (continue_clicked == false)
        {
            if (selection_made == true)
            {
                continue_clicked = true;
            }
            yield return null;
        }

        // Done, animate out
        //Animate out
        // Initialization phase
        {
            //animate for 0.5 sec
            float duration = 0.5f;
            float initial_time = UnityEngine.Time.time;

            float progress = (UnityEngine.Time.time - initial_time) / duration;

            //loop until the eased time is equal to the max time
            while (progress < 1)
            {
                //update our eased time
                progress = (UnityEngine.Time.time - initial_time) / duration;

                rt.anchoredPosition = Vector3.LerpUnclamped(
                    middle_pos,
                    end_pos,
                    ease_out.Evaluate(progress)
                );

                cg.alpha = 1 - progress;

                yield return null;
            }

            cg.alpha = 0;
            rt.anchoredPosition = end_pos;
        }

        active_config = null;
        Destroy(gameObject);
    }
}
