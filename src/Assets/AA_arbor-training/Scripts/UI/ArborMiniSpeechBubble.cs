/*
 * Keeps a UI element at a target's position plus an offset and fades it with a curve. Init must
 * run first, since LateUpdate does nothing until Init sets the CanvasGroup. While the target
 * lives, alpha follows the curve forward. Once the target is null or destroyed, the curve plays
 * backward from its last key, and the object destroys itself on reaching the start.
 */
using UnityEngine;

public class ArborMiniSpeechBubble : MonoBehaviour
{
    private Transform target;
    private Vector2 offset;
    private AnimationCurve fade;
    private CanvasGroup cg;
    private float phase_start_time;
    private bool leaving = false;

    public void Init(Transform _target, Vector2 _offset, AnimationCurve fade_in)
    {
        target = _target;
        offset = _offset;
        fade = fade_in;
        cg = GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = gameObject.AddComponent<CanvasGroup>();
        }
        phase_start_time = Time.time;
        cg.alpha = Fade(0);
        Follow();
    }

    private float FadeDuration()
    {
        // A null or keyless curve gives a zero duration, so the bubble is destroyed on the first
        // frame after its target is lost.
        return (fade == null || fade.length == 0) ? 0 : fade[fade.length - 1].time;
    }

    private float Fade(float t)
    {
        return fade == null ? 1 : Mathf.Clamp01(fade.Evaluate(t));
    }

    private void Follow()
    {
        if (target != null)
        {
            transform.position = target.position + (Vector3)offset;
        }
    }

    private void LateUpdate()
    {
        if (cg == null)
        {
            return;
        }
        if (!leaving && target == null)
        {
            leaving = true;
            phase_start_time = Time.time;
        }
        float t = Mathf.Min(Time.time - phase_start_time, FadeDuration());
        if (!leaving)
        {
            cg.alpha = Fade(t);
            Follow();
            return;
        }
        cg.alpha = Fade(FadeDuration() - t);
        if (t >= FadeDuration())
        {
            Destroy(gameObject);
        }
    }
}
