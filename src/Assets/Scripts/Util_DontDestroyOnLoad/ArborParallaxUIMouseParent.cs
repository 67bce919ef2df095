using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component should be attached to a ui object (with a canvas?)
///
/// When instantiated, all data contained within will use this reference position of
/// the mouse to parallax UI objects around the canvas. The distances to move are adjustable via wide variable
/// such as movement_magnitude.
/// </summary>
public class ArborParallaxUIMouseParent : MonoBehaviour
{
    public float movement_magnitude = 1f;

    /// <summary>
    /// Whether for the motion of the parent to be lifelike.
    /// </summary>
    public bool lifelike_slow_drift_mode = false;

    public float drift_duration_sec = 2f;

    public float drift_radius = 1f;

    private RectTransform rt;

    private Vector2 previous_drift_position;
    private Vector2 local_drift_position;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
        previous_drift_position = Vector3.zero;
        local_drift_position = Vector3.zero;

        StartCoroutine(LifelikeDrift());
    }

    void OnEnable()
    {
        if (GetComponent<RectTransform>() == null)
        {
            ArborDebug.LogError("[ArborParallaxUIMouseParent.OnEnable] Please add this component to a UI gameobject.");
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (lifelike_slow_drift_mode == false)
        {
            rt.anchoredPosition = GetGameplayCameraPosition();
        }
        else
        {
            rt.anchoredPosition = GetGameplayCameraPosition() + local_drift_position;
        }
    }

    private IEnumerator LifelikeDrift()
    {
        while (true)
        {
            // Retain the "drift" movement
            // By having the final position linger, then our animation begins at the same
            // final position.
            float duration_sec = drift_duration_sec;
            float initial_time = Time.time;

            float progress = (Time.time - initial_time) / duration_sec;

            Vector2 next_drift_position = Random.onUnitSphere * drift_radius;

            while (progress <= 1)
            {
                progress = (Time.time - initial_time) / duration_sec;

                local_drift_position = Vector3.Lerp(
                    previous_drift_position,
                    next_drift_position,
                    progress
                );

                yield return null;
            }

            local_drift_position = next_drift_position;
            previous_drift_position = next_drift_position;
        }
    }


    private Vector2 GetGameplayCameraPosition()
    {

        float percent_cam_x = (ArborInput.GetMousePosition().x / Screen.width) - 0.5f;
        float percent_cam_y = (ArborInput.GetMousePosition().y / Screen.height) - 0.5f;


        percent_cam_x = Mathf.Clamp(percent_cam_x, -0.5f, 0.5f);
        percent_cam_y = Mathf.Clamp(percent_cam_y, -0.5f, 0.5f);

        return (Vector2)(
            transform.right * percent_cam_x * movement_magnitude
            +
            transform.up * percent_cam_y * movement_magnitude);
    }
}
