/*
 * Can draw the camera's frame through an inverting material. InvertColors turns the effect on or
 * off through the single static instance. Turning it on also ramps the material's _progress from 0
 * to 1 over 0.25 seconds. Turning it off switches straight back to a plain copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraEffect : MonoBehaviour {

	// -------------------------------------------
	// STATICS
	// -------------------------------------------

	static CameraEffect instance;

	public static void InvertColors(bool b) {
		if(instance == null) return;

		instance.inverted_colors = b;
		if(b) instance.StartCoroutine(instance.IntroduceInvertedColoring());
	}

	// -------------------------------------------
	// NON-STATICS
	// -------------------------------------------

	public Material invert_mat;
	public bool inverted_colors;

	Camera cam;

	void Awake () {
		// A second instance destroys its whole GameObject, keeping the first as the static target.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;

		cam = GetComponent<Camera>();
	}
		
	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		if(inverted_colors) {
			Graphics.Blit (source, destination, this.invert_mat);
		} else {
			Graphics.Blit(source, destination);
		}
	}

	IEnumerator IntroduceInvertedColoring() {
		float initial_time = Time.time;
		float duration_sec = 0.25f;
		float progress = (Time.time - initial_time) / duration_sec;

		invert_mat.SetFloat("_progress", 0.0f);

		while(progress < 1.0f) {
			progress = (Time.time - initial_time) / duration_sec;
			invert_mat.SetFloat("_progress", progress);
			yield return null;
		}

		invert_mat.SetFloat("_progress", 1.0f);
	}
}
