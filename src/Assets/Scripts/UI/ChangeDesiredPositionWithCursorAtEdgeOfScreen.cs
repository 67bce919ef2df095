/*
 * Scrolls a view by moving its desired position when the cursor sits near a screen edge. The
 * cursor position is normalised to 0..1 per axis, and the band within 5% of an edge sets a
 * direction of -1 or +1. Diagonals are normalised, and the step is scaled by deltaTime*60, so the
 * speed is about 0.25 units per frame at 60 fps.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredPosition))]
public class ChangeDesiredPositionWithCursorAtEdgeOfScreen : MonoBehaviour
{
    HasDesiredPosition desired_position ;

    float velocity = 0.25f;

    void Start()
    {
        desired_position = GetComponent<HasDesiredPosition>();
    }

    void Update()
    {
        float d_x = 0f;
        float d_y = 0f;

        float normed_x = ArborInput.GetMousePosition().x / Screen.width ;
        float normed_y = ArborInput.GetMousePosition().y / Screen.height;

        // The upper bound of 1.2 counts a cursor slightly outside the window but ignores positions
        // far beyond it; the other edges are handled the same way.
        if(normed_x > 0.95f && normed_x < 1.2f)
        {
            d_x = 1f ;
        }
        if (normed_x < 0.05f && normed_x > -0.2f)
        {
            d_x = -1f ;
        }

        if (normed_y > 0.95f && normed_y < 1.2f)
        {
            d_y = 1f;
        }

        if (normed_y < 0.05f && normed_y > -0.2f)
        {
            d_y = -1f;
        }


        Vector3 position = desired_position.GetDesiredPosition();


        if(d_y != 0f && d_x != 0f)
        {
            // Example: the direction (1,1) normalises to about (0.707,0.707), so a diagonal scroll
            // moves as fast as a straight one.
            desired_position.SetDesiredPosition(position + new Vector3(d_x, d_y).normalized * velocity * Time.deltaTime * 60f);
        }
        else if (d_y != 0f)
        {
            desired_position.SetDesiredPosition(position + new Vector3(0f, d_y).normalized * velocity * Time.deltaTime * 60f);
        }
        else if(d_x != 0)
        {
            desired_position.SetDesiredPosition(position + new Vector3(d_x, 0f).normalized * velocity * Time.deltaTime * 60f);
        }


    }
}
