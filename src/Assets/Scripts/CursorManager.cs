/*
 * Turns left-mouse input into camera panning and an avatar target. A press outside the UI records
 * the camera parent's position and arms a possible click. A world-space drag longer than 0.1
 * cancels the click and pans the camera parent through its HasDesiredPosition. A release with no
 * popup present and no drag stores the cursor's world point in the static desired_avatar_position.
 * FixedUpdate refreshes the cursor raycast hits, and each Update toggles the position marker by
 * distance to the player.
 */
using Arbor;
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorManager : MonoBehaviour {
  static CursorManager instance;

  // Vector3 that parent object of main camera must move towards to attack at the cursor
  static Vector3 desired_avatar_position = Vector3.one * -9999;
  public GameObject desired_position_marker_prefab;
  public GameObject cursor_tile_marker_prefab;
  private Transform desired_position_marker;
  private Transform cursor_point_marker;
  Vector3 drag_initial_pos_cam = Vector3.zero;
  bool drag_not_inside_ui = false;
  bool click_possible = true;
  RaycastHit[] current_cursor_hits;

  public static Vector3 GetDesiredAvatarPosition() {
    return desired_avatar_position;
  }
  public static void SetDesiredAvatarPosition(Vector3 pos) {
    desired_avatar_position = pos;
  }

  void Awake() {
  	// Whichever instance wakes last becomes the static instance.
  	instance = this;
  }

  void Update() {
    // Presses over UI neither arm panning nor record the camera start point.
    if (ArborInput.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject()){
      drag_not_inside_ui = true;
      click_possible = true;
      drag_initial_pos_cam = Camera.main.transform.parent.position;
    }

	Vector3 drag_initial_pos_world = Camera.main.ScreenToWorldPoint(ClickManager.GetInitialDragPosition());
	Vector3 drag_final_pos_world = Camera.main.ScreenToWorldPoint(ArborInput.GetMousePosition());
	// Drag start comes from ClickManager, not from the press recorded above; both points are
	// converted through the main camera.
	Vector2 drag_diff = drag_final_pos_world - drag_initial_pos_world;
	if(drag_diff.magnitude > 0.1f)
	{
		click_possible = false;
	}
	if (drag_diff.magnitude > 0.1f && ClickManager.IsDragging() && !EventSystem.current.IsPointerOverGameObject() && drag_not_inside_ui){
		// Moves opposite the drag, with screen-derived y mapped to world z. For example, camera
		// start (5,10,5) and drag (1,2) target (4,10,3).
		Vector3 dest_cam_world_pos = drag_initial_pos_cam - new Vector3(drag_diff.x, 0, drag_diff.y);
        Camera.main.transform.parent.GetComponent<HasDesiredPosition>().SetDesiredPosition(dest_cam_world_pos);
    }

    // While a popup is shown the release is ignored and the flags keep their values until the next
    // release.
    if (ArborInput.GetMouseButtonUp(0) && !ArborNotificationPopup.IsPopupPresent()){
	  if(click_possible) {
		  _OnClick();
	  }
      drag_not_inside_ui = false;
	  click_possible = true;
    }
    _DoCursorMarker();
  }
  
  // PHYSICS UPDATES
  void FixedUpdate(){
  	Ray ray = Camera.main.ScreenPointToRay(ArborInput.GetMousePosition());
  	// Hits up to 100 units along the cursor ray, refreshed at the physics rate.
  	current_cursor_hits = Physics.RaycastAll(ray, 100);
  }

  void _DoCursorMarker(){
    if (Unit.GetEntityViewForPlayer() == null){return;}
    // Returns early until both a player view and the marker exist.
    if (desired_position_marker == null){return;}

    // The marker hides once the player is within 0.25 of it.
    if (Vector3.Distance(Unit.GetPlayerUnitPosition(), desired_position_marker.position) < 0.25f){
      desired_position_marker.gameObject.SetActive(false);
    } else {
      desired_position_marker.gameObject.SetActive(true);
    }
  }

  void _OnClick() {
  	if (desired_position_marker != null){
		Vector3 world_pos = Camera.main.ScreenToWorldPoint(ArborInput.GetMousePosition());
		// Both branches store the mouse world point with its y repeated as z.
		desired_avatar_position = new Vector3(world_pos.x, world_pos.y, world_pos.y);
  	} else {
		Vector3 world_pos = Camera.main.ScreenToWorldPoint(ArborInput.GetMousePosition());
		desired_avatar_position = new Vector3(world_pos.x, world_pos.y, world_pos.y);
  	}
  }
}
