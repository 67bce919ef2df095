/*
 * Each LateUpdate, clamps every axis of the HasDesiredPosition target to min/max limits that other
 * code sets through the SetLimit methods.
 */
using UnityEngine;

public class LimitDesiredPosition : MonoBehaviour {
	private HasDesiredPosition desired_pos;

	/// <summary>
	/// Every axis starts at float.MinValue..float.MaxValue, so an axis is effectively unlimited
	/// until its SetLimit call.
	/// </summary>
	private float max_x = float.MaxValue;
	private float min_x = float.MinValue;
	private float max_y = float.MaxValue;
	private float min_y = float.MinValue;
	private float max_z = float.MaxValue;
	private float min_z = float.MinValue;

	void Start() {
		desired_pos = GetComponent<HasDesiredPosition>();
	}

	/// <summary>
	/// Each setter takes the minimum first and the maximum second.
	/// </summary>
	public void SetLimitX(float _min_x, float _max_x) {
		max_x = _max_x;
		min_x = _min_x;
	}

	public void SetLimitY(float _min_y, float _max_y) {
		max_y = _max_y;
		min_y = _min_y;
	}

	public void SetLimitZ(float _min_z, float _max_z) {
		max_z = _max_z;
		min_z = _min_z;
	}

	void LateUpdate() {
		// The desired position is read, clamped and written back, so limits set mid-frame apply
		// before rendering.
		desired_pos.SetDesiredPosition(new Vector3(Mathf.Clamp(desired_pos.GetDesiredPosition().x, min_x, max_x), Mathf.Clamp(desired_pos.GetDesiredPosition().y, min_y, max_y), Mathf.Clamp(desired_pos.GetDesiredPosition().z, min_z, max_z)));
	}
}
