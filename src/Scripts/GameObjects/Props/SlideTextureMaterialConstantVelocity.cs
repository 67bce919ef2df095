/*
 * Scrolls a renderer's material by adding a constant x/y velocity to an offset each frame and
 * pushing it, with the sub-texture rect, to shader properties. Tags passed to SetTags can also
 * start an endless pulsing scale animation for "logo".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlideTextureMaterialConstantVelocity : MonoBehaviour {

	//x/y velocity of texture
	public float movement_x = 0f;
	public float movement_y = 0f;
	//source is undefined
	public Vector4 subtexture_uv_rect = Vector4.zero;

	private Vector2 current_offset = Vector2.zero;

	private HashSet<string> tags = new HashSet<string>();

	//hack for logo
	const string _key_logo = "logo";
	private Vector3 initial_local_scale = Vector2.one;
	public void SetTags(string tag_list) {
		if (tag_list == null) {
			return;
		}
		// Tags are trimmed and lower-cased, so " Logo" matches the logo key.
		foreach (string t in tag_list.Split(',')) {
			tags.Add(t.Trim().ToLowerInvariant());
		}

		if (tags.Contains(_key_logo)) {
			StartCoroutine(DoLogoAnimation());
		}
	}

	Material mat;
	void Start() {
		mat = GetComponent<Renderer>().material;
	}

	void Update() {
		// With movement_x 0.5, the x offset reaches 1.0 after two seconds at any frame rate.
		current_offset += new Vector2(movement_x, movement_y) * Time.deltaTime;
		
		mat.SetFloat("_SubOffsetX", current_offset.x);
		mat.SetFloat("_SubOffsetY", current_offset.y);
		mat.SetVector("_SubTextureUVRect", subtexture_uv_rect);
	}
	float logo_timer = 0f;
	IEnumerator DoLogoAnimation() {
		initial_local_scale = transform.localScale;
		// The object starts at zero scale and grows into the pulse after a 0.25 second wait.
		transform.localScale = Vector3.zero;
		yield return new WaitForSeconds(0.25f);
		while (true) {
			logo_timer += Time.deltaTime * 3;
			//normalize -1 and 1
			float normalized_val = (Mathf.Sin(logo_timer) + 1f) / 2f;
			Vector3 des_val = Vector3.LerpUnclamped(initial_local_scale * 0.85f, initial_local_scale * 1.15f,
				normalized_val);
			// Moving 10% of the remaining gap each frame smooths both the growth from zero and the
			// pulse.
			transform.localScale = Vector3.LerpUnclamped(transform.localScale, des_val, 0.1f);
			yield return null;
		}
	}
}
