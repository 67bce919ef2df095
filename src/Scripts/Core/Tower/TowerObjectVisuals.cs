/*
 * Shows a tower's sprite from the "tower_aesthetics" set and, on Start, raises it so its bottom
 * edge sits at local y -0.5 and widens the sibling "shadow" to 75% of the sprite's width; a sprite
 * with y extent 0.6 gets a local offset of 0.1.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(SpriteRenderer))]
public class TowerObjectVisuals : MonoBehaviour {
	
	SpriteRenderer sr;
	HasVelocity vel;
	float local_vertical_offset;

	public void SetNewAesthetics(string aesthetic_link){
		// Fetched here as well as in Awake, in case this runs before Awake has.
		if(sr == null){
			sr = GetComponent<SpriteRenderer>();
		}
		Sprite character_sprite = ArborConfig.GetSprite(aesthetic_link,"tower_aesthetics");
		sr.sprite = character_sprite;
		sr.enabled = true;
	}

	private void Awake() {
		sr = GetComponent<SpriteRenderer>();
	}

	private void Start() {
		
		//determine local position (mainly for towers)
		local_vertical_offset = 0.5f * -1f + sr.bounds.extents.y;

		//align shadow
		HasVelocity parent_grand_parent_vel = transform.parent.parent.GetComponent<HasVelocity>();
		vel = parent_grand_parent_vel;

		Transform shadow_transform = transform.parent.Find("shadow");
		// Width is the full sprite width (extents times 2) scaled to 0.75; y and z scale are kept.
		shadow_transform.localScale = new Vector3( sr.bounds.extents.x * 2 * 0.75f , shadow_transform.localScale.y , shadow_transform.localScale.z );

		transform.localPosition = Vector3.up * local_vertical_offset;
	}
}
