/*
 * Each frame moves the object part of the way toward the position that HasDesiredPosition reports.
 * In 2D mode it keeps its own z.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredPosition))]
public class LerpToDesiredPosition : MonoBehaviour
{
	public float lerp_factor = 0.2f;
	public bool mode_2d = true;
	HasDesiredPosition desired_pos;

	// Use this for initialization
	void Start () {
		desired_pos = GetComponent<HasDesiredPosition>();
	}
	
	// Update is called once per frame
	void Update () {
		if(mode_2d) {
			// A factor of 0.2 at 60 fps covers 20% of the remaining gap each frame, so the object
			// eases in and slows as it nears the target.
			transform.position = Vector3.Lerp(transform.position, desired_pos.GetDesiredPosition() + Vector3.forward * transform.position.z, lerp_factor * Time.deltaTime * 60);
		} else {
			transform.position = Vector3.Lerp(transform.position, desired_pos.GetDesiredPosition(), lerp_factor * Time.deltaTime * 60);
		}
	}
}
