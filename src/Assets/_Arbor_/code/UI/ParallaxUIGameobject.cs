/*
 * Makes a UI element lag behind its parent's movement. Each LateUpdate measures how far the parent
 * RectTransform moved since the previous frame and shifts this element the opposite way, scaled by
 * parallax_factor. OnEnable caches both RectTransforms and the parent's starting position.
 * Movement starts once ready is set, either at once or at the end of the first frame when
 * delayed_position_initialization is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class ParallaxUIGameobject : MonoBehaviour
{
    public float parallax_factor = 0.5f;
    public bool delayed_position_initialization;

    private bool ready;
    private Vector3 initial_pos = Vector3.zero;
    private RectTransform rt;
    private RectTransform parent_rt;
    private Vector2 parent_previous_position = Vector2.zero;

    void OnEnable()
    {
        if (!delayed_position_initialization)
        {
            SetInitialPosition(transform.position);
            ready = true;
        }
        else
        {
            StartCoroutine(_DelayedPositionInitialization());
        }

        // ready may already be true here, but LateUpdate cannot run before OnEnable returns, so
        // these references are set in time.
        parent_rt = GetComponent<RectTransform>().parent.GetComponent<RectTransform>();
        rt = GetComponent<RectTransform>();
        parent_previous_position = parent_rt.position;
    }

    IEnumerator _DelayedPositionInitialization()
    {
        // Waits until the end of the current frame before recording the position and enabling
        // movement.
        yield return new WaitForEndOfFrame();
        SetInitialPosition(transform.position);
        ready = true;
    }

    void LateUpdate()
    {
        if (!ready) { return; }
        // Only x and y count; with factor 0.5 a parent step of (10, 0) carries this child +10 and
        // pulls it back 5, so it moves 5 in world space.
        Vector2 movement_delta = (Vector2)parent_rt.position - parent_previous_position;
        // Stored before the shift so the next delta covers only new parent movement.
        parent_previous_position = parent_rt.position;
        rt.position -= (Vector3)(movement_delta * parallax_factor);
    }

    public void SetInitialPosition(Vector3 p)
    {
        initial_pos = p;
    }
}
