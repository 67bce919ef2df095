/*
 * Tracks whether a press on this element has become a drag. A pointer down or click while the
 * pointer is over the element records the mouse position and arms tracking. Each frame, Update
 * measures how far the mouse has moved from that point and marks a drag once it passes 50 pixels.
 * Releasing the left button or a pointer up disarms tracking.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Draggable : ClickableBehavior, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler {

    // ----------[ INITIALIZATION ]----------
    private bool did_click_on_me = false;
    private bool dragging = false;
    public float distance_from_click_pos = 0.0f;
    private bool hovered = false;
    private Vector2 previous_mouse_click_pos = Vector2.zero;
    
    void Start() {
    }

    // ----------[ GAMEPLAY ]---------- 

    void Update() { 

        // Releasing the left button anywhere, even off the element, clears both the armed press
        // and any drag.
        if(!Input.GetMouseButton(0)) {
            did_click_on_me = false;
            dragging = false;
        }

        if(did_click_on_me) {
            distance_from_click_pos = Vector2.Distance(Input.mousePosition, previous_mouse_click_pos);
            ArborDebug.Log("DRAGGING MAYBE " + distance_from_click_pos);
            // The test is strictly greater than 50. From a press at (100,100), moving to (140,130)
            // is exactly 50 and stays a press, while (160,100) is 60 and starts a drag.
            if(distance_from_click_pos > 50.0f) {
                ArborDebug.Log("DRAGGING YES " + distance_from_click_pos);
                dragging = true;
            }
        }
    }

    // ----------[ UI INPUT]----------
    public override void OnClickUp() {
    }

    public override void OnClickDown() {
    }

    public override void OnHoverIn() {
    }

    public override void OnHoverOut() {
    }

    public void OnPointerEnter(PointerEventData e) {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData e) {
        hovered = false;
    }

    public void OnPointerClick(PointerEventData e) {

        ArborDebug.Log("DRAGGING [attempt click 2]");
        ArborDebug.Log("DRAGGING [attempt click]");

        if(hovered) {
            ArborDebug.Log("DRAGGING [did click]");
            previous_mouse_click_pos = Input.mousePosition;
            did_click_on_me = true;
        }
    }

    public void OnPointerDown(PointerEventData e) {
        // Presses that begin off the element are ignored, since only the enter and exit callbacks
        // set hovered.
        if(hovered) {
            previous_mouse_click_pos = Input.mousePosition;
            did_click_on_me = true;
        }
    }

    public void OnPointerUp(PointerEventData e) { 
        did_click_on_me = false;
    }


}
