using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ClickForSceneTransition : MonoBehaviour
{
  public string scene_name;
  // Start is called before the first frame update
  void Start()
  {
      GetComponent<Button>().onClick.AddListener(_OnClick);
  }
  void _OnClick(){
    SceneTransitionManager.RequestSceneTransitionFade(scene_name, null, true);
  }
}
