/*
 * Shifts a camera's local position with the mouse and can add a slow random drift. Each frame
 * Update writes localPosition from GetGameplayCameraPosition, adding local_drift_position when
 * lifelike_slow_drift_mode is on. The LifelikeDrift coroutine starts in Start and runs whatever
 * the mode, moving local_drift_position from one random point to the next. OnEnable only logs
 * errors when no camera is on the object or its children, or when there is no parent; it leaves
 * the component running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParallaxMouseCamera : MonoBehaviour
{
    public float movement_magnitude = 1.0f;

    public bool lifelike_slow_drift_mode = false;

    public float drift_duration_sec = 2.0f;
    public float drift_radius = 1f;

    private Vector3 previous_drift_position;
    private Vector3 local_drift_position;

    // Start is called before the first frame update
    void Start()
    {
        previous_drift_position = Vector3.zero;
        local_drift_position = Vector3.zero;
        StartCoroutine(LifelikeDrift());
    }

    private void OnEnable()
    {
        if (GetComponent<Camera>() == null && gameObject.GetComponentInChildren<Camera>() == null)
        {
            ArborDebug.LogError("[ParallaxMouseCamera] Please add this component to a camera gameobject.");
            return;
        }
        if (transform.parent == null)
        {
            ArborDebug.LogError("[ParallaxMouseCamera] Please make sure this camera gameobject has a camera container parent gameobject.");
            return;
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (!lifelike_slow_drift_mode)
        {
            transform.localPosition = GetGameplayCameraPosition();
        }
        else
        {
            transform.localPosition = GetGameplayCameraPosition() + local_drift_position;
        }

        
    }

    IEnumerator LifelikeDrift()
    {
        while(true)
        {
            // The duration is read once per leg, so a change to drift_duration_sec applies from
            // the next leg.
            float duration_sec = drift_duration_sec;
            float initial_time = Time.time;
            float progress = (Time.time - initial_time) / (float)duration_sec;



            // onUnitSphere gives a random unit direction, so each target lies exactly drift_radius
            // from the local origin.
            Vector3 next_drift_position = Random.onUnitSphere * drift_radius;

            
            // On the last frame progress can pass 1, which Vector3.Lerp clamps; the loop ends
            // after that frame.
            while(progress <= 1f)
            {
                progress = (Time.time - initial_time) / (float)duration_sec;
                
                local_drift_position = Vector3.Lerp(previous_drift_position, next_drift_position, progress);

                yield return null;
            }

            local_drift_position = next_drift_position;
            
            // The next leg starts from this point, so the drift has no jumps.
            previous_drift_position = next_drift_position;
        }
    }

    Vector3 GetGameplayCameraPosition()
    {
        //0 is not moving. 0.5 = full movement towards left or right.
        float x_offset = ArborInput.GetMousePosition().x / (float)Screen.width - 0.5f;
        float y_offset = ArborInput.GetMousePosition().y / (float)Screen.height - 0.5f;


        // Clamping handles a mouse outside the window: x at 1200 on a 1000-pixel screen gives 0.7,
        // cut to 0.5.
        x_offset = Mathf.Clamp(x_offset, -0.5f, 0.5f);
        y_offset = Mathf.Clamp(y_offset, -0.5f, 0.5f);

        // With movement_magnitude 1, the mouse at the right edge gives 0.5 along transform.right,
        // and at the center nothing.
        Vector3 x_movement = transform.right * x_offset * movement_magnitude;
        Vector3 y_movement = transform.up * y_offset * movement_magnitude;

        return x_movement + y_movement;
    }
}
