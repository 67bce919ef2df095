/*
 * Keeps the cursor hovering just above whatever surface lies beneath it: each physics tick finds
 * the surface height, and each frame eases the cursor toward it.
 */
using MoonSharp.Interpreter;
using UnityEngine;

public class TileCursor : MonoBehaviour
{
    private float desired_y;

    void Start()
    {

    }


    void FixedUpdate() {
	    Ray ray = new Ray(transform.position, Vector3.down);

	    RaycastHit hit;
	    // Casts from 5 units above the cursor down for 10 units, so a surface within 5 units above
	    // or below is found; with no hit the previous height stays.
	    if (Physics.Raycast(transform.position + (Vector3.up * 5), Vector3.down, out hit, 10)) {
		    desired_y = hit.point.y + 0.01f;
	    }
    }

    void Update()
    {
        Vector3 desired_position = new Vector3(transform.position.x, desired_y, transform.position.z);
        // Moves 40% of the remaining distance each frame, so the gap shrinks geometrically instead
        // of snapping.
        transform.position = Vector3.Lerp(transform.position, desired_position, 0.4f);
    }
}
