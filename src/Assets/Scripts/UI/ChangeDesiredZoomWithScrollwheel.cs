/*
 * Each frame, adds the mouse wheel's vertical scroll times velocity to the desired zoom of the
 * same object; with no scroll it writes back the same value.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(HasDesiredZoom))]
public class ChangeDesiredZoomWithScrollwheel : MonoBehaviour
{
    HasDesiredZoom desired_zoom ;

    public float velocity = 0.0075f;

    void Start()
    {
        desired_zoom = GetComponent<HasDesiredZoom>();

    }

    void Update()
    {
        float d_x = Mouse.current.scroll.ReadValue().y * velocity;

        float zoom = desired_zoom.GetDesiredZoom() ;

        desired_zoom.SetDesiredZoom(zoom + d_x);
    }
}
