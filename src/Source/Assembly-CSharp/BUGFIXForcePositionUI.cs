/*
 * Holds this object's RectTransform at anchored position (0, 240) for the first 0.25 seconds after
 * Start, setting it again every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BUGFIXForcePositionUI : MonoBehaviour {

	void Start() {
		StartCoroutine(BugFix());
	}

	// Update is called once per frame
	void Update () {
		
	}

	IEnumerator BugFix() {
		float time_stamp = Time.time;
		float duration_sec = 0.25f;
		float progress = (Time.time - time_stamp) / duration_sec;
		// Runs at least one frame, because progress starts at zero.
		while(progress < 1.0f) {
			progress = (Time.time - time_stamp) / duration_sec;
			this.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 240.0f);
			yield return null;
		}
	}

}
