/*
 * Forwards pointer down and up on its object to optional delegates. It passes the button itself,
 * so one handler can serve several buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public delegate void DelegateVoidArborButtonParam(ArborButton button);

public class ArborButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	public DelegateVoidArborButtonParam on_pointer_down;
	public DelegateVoidArborButtonParam on_pointer_up;

	public void OnPointerDown (PointerEventData e) {
		if (on_pointer_down != null) {
			on_pointer_down(this);
		}
	}

	public void OnPointerUp (PointerEventData e) {
		if (on_pointer_up != null) {
			on_pointer_up(this);
		}
	}
}
