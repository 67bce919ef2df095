/*
 * Shows queued phone calls one at a time. CreateRequest queues a request and starts one coroutine
 * if none is running. ProcessRequests opens a call window for each request, shows its lines in
 * turn while their clips play, and closes the window before the next call. The processing_requests
 * flag is the shared state that keeps a single runner draining the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class PhoneManager
{
	const string stack_name = "phone";
	static Queue<PhoneRequest> request_queue = new Queue<PhoneRequest>();
	static bool processing_requests = false;

	public static void CreateRequest(PhoneRequest request)
	{
		if (request == null || request.lines == null || request.lines.Count == 0)
		{
			ArborDebug.LogWarning("[PhoneManager.CreateRequest] Ignored a phone request without lines.");
			return;
		}
		request_queue.Enqueue(request);
		// Requests added while the coroutine runs are picked up by its loop, so only the first
		// request needs to start it.
		if (!processing_requests)
		{
			processing_requests = true;
			ArborCoroutine.ArborStartCoroutine(ProcessRequests(), null);
		}
	}

	static IEnumerator ProcessRequests()
	{
		while (request_queue.Count > 0)
		{
			PhoneRequest request = request_queue.Dequeue();
			Text call_text = OpenCallWindow(request.portrait);
			foreach (DialoguePair line in request.lines)
			{
				string text = line.text ?? "";
				call_text.text = text;
				// Each line stays up for 1.5 s plus 0.05 s per character; e.g. 40 characters gives
				// 3.5 s. A longer clip stretches this to the clip's length.
				float duration_sec = 1.5f + 0.05f * text.Length;
				if (line.clip != null)
				{
					ArborAudioManager2.RequestVocal(line.clip);
					duration_sec = Mathf.Max(duration_sec, line.clip.length);
				}
				yield return ArborCoroutine.WaitForArborSeconds(duration_sec);
			}
			ArborUIManager.CloseMenuStack(stack_name);
		}
		processing_requests = false;
	}

	static Text OpenCallWindow(Sprite portrait)
	{
		RectTransform root_rt = new GameObject("phone_call", typeof(RectTransform)).GetComponent<RectTransform>();
		root_rt.sizeDelta = new Vector2(480f, 140f);

		RectTransform portrait_rt = new GameObject("portrait", typeof(RectTransform)).GetComponent<RectTransform>();
		portrait_rt.SetParent(root_rt, false);
		portrait_rt.sizeDelta = new Vector2(120f, 120f);
		portrait_rt.anchoredPosition = new Vector2(-170f, 0f);
		Image portrait_im = portrait_rt.gameObject.AddComponent<Image>();
		portrait_im.sprite = portrait;
		portrait_im.preserveAspect = true;
		portrait_im.enabled = portrait != null;

		RectTransform text_rt = new GameObject("phone_text", typeof(RectTransform)).GetComponent<RectTransform>();
		text_rt.SetParent(root_rt, false);
		text_rt.sizeDelta = new Vector2(320f, 120f);
		text_rt.anchoredPosition = new Vector2(70f, 0f);
		Text text = text_rt.gameObject.AddComponent<Text>();
		text.font = ArborUIManager.GetDefaultFont();
		text.color = Color.white;
		text.alignment = TextAnchor.MiddleLeft;
		text.resizeTextForBestFit = true;

		// Half the canvas size is subtracted; e.g. a 1920x1080 canvas gives (-690, -420). With the
		// canvas centre as origin, that is near the lower-left corner.
		Vector2 canvas_size = ArborUIManager.GetCanvasSizeDelta();
		ArborUIManager.RequestMenu(new ArborMenuConfig() {
			name = "Incoming Call",
			stack_name = stack_name,
			width = 500f,
			height = 200f,
			position = new Vector2(-canvas_size.x * 0.5f + 270f, -canvas_size.y * 0.5f + 120f),
			content_view = new ArborMenuGameObjectWrapperViewInfo(root_rt),
			corner_exit_possible = false,
			block_all_other_ui = false,
			interactible = false,
		});
		return text;
	}
}
