/*
 * Each frame, reads the arrow or WASD keys and moves the position held by the required
 * HasDesiredPosition component, in the XZ plane or the XY plane. Input is ignored while the
 * pointer is over a UI object and something is selected, or when no keyboard exists.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredPosition))]
public class ChangeDesiredPositionWithArrowKeys : MonoBehaviour
{
    HasDesiredPosition desired_position;

    /// <summary>
    /// Distance moved per 1/60 second. For example, at 30 fps a step is 1 × 0.033 × 60 ≈ 2.
    /// </summary>
    public float velocity = 1f ;

    public bool up_arrow_keys_is_z_axis = true ;

    void Start()
    {
        desired_position = GetComponent<HasDesiredPosition>();
    }

    void Update()
    {
        if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
        {
            return;
        }

        if (UnityEngine.InputSystem.Keyboard.current == null)
        {
            return;
        }

        float d_x = 0f;
        float d_y = 0f;

        if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.LeftArrow].isPressed || UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.A].isPressed)
        {
            d_x = -1f;
        }
        // If both opposite keys are held, this later check wins, so right beats left and, below,
        // down beats up.
        if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.RightArrow].isPressed || UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.D].isPressed)
        {
            d_x = +1f;
        }
        if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.UpArrow].isPressed || UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.W].isPressed)
        {
            d_y = +1f;
        }
        if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.DownArrow].isPressed || UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.S].isPressed)
        {
            d_y = -1f;
        }

        Vector3 position = desired_position.GetDesiredPosition();
        if(up_arrow_keys_is_z_axis)
        {
            // Normalizing keeps diagonal moves at the same speed as straight ones. With no key
            // held the vector is zero, so nothing moves.
            desired_position.SetDesiredPosition(position + new Vector3(d_x, 0f, d_y).normalized * velocity * Time.deltaTime * 60f);
        }
        else
        {
            desired_position.SetDesiredPosition(position + new Vector3(d_x, d_y, 0f).normalized * velocity * Time.deltaTime * 60f);
        }

    }
}
