/*
 * Plays a short pickup effect: an item sprite circles the collecting unit once while rising and
 * fading, then destroys itself. Create builds a bare GameObject holding the sprite, a billboard
 * component and this component, and sets the target before Start runs. Start finds the target's
 * shadow renderer and registers for gameplay updates. The first gameplay update starts the
 * animation coroutine once, and OnDestroy unregisters the update callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemCollectionEffectIcon : MonoBehaviour
{

	// CONFIGURATION VARIABLES ===================================================
	Transform target_unit;
	SpriteRenderer target_shadow_sr;

	// CLASS STORAGE VARIABLES ===================================================
	SpriteRenderer my_sr;
	bool anim_started = false;

	// CLASS NECESSARY FUNCTIONS =================================================
	public static void Create( Transform collecting_unit, Sprite _item_sprite ) {
		if(collecting_unit == null) {
			return;
		}

		GameObject go = new GameObject();
		go.transform.position = collecting_unit.position;
		go.name = "item_collection_effect_icon";
		SpriteRenderer icon_sr = go.AddComponent<SpriteRenderer>();
		icon_sr.sprite = _item_sprite;
		go.AddComponent<ShouldBillboard>();
		ItemCollectionEffectIcon icon = go.AddComponent(typeof(ItemCollectionEffectIcon)) as ItemCollectionEffectIcon;
		icon.target_unit = collecting_unit;
	}

	// CLASS CALLBACK FUNCTIONS ==================================================
	void Start() {
		transform.localScale = Vector3.one * 0.5f;

		my_sr = GetComponent<SpriteRenderer>();
		// The target must have a descendant named "shadow" with a SpriteRenderer, or this throws.
		target_shadow_sr = target_unit.transform.FindDescendentWithName("shadow").GetComponent<SpriteRenderer>();

		// Subscribe to any needed event messages
		ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
	}

	// on Gameplay update
	void GameplayUpdate() {
		// Guards against starting the coroutine on every later gameplay update.
		if(anim_started) {
			return;
		}
		anim_started = true;
		StartCoroutine(DoAnim());
	}

	// Called whenever this component is cleaned up
	void OnDestroy() {
		ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
	}

	/// <summary>
	/// Over 0.5 seconds of ArborTimeManager time, t sweeps from 0 to 2π while the icon orbits at
	/// radius 0.5, rises one unit along the camera's up axis and fades to transparent. Example: at
	/// progress 0.25, t is π/2, the offset is (0, 0, -0.5), alpha is 0.75 and the height is 0.25.
	/// </summary>
	IEnumerator DoAnim() {
		float duration_sec = 0.5f;
		float initial_time = ArborTimeManager.GetTime();
		float progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;
		float final_t_value = 2f*Mathf.PI;
		float final_height = 1;
		float radius = 0.5f;
		while( progress < 1 ) {
			if(target_unit == null) {
				yield break;
			}
			progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;
			float t = Mathf.Lerp(0, final_t_value, progress);

			my_sr.color = new Color(1,1,1,1-progress);
			Vector3 height_offset = Camera.main.transform.up * final_height * progress;
			Vector3 sin_offset = new Vector3(Mathf.Cos(-t), 0.0f, Mathf.Sin(-t))*radius;
			transform.position = target_unit.position + sin_offset + height_offset;

			// The first half-turn draws above the unit's shadow and the second half-turn below it.
			if(t % (2f*Mathf.PI) < Mathf.PI) {
				my_sr.sortingOrder = target_shadow_sr.sortingOrder+1;
			} else {
				my_sr.sortingOrder = target_shadow_sr.sortingOrder-1;
			}
			yield return null;
		}
		GameObject.Destroy(this.gameObject);
	}

	private void Animate() {
	}
}
