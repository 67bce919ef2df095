/*
 * Moves a unit straight from gamepad input rather than through physics. The left stick slides it
 * over the ground plane at its "spd" datum, and the A button starts a vertical velocity that
 * gravity pulls down each frame. Start drops any UnitNavigation component and reads the speed.
 * Update pins the unit at height 0.4 or above, then moves, then jumps.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class UnitNavigationController : MonoBehaviour
{
    float spd = 200f;
    public float gravity = 0.04f;
    public float jump_power = 0.5f;

    HasData data;
    UnitCharacterVisuals char_visuals;
    Rigidbody rb;

    float velocity_y = 0f;

    void Start()
    {
        if(GetComponent<UnitNavigation>() != null)
        {
            Destroy(GetComponent<UnitNavigation>());
        }
        Transform child = transform.FindDescendentWithName("character");
        char_visuals = child.GetComponent<UnitCharacterVisuals>();
        if (char_visuals != null)
        {
            char_visuals.change_desired_horizontal_scale_timer = 0;
        }

        rb = GetComponent<Rigidbody>();
        data = GetComponent<HasData>();
        spd = data.GetDatumFloat("spd");
    }
    void Update()
    {
        if(Gamepad.current == null)
        {
            return;
        }
        if(transform.position.y < 0.4f)
        {
            transform.position = new Vector3(transform.position.x, 0.4f, transform.position.z);
            // Zeroing velocity here ends a fall on landing.
            velocity_y = 0;
        }
        ProcessMovement();
        ProcessJump();
    }
    void ProcessMovement()
    {
        Vector2 input_vector = Gamepad.current.leftStick.ReadValue();
        // With spd 200 at 60 fps, full tilt moves 200 × 0.01 / 60 ≈ 0.033 units per frame.
        Vector3 actual_spd = new Vector3(input_vector.x, 0, input_vector.y).normalized * spd * Time.deltaTime * (0.01f);
        // Stick readings under 0.2 are treated as no input.
        if(input_vector.magnitude < 0.2f)
        {
            return;
        }
        actual_spd *= Mathf.Min(1f, input_vector.magnitude);
        transform.position += actual_spd;
    }
    void ProcessJump()
    {
        if(transform.position.y > 0.4f)
        {
            // Scaling by deltaTime × 60 keeps per-frame values like gravity 0.04 tuned for 60 fps,
            // so jump_power 0.5 peaks after about 12.5 frames.
            velocity_y -= gravity * Time.deltaTime * 60f;
        }
        transform.position += Vector3.up * velocity_y * Time.deltaTime * 60f;
        if(Gamepad.current.aButton.wasPressedThisFrame)
        {
            // Set after this frame's move, so the jump starts on the next frame.
            velocity_y = jump_power;
        }
    }
}
