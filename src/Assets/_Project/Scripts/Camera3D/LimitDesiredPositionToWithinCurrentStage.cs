/*
 * Each LateUpdate, clamps the desired position so the main camera's orthographic view stays
 * roughly inside the current stage, which spans x from 0 to width and z from 0 down to minus
 * depth. Bounds come from the current view size, a fuzzy border and fixed UI margins. Optionally,
 * the actual transform is clamped too. Nothing is limited in the lab scene or when no stage is
 * current.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredPosition))]
[RequireComponent(typeof(HasDesiredZoom))]
public class LimitDesiredPositionToWithinCurrentStage : MonoBehaviour {
	public float velocity = 1f;

	private HasDesiredPosition has_pos;
	private Camera cam;

	public bool force_actual_position_stay_within;

	void Start() {
		has_pos = GetComponent<HasDesiredPosition>();
		cam = Camera.main;
	}

	void LateUpdate() {
		if (SceneTransitionManager.GetCurrentSceneName() == "lab_3d_environment") {
			return;
		}

		Vector3 pos = has_pos.GetDesiredPosition();

		// When the current stage ID is "-1", nothing is clamped.
		if (Stage.GetCurrentStageID() == "-1") {
			return;
		}

		Vector2Int dimensions = Stage.GetCurrentStageDimensions();
		Vector3 stage_size = new Vector3(dimensions.x, 0f, dimensions.y);

		// orthographicSize is half the visible height. For example, size 10 on a 1920x1080 screen
		// gives a height of 20 and a width of about 35.6.
		float desired_height = cam.orthographicSize * 2f;
		float desired_width = desired_height * Screen.width / Screen.height;

		float fuzzy_border_size = 5f;
		float top_ui_size = 2f;
		float bottom_ui_size = 10f;

		// The x bounds let the view overhang each edge by fuzzy_border_size. For example, stage
		// width 40 and view width 20 give x_min 5 and x_max 35.
		float x_max = stage_size.x - desired_width / 2f + fuzzy_border_size;
		float x_min = desired_width / 2f - fuzzy_border_size;
		// The z bounds also shift for the UI margins. For example, depth 30 and view height 20
		// give z_min -30+10-12 = -32 and z_max -10+2-10 = -18.
		float z_min = -stage_size.z + desired_height / 2f - top_ui_size - bottom_ui_size;
		float z_max = -desired_height / 2f + top_ui_size - bottom_ui_size;

		// If the view is wider than the stage, x_min exceeds x_max. The min check runs second, so
		// x_min wins.
		if (pos.x > x_max) {
			pos = new Vector3(x_max, pos.y, pos.z);
		}
		if (pos.x < x_min) {
			pos = new Vector3(x_min, pos.y, pos.z);
		}
		if (pos.z > z_max) {
			pos = new Vector3(pos.x, pos.y, z_max);
		}
		if (pos.z < z_min) {
			pos = new Vector3(pos.x, pos.y, z_min);
		}
		// When set, the live transform is also pushed inside the bounds this frame, not just the
		// target.
		if (force_actual_position_stay_within) {
			if (transform.position.x > x_max) {
				transform.position = new Vector3(x_max, transform.position.y, transform.position.z);
			}
			if (transform.position.x < x_min) {
				transform.position = new Vector3(x_min, transform.position.y, transform.position.z);
			}
			if (transform.position.z > z_max) {
				transform.position = new Vector3(transform.position.x, transform.position.y, z_max);
			}
			if (transform.position.z < z_min) {
				transform.position = new Vector3(transform.position.x, transform.position.y, z_min);
			}
		}

		has_pos.SetDesiredPosition(new Vector3(pos.x, pos.y, pos.z));
	}
}
