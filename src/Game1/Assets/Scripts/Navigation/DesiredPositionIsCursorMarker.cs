/*
 * Routes the unit to clicked world positions. A click while enabled and in GAMEPLAY state sets the
 * target unless the point is solid. While routing, each Update marks the target as not living and
 * disables the nearest-opponent and attack components. They come back on once the remaining
 * distance drops below 0.1. Either component may be absent.
 */
using UnityEngine;
using Arbor;

[RequireComponent(typeof(HasDesiredPosition))]
[RequireComponent(typeof(ShouldFollowUserDirection))]
public class DesiredPositionIsCursorMarker : MonoBehaviour
{
  DesiredPositionIsNearestOpponent dpno;
  HasDesiredPosition desired_position;
  Subscription<EventWorldPositionClicked> sub_world_clicked;
  AttackDesiredPositionWhenClose attack_desired_pos;

  bool routing_to_position;
  void Start()
  {
    desired_position = GetComponent<HasDesiredPosition>();
    dpno = GetComponent<DesiredPositionIsNearestOpponent>();
    attack_desired_pos = GetComponent<AttackDesiredPositionWhenClose>();
    sub_world_clicked = ArborEventBus.Subscribe<EventWorldPositionClicked>(_OnWorldPositionClicked);
  }

  void Update()
  {
    if (!routing_to_position){return;}

    desired_position.is_living_target = false;
    // Under 0.1 counts as arrived, so normal targeting and attacking resume.
    if (desired_position.GetRemainingDistance() < 0.1f){
      routing_to_position = false;
      if (dpno != null){
        dpno.enabled = true;
      }
      if (attack_desired_pos != null){
        attack_desired_pos.enabled = true;
      }
    } else {
      if (dpno != null){
        dpno.enabled = false;
      }
      if (attack_desired_pos != null){
        attack_desired_pos.enabled = false;
      }
    }
  }

  void _OnWorldPositionClicked(EventWorldPositionClicked e){
    if (!this.enabled){return;}
    if (GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY){return;}

    // The click's 2D y becomes world z at this unit's height; e.pos (3,7) at height 1 gives
    // (3,1,7).
    Vector3 dest = new Vector3(e.pos.x, base.transform.position.y, e.pos.y);
    // Solid points are ignored, leaving any current route unchanged.
    if (IsSolid.GetSolidAtPoint(dest.x, dest.z)){
      return;
    }
    desired_position.SetDesiredPosition(dest);
    routing_to_position = true;
  }

  void OnDestroy(){
    ArborEventBus.Unsubscribe(sub_world_clicked);
  }
}
