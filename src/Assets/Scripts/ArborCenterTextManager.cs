using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Yarn.Unity;

/// <summary>
/// Center text is Global prompt text that displays things like guidance information to the player.
/// The text itself is static (does not support inline colors, for example) which is intentional.
/// 
/// Multiple requests can be stacked to ask the user to wait, then count down from (like in Mobile Legends),
/// so the text is only 'updated' when the current request is finished and the next one can run.
/// </summary>
public class ArborCenterTextManager : MonoBehaviour
{
	static ArborCenterTextManager instance; // Singleton reference

	static float bottom_vignette_timer = 1;

	private void Awake() {
        if(instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        ArborGameObject.DontDestroyOnLoad(this.gameObject); // Persist between scenes

		// Link references
		container_text = GetComponent<Text>();
		center_text = transform.FindDescendentWithName("center_text").GetComponent<Text>();
		center_text_cg = center_text.GetComponent<CanvasGroup>();

		bottom_vignette = transform.parent.FindDescendentWithName("bottom_vignette").GetComponent<CanvasGroup>();
	}

	Text container_text;
	Text center_text;
	CanvasGroup center_text_cg;
	CanvasGroup bottom_vignette;

	// Local queue messages via high-level interface, send them down to the underlying managers
    static Queue<CenterTextRequest> request_queue = new Queue<CenterTextRequest>();
	static bool processing_request = false;

	private void Update()
	{
		if(request_queue.Count > 0 && !processing_request) {
			CenterTextRequest top_message = request_queue.Dequeue();
			if(top_message != null && !processing_request) {
				processing_request = true;
				ArborCoroutine.ArborStartCoroutine(ProcessRequest(top_message), null);
			}
		}

		// Timer is topped to 1 to keep the vignette open, if there are pending requests
		bottom_vignette_timer -= Time.deltaTime;
		if(processing_request) {
			bottom_vignette_timer = 1;
		}

		// Vignette timer for decay / growth
		if(bottom_vignette_timer <= 0) {
			bottom_vignette.alpha = Mathf.Lerp(bottom_vignette.alpha, 0, 0.1f);
		} else {
			bottom_vignette.alpha = Mathf.Lerp(bottom_vignette.alpha, 1, 0.1f);
		}
	}

	// Call this to have your message queued to display.
    public static IEnumerator RequestText(CenterTextRequest request) {
		// Add any callback, presuming there is no existing callback
		System.Action user_callback = request.finished_callback;

		bool finished = false; // Once this is true, we can continue running existing coroutine
		request.finished_callback = delegate() {
			user_callback?.Invoke();
			finished = true;
		};

        request_queue.Enqueue(request);
		
		// Wait until the request is processed, then finish this coroutine
		while(!finished) {
			yield return null;
		}
    }

	// Display the requested text
	public static IEnumerator ProcessRequest(CenterTextRequest request) {
		processing_request = true;

        // Initial setup, frame 0
		instance.container_text.text = request.message;
		instance.center_text.text = "";
		instance.center_text_cg.alpha = 1;

		// Set the anchor "location" for the text popup
		if(request.location == CenterTextLocation.CENTER) {
			instance.container_text.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
			instance.container_text.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
			instance.container_text.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		} else {
			instance.container_text.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0);
			instance.container_text.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0);
			instance.container_text.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 90);
		}

        float initial_time = ArborTimeManager.GetTime();
        float progress = (ArborTimeManager.GetTime() - initial_time) / request.duration_sec;
        while (progress <= 1f) {
            // NOTE : Must increment this at the REAL start of the loop
            //          Otherwise the ending delay below will not work.. (ends early)
            progress = (ArborTimeManager.GetTime() - initial_time) / (request.duration_sec);

            // Generate NEW letters based on difference in progress vs. lenth ratio
			float current_length_ratio = (float) instance.center_text.text.Length / request.message.Length;
            for (;current_length_ratio < progress && 
					instance.center_text.text.Length < request.message.Length; 
					current_length_ratio = (float) instance.center_text.text.Length / request.message.Length) {
					
                instance.center_text.text += request.message[instance.center_text.text.Length];
            }
            yield return null;
        }

		// Hold, for the request's ending delay
		instance.center_text.text = request.message; // Ensure final text is set..
        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(request.ending_delay_sec), instance);

        // FADE OUT
        request.duration_sec = 0.5f; // Half a second

        initial_time = ArborTimeManager.GetTime();
        progress = (ArborTimeManager.GetTime() - initial_time) / request.duration_sec;
        while (progress < 1) {
            // NOTE : Must increment this at the REAL start of the loop
            //          Otherwise the ending delay below will not work.. (ends early)
            progress = (ArborTimeManager.GetTime() - initial_time) / request.duration_sec;

            // Fade the text out
            instance.center_text_cg.alpha = 1 - progress;
            yield return null;
        }
		instance.center_text_cg.alpha = 0;

		request.finished_callback?.Invoke();
		processing_request = false;
	}
}

public class CenterTextRequest {
	public string message;
	public CenterTextLocation location;

	public float duration_sec = 2.0f;
	public float ending_delay_sec = 1.5f;
    public System.Action finished_callback;
}
