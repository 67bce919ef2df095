/*
 * Publishes an EventCutsceneSlideAdvanceRequested on each click of the attached button. OnDestroy
 * removes the listener only if Start already ran.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CutsceneSlide : MonoBehaviour {
  Button b;
  void Start() {
    b = GetComponent<Button>();
    b.onClick.AddListener(_OnClick);
  }

  void OnDestroy(){
    if (b != null){
      b.onClick.RemoveListener(_OnClick);
    }
  }

  void _OnClick() {
    ArborEventBus.Publish(new EventCutsceneSlideAdvanceRequested());
  }
}
