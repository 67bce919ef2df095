/*
 * Plain data for one ring: centre, radius, color, seconds to live and a per-frame easing fraction.
 */
using UnityEngine;

public class VisibilityScanRequest
{
    public Vector3 pos;
    public float distance;
    public Color color;
    /// <summary>
    /// Not set by the constructor, so it stays false unless assigned afterwards.
    /// </summary>
    public bool should_fade_out_scale;
    public float lifetime_sec = 3f;
    /// <summary>
    /// Fraction of the remaining gap that colors and points close each frame.
    /// </summary>
    public float change_ease_factor = 0.1f;

    public VisibilityScanRequest(Vector3 _pos, float _distance, Color _color, float _lifetime_sec = 3f, float _change_ease_factor = 0.1f)
    {
        pos = _pos;
        distance = _distance;
        color = _color;
        lifetime_sec = _lifetime_sec;
        change_ease_factor = _change_ease_factor;
    }
}
