/*
 * Eases the camera's orthographic size toward the zoom from HasDesiredZoom. It uses the Camera on
 * this object, or else the first one found among its children.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredZoom))]
public class LerpToDesiredZoom : MonoBehaviour {
	public float lerp_factor = 0.2f;

	private HasDesiredZoom desired_zoom;
	private Camera cam;

	void Start() {
		desired_zoom = GetComponent<HasDesiredZoom>();
		cam = GetComponent<Camera>();
		if (cam == null) {
			cam = gameObject.GetComponentInChildren<Camera>();
		}
	}

	void Update() {
		// Scaling by deltaTime*60 makes lerp_factor the fraction of the gap closed per frame at 60
		// fps; for example, 0.2 closes a fifth of the gap.
		cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, desired_zoom.GetDesiredZoom(), lerp_factor * Time.deltaTime * 60f);
	}
}
