/*
 * Subscribes to EventBaseClicked in Start and unsubscribes on destroy. While enabled, it sets the
 * HasDesiredPosition target to the clicked base's position.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredPosition))]
public class DesiredPositionIsClickedBase : MonoBehaviour
{
  HasDesiredPosition desired_position;
  Subscription<EventBaseClicked> subscription;
  void Start()
  {
    subscription = ArborEventBus.Subscribe<EventBaseClicked>(_OnBaseClicked);
    desired_position = GetComponent<HasDesiredPosition>();
  }
  void OnDestroy(){
    ArborEventBus.Unsubscribe(subscription);
  }
  void _OnBaseClicked(EventBaseClicked e){
    // The subscription stays live while disabled, so this check is what makes disabling work.
    if (!enabled){return;}
    ArborDebug.Log("CLICKED BASE");
    desired_position.SetDesiredPosition(e.clicked_base.transform.position);
  }
}
