/*
 * Bobs and rocks a sprite on one sine wave and sizes a sibling "shadow" to match its width. Start
 * records a phase from its start time, sets a base height from the sprite's half-height and scales
 * the shadow. Update then adds a hop and a tilt on top of that base.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
public class ItemVisuals : MonoBehaviour
{
    // CONFIGURATION FUNCTIONS ===================================================

	// CLASS STORAGE VARIABLES ===================================================
	private SpriteRenderer sr;
	private float local_vertical_offset;
	private float time_offset;

	// CLASS UTILITY FUNCTIONS ===================================================


	// CLASS CALLBACK FUNCTIONS ==================================================
	void Awake() {
		sr = GetComponent<SpriteRenderer>();
	}

	// Use this for initialization
	void Start () {
		time_offset = Time.time;
		// Raises the sprite by half its rendered height above a base of -0.4.
		local_vertical_offset = -0.4f + sr.bounds.extents.y;
		// Start expects the parent to have a child named "shadow".
		Transform shadow_transform = transform.parent.Find("shadow");
		// The shadow's width is 75% of the sprite's width. For example, extents.x = 0.5 gives a
		// width of 1 and a shadow width of 0.75.
		shadow_transform.localScale = new Vector3(sr.bounds.extents.x*2*0.75f, shadow_transform.localScale.y, shadow_transform.localScale.z);
	}
	
	// Update is called once per frame
	void Update () {
		float vertical_offset = 0;
		// The absolute value makes the sprite hop between 0 and 0.25 twice per sine cycle. The hop
		// peaks when the tilt is at ±0.2 rad.
		vertical_offset = Mathf.Abs(Mathf.Sin(Time.time * 4 + time_offset)) * 0.25f;

		float theta = 0;
		theta = Mathf.Sin(Time.time * 4 + time_offset) * 0.2f;


		transform.localPosition = Vector3.up * vertical_offset + Vector3.up * local_vertical_offset;
		// Sets the up vector at theta+90° with forward along z, which rolls the sprite theta
		// radians about z. A theta of 0 leaves it upright.
		transform.localRotation = Quaternion.LookRotation(Vector3.forward, new Vector3(Mathf.Cos(theta + Mathf.PI/2), Mathf.Sin(theta + Mathf.PI/2), 0));
	}

}
