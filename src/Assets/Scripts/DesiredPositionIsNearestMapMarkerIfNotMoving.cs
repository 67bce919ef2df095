/*
 * Holding any arrow or WASD key keeps resetting a 3-second timer. While idle, the target jumps to
 * the selected stage node's view whenever the selection id changes, and the timer counts down.
 * Once the timer runs out, every frame retargets the object named "map_unit" if it exists. Each
 * retarget keeps the current target's z.
 */
using UnityEngine;

public class DesiredPositionIsNearestMapMarkerIfNotMoving : MonoBehaviour
{
  HasVelocity velocity;
  HasDesiredPosition desired_pos;
  float delay = 3;
  /// <summary>
  /// Overwritten by delay in Start, so the first wait is 3 seconds.
  /// </summary>
  float delay_timer = 1;
  /// <summary>
  /// Starts at -1 so the first idle frame follows any selected id other than -1.
  /// </summary>
  int current_selected_view = -1;
  void Start()
  {
    delay_timer = delay;
    velocity = GetComponent<HasVelocity>();
    desired_pos = GetComponent<HasDesiredPosition>();
  }

  void Update()
  {
    if (ArborInput.GetKey(KeyCode.RightArrow) || 
        ArborInput.GetKey(KeyCode.LeftArrow) || 
        ArborInput.GetKey(KeyCode.UpArrow) || 
        ArborInput.GetKey(KeyCode.DownArrow) ||
        ArborInput.GetKey(KeyCode.A) || 
        ArborInput.GetKey(KeyCode.W) || 
        ArborInput.GetKey(KeyCode.S) || 
        ArborInput.GetKey(KeyCode.D))
    {
      delay_timer = delay;
    } else { 
      if (current_selected_view != StageNodeView.selected_stage_node_info_id){
        current_selected_view = StageNodeView.selected_stage_node_info_id;
        desired_pos.SetDesiredPosition(new Vector3(StageNodeInfo.id_to_info[current_selected_view].view.transform.position.x, StageNodeInfo.id_to_info[current_selected_view].view.transform.position.y, desired_pos.GetDesiredPosition().z));
      }

      delay_timer -= Time.deltaTime;
    }
    // The timer keeps decreasing below zero, so after 3 idle seconds the Find below runs every
    // frame until a key is pressed.
    if (delay_timer > 0){return;}

    GameObject map_unit_go = GameObject.Find("map_unit");
    Transform map_unit = map_unit_go != null ? map_unit_go.transform : null;
    if (map_unit != null){
      desired_pos.SetDesiredPosition(new Vector3(map_unit.position.x, map_unit.position.y, desired_pos.GetDesiredPosition().z));
    }
  }
}
