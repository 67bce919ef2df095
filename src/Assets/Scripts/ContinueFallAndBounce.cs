/*
 * Drops a UI element onto its starting anchored height and lets it bounce to rest. Start records
 * that height as the floor. Launch, which needs Start to have run, lifts the element by 2000 plus
 * 100 per ordering and starts the fall.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueFallAndBounce : MonoBehaviour
{
  private float g = 1f;
  private float bounce_height;
  private float v;
  private RectTransform rt;
  private Image spotlight_im;
  public int ordering;

  private bool should_progress = false;
  public void Launch(){
    should_progress = true;
    rt.anchoredPosition = rt.anchoredPosition + Vector2.up * (2000 + ordering * 100);
  }

  void Start()
  {
    rt = GetComponent<RectTransform>();
    bounce_height = rt.anchoredPosition.y;
  }
  void Update()
  {
    if (!should_progress){return;}

    v += -g;
    rt.anchoredPosition += Vector2.up * v * Time.deltaTime * 60;
    if (rt.anchoredPosition.y <= bounce_height){
      rt.anchoredPosition = new Vector3(
        rt.anchoredPosition.x,
        bounce_height);
      // Reversing and halving v makes each bounce lower.
      v = - v * 0.5f;
    }
  }
}
