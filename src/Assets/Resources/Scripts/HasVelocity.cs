/*
 * Records each frame's change in position in LateUpdate and keeps the last non-zero change
 * separately, so a stopped object still reports the direction it last moved.
 */
using UnityEngine;

public class HasVelocity : MonoBehaviour
{
    private Vector3 most_recent_movement = Vector3.zero;
    private Vector3 current_movement = Vector3.zero;

    private Vector3 previous_position;

    public Vector3 GetMostRecentMovement()
    {
        return this.most_recent_movement;
    }

    public Vector3 GetCurrentMovement()
    {
        return this.current_movement;
    }

    private void Start()
    {
        this.previous_position = this.transform.position;
    }

    private void LateUpdate()
    {
        this.current_movement = this.transform.position - this.previous_position;
        // A frame with no movement leaves most_recent_movement unchanged.
        if (this.current_movement.magnitude > 0)
        {
            this.most_recent_movement = this.current_movement;
        }
        this.previous_position = this.transform.position;
    }
}
