/*
 * Shows a mail panel with a character portrait and a message that types itself out. Create
 * instantiates the "mail_view" prefab, Awake finds the "unit_image" and "Text" children, and
 * SetConfig sets and sizes the sprite, then starts a coroutine that reveals the text over two
 * seconds.
 */
using MoonSharp.Interpreter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MailViewConfig
{
    public Sprite icon;
    public string text_content;
}


public class MailView : MonoBehaviour {

    Image char_image;
    Text text;
    public Vector2 max_pls, min_pls;

    MailViewConfig config;
    private void Awake()
    {
        // Awake runs inside Instantiate when the prefab is active, so these references are already
        // set when Create calls SetConfig.
        char_image = ArborExtensions.FindDescendentWithName(transform, "unit_image").GetComponent<Image>();
        text = ArborExtensions.FindDescendentWithName(transform, "Text").GetComponent<Text>();
    }

    void Update () {
		
	}

    public void SetConfig(MailViewConfig _config)
    {
        if(_config == null)
        {
            return;
        }

        config = _config;
        // The text is cleared first because the coroutine appends from the current length, which
        // must start at zero.
        text.text = "";
        char_image.sprite = _config.icon;
        Vector2 norm_img_size = TDUtilities.GetNormalizedSizeForSprite(char_image.sprite, 400);
        char_image.GetComponent<RectTransform>().sizeDelta = norm_img_size;

        StartCoroutine(BugFixTextLayoutDelayed());
    }

    IEnumerator BugFixTextLayoutDelayed()
    {
        float duration_sec = 2f;
        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;
        int num_total_chars = config.text_content.Length;


        while (progress <= 1)
        {
            progress = (Time.time - initial_time) / duration_sec;
            // The character count grows linearly with elapsed time; for 100 characters, 0.5
            // seconds in gives progress 0.25 and 25 characters, capped at the total.
            int num_desired_chars = Mathf.Min(num_total_chars, Mathf.FloorToInt(num_total_chars * progress));

            while (text.text.Length < num_desired_chars)
            {
                text.text += config.text_content[text.text.Length];
            }

            yield return null;
        }
    }



    public static MailView Create(MailViewConfig _config)
    {
        GameObject m = GameObject.Instantiate(PrefabBank.GetPrefab("mail_view"));
        m.GetComponent<MailView>().SetConfig(_config);

        return m.GetComponent<MailView>();
    }
}
