/*
 * Swaps a button's sprite to the hover image while the pointer is over it, and back to the default
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ArborButtonAesthetics : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public Sprite default_image;
	public Sprite hovered_image;
	private bool hovered = false;

	public void OnPointerEnter (PointerEventData e) {
		hovered = true;
	}

	public void OnPointerExit (PointerEventData e) {
		hovered = false;
	}

	void LateUpdate () {
		Button button = GetComponent<Button>();
		// Uses the Button's target image if there is one, else an Image on the same object.
		Image im = (button != null && button.image != null) ? button.image : GetComponent<Image>();
		if (im == null) {
			return;
		}
		// The first sprite seen becomes the default when none is set.
		if (default_image == null) {
			default_image = im.sprite;
		}
		im.sprite = (hovered && hovered_image != null) ? hovered_image : default_image;
	}
}
