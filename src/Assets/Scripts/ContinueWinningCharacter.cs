/*
 * Launch caches the component's Image, the parent's Image as a spotlight, and the RectTransform,
 * then starts a one-second slide-in. The character moves from 1200 units right to (0, 299) along
 * the ease_in curve, drawn black with the spotlight hidden, and ends white with the spotlight on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContinueWinningCharacter : MonoBehaviour
{
  private Image character_im;
  private Image spotlight_im;
  private RectTransform rt;
  public AnimationCurve ease_in;
  private bool should_progress = false;

  /// <summary>
  /// Must run before Animate, which reads rt, spotlight_im and character_im on its first step.
  /// </summary>
  private void Init(){
    character_im = GetComponent<Image>();
    spotlight_im = transform.parent.GetComponent<Image>();
    rt = GetComponent<RectTransform>();
  }

  public void Launch(){
    Init();
    StartCoroutine(Animate());
  }

  IEnumerator Animate(){
    float initial_time = Time.time;
    float duration_sec = 1;
    float progress = (Time.time - initial_time) / duration_sec;

    Vector2 end_pos = new Vector2(0, 299);
    Vector2 initial_pos = Vector2.right * 1200;
    rt.anchoredPosition = initial_pos;

    spotlight_im.enabled = false;
    character_im.color = Color.black;
    while(progress < 1){
      progress = (Time.time - initial_time) / duration_sec;
      // LerpUnclamped lets curve values outside 0..1 overshoot the end point instead of being cut
      // off.
      rt.anchoredPosition = Vector2.LerpUnclamped(initial_pos, end_pos, ease_in.Evaluate(progress));
      yield return null;
    }

    // The last loop step evaluates the curve at progress of 1 or more, so the position is snapped
    // to exactly (0, 299).
    rt.anchoredPosition = end_pos;
    spotlight_im.enabled = true;
    character_im.color = Color.white;
  }

}
