/*
 * Keeps a drop-shadow copy of a sprite or TextMesh next to this object. OnEnable builds the copy
 * once, as a sibling GameObject with a matching SpriteRenderer or TextMesh plus a SetSortingOrder.
 * LateUpdate then copies scale, offset position, parent, sibling order, content and sorting order
 * every frame, so the shadow follows changes made during Update. Disabling this component hides
 * the shadow, re-enabling shows the same one again, and destroying the component destroys it.
 */
using UnityEngine;

public class ArborUI3DIconShadowBackground : MonoBehaviour {
	/// <summary>
	/// Offset along this object's local right and up axes; the default (-0.015, -0.015) puts the
	/// shadow 0.015 units left of and 0.015 units below the source.
	/// </summary>
	public Vector2 shadow_offset = new Vector2(-0.015f, -0.015f);
	public Color color = Color.black;

	private SpriteRenderer sprite_renderer;
	private TextMesh text_mesh;
	private SetSortingOrder set_sorting_order;
	private Material material;

	// shadowed image
	private GameObject shadow;
	private SpriteRenderer shadow_sprite_renderer;

	// shadowed text
	private TextMesh shadow_text;

	private Transform shadow_transform;
	private SetSortingOrder shadow_set_sorting_order;
	private Material shadow_mat;
	private Material special_mat;

	/// <summary>
	/// The shadow is usually spawned BEYOND the object for depth in the 3D perspective.
	/// Toggele to reverse it.
	/// </summary>
	public bool reverse_z_axis = false;

	void LateUpdate() {
		_Sync();
	}

	/// <summary>
	/// Does nothing until OnEnable has created a shadow, which never happens for an object with
	/// neither a SpriteRenderer nor a TextMesh.
	/// </summary>
	private void _Sync () {
		if (shadow_transform == null) { return; }

		// copy over as much stuff as possible
		shadow_transform.localScale = transform.localScale;

		if (reverse_z_axis == false) {
			// Position is recomputed from the source every frame and pushed 0.01 units along
			// transform.forward, or -0.01 when reverse_z_axis is set.
			shadow_transform.position = 
				transform.position 
				+ transform.right * shadow_offset.x
				+ transform.up * shadow_offset.y
				+ transform.forward * (0.01f);
		} else {
			shadow_transform.position = 
				transform.position 
				+ transform.right * shadow_offset.x
				+ transform.up * shadow_offset.y
				+ transform.forward * (-0.01f);
		}

		// Follows the source if it is reparented, then keeps the shadow one sibling index before
		// it in the hierarchy.
		if (shadow_transform.parent != transform.parent) {
			shadow_transform.transform.SetParent(transform.parent, false);
		}
		shadow_transform.SetSiblingIndex(transform.GetSiblingIndex() - 1);

		if (shadow_sprite_renderer != null) {
			_SyncImage();
		} else if (shadow_text != null) {
			_SyncText();
		}

		// A SetSortingOrder on the source takes precedence over the sprite's own sortingOrder; a
		// text source without SetSortingOrder leaves the shadow's desired order unchanged.
		if (set_sorting_order != null) {
			shadow_set_sorting_order.desired_sorting_order = set_sorting_order.desired_sorting_order;
		} else if (sprite_renderer != null) {
			shadow_set_sorting_order.desired_sorting_order = sprite_renderer.sortingOrder;
		}
	}

	private void _SyncImage () {
		if (sprite_renderer == null || shadow_sprite_renderer == null) { return; }
		
		shadow_sprite_renderer.sprite = sprite_renderer.sprite;
		shadow_sprite_renderer.color = color;

		// NOTE: Unity does not preserve alpha from previous statement
		if (shadow_sprite_renderer.color.a != sprite_renderer.color.a) {
			// Keeps the shadow tint but takes the source's alpha, so fading the sprite fades its
			// shadow, e.g. a black tint with source alpha 0.4 gives (0, 0, 0, 0.4).
			shadow_sprite_renderer.color = new Color(color.r, color.g, color.b, sprite_renderer.color.a);
		}

		shadow_sprite_renderer.sortingOrder = sprite_renderer.sortingOrder;
	}

	private void _SyncText () {
		if (text_mesh == null || shadow_text == null) { return; }
		
		// material carries the source text colour here, and its alpha is what the shadow material
		// copies below.
		material.color = text_mesh.color;

		shadow_text.text = text_mesh.text;
		shadow_text.font = text_mesh.font;
		shadow_text.color = color;
		shadow_text.fontSize = text_mesh.fontSize;
		shadow_text.alignment = text_mesh.alignment;
		shadow_text.lineSpacing = text_mesh.lineSpacing;
		shadow_text.fontStyle = text_mesh.fontStyle;
		shadow_text.characterSize = text_mesh.characterSize;
		shadow_text.anchor = text_mesh.anchor;

		shadow_mat.color = color;
		
		// NOTE: Unity does not preserve alpha from previous statement
		if (shadow_mat.color.a != material.color.a) {
			// The shadow text keeps the tint colour with the source text's alpha, taken through
			// material.
			shadow_mat.color = new Color(shadow_mat.color.r, shadow_mat.color.g, shadow_mat.color.b ,material.color.a);
		}
	}

	void OnDestroy() {
		if (shadow_transform != null) {
			Destroy(shadow_transform.gameObject);
		}
	}

	void OnDisable() {
		if (shadow_transform != null) {
			shadow_transform.gameObject.SetActive(false);
		}
	}

	void OnEnable() {
		// A shadow built earlier is only reactivated, so the lookups and creation below run once
		// per shadow.
		if (shadow != null) {
			shadow.SetActive(true);
			return;
		}

		sprite_renderer = GetComponent<SpriteRenderer>();
		text_mesh = GetComponent<TextMesh>();
		set_sorting_order = GetComponent<SetSortingOrder>();

		material = ArborMaterialBank.GetMaterial("arbor_3d_text");
		material.color = Color.white;
		

		// With nothing to shadow, shadow stays null and a later enable repeats the lookups.
		if (sprite_renderer == null && text_mesh == null) { return; }

		shadow = new GameObject();
		shadow.transform.SetParent(transform.parent, false);
		// Starts as first sibling; _Sync then moves it to sit directly before the source.
		shadow.transform.SetAsFirstSibling();
		shadow_transform = shadow.transform;
		shadow.name = gameObject.name + "_ui_shadow";
		
		shadow_transform.rotation = transform.rotation;

		if (sprite_renderer != null) {
			shadow_sprite_renderer = shadow.AddComponent<SpriteRenderer>();
			shadow_sprite_renderer.sprite = sprite_renderer.sprite;
			shadow_sprite_renderer.color = color;
			special_mat = sprite_renderer.sharedMaterial;
			shadow_sprite_renderer.material = special_mat;
			_SyncImage();
		} else if (text_mesh != null) {
			shadow_text = shadow.AddComponent<TextMesh>();
			shadow_text.text = text_mesh.text;
			shadow_text.font = text_mesh.font;
			shadow_text.color = color;
			shadow_text.fontSize = text_mesh.fontSize;
			shadow_text.alignment = text_mesh.alignment;
			shadow_text.lineSpacing = text_mesh.lineSpacing;
			shadow_text.fontStyle = text_mesh.fontStyle;
			shadow_text.characterSize = text_mesh.characterSize;
			shadow_text.anchor = text_mesh.anchor;

			shadow_text.GetComponent<MeshRenderer>().material = ArborMaterialBank.GetMaterial("arbor_3d_text");
			// Renderer.material returns a per-renderer instance, so colouring shadow_mat does not
			// change the material the bank returned.
			shadow_mat = shadow_text.GetComponent<MeshRenderer>().material;
			shadow_mat.color = color;
			_SyncText();
		}

		shadow_set_sorting_order = shadow.AddComponent<SetSortingOrder>();

		_Sync();
		if (shadow_transform != null) {
			shadow_transform.gameObject.SetActive(true);
		}
	}
}
