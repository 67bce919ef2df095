/*
 * Flies an item sprite toward a target point while fading it out, then destroys it. Launch sets
 * the target, the sprite and the start time, and Update does nothing until Launch has run. The
 * object is destroyed once it comes within 1 unit of the target or when it leaves every camera's
 * view.
 */
using UnityEngine;

public class ItemCollect : MonoBehaviour
{
    // CONFIGURATION VARIABLES ===================================================

	// CLASS STORAGE VARIABLES ===================================================
	Vector2 desired_position = Vector2.one*-999;

	private SpriteRenderer sr;
	private float timestamp;


	// CLASS UTILITY FUNCTIONS ===================================================
	public void Launch( Vector2 _desired_position, Sprite s ) {
		// Launch relies on Awake having already cached the SpriteRenderer.
		desired_position = _desired_position;
		sr.sprite = s;
		timestamp = Time.time;
	}

	// CLASS CALLBACK FUNCTIONS ==================================================
	void Awake() {
		sr = GetComponent<SpriteRenderer>();
	}


	// Update is called once per frame
	void Update () {
		// (-999,-999) is the field's starting value and marks that no target has been set yet.
		if( desired_position == Vector2.one*-999 ) {
			return;
		}

		float dist = Vector2.Distance(desired_position, (Vector2)transform.position);
		Vector2 offset = (desired_position-(Vector2)transform.position).normalized;
		// Moves 0.2 units per frame at 60 fps, which is 12 units per second, scaled by deltaTime.
		transform.position += (Vector3)offset * 0.2f * Time.deltaTime * 60;
		if( dist < 1f ) {
			GameObject.Destroy(gameObject);
		}
		float progress = Time.time - timestamp;
		// Alpha reaches zero after 0.5 s. For example, at 0.25 s alpha is 0.5, and Lerp clamps
		// later times to fully clear.
		sr.color = Color.Lerp( Color.white, new Color(1,1,1,0), progress / 0.5f);
	}

	void OnBecameInvisible() {
		GameObject.Destroy(gameObject);
	}

	void OnDisable() {

	}

}
