/*
 * Follows a target each late update, easing its position toward the target plus an offset and
 * easing its forward direction toward the target. Each Space press rotates the offset a quarter
 * turn around the target at radius 5 and height 5. For example, index 2 gives an offset of roughly
 * (-5, 5, 0).
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class Test3DCamera : MonoBehaviour
{
	private Camera cam;
	public Transform target;
	public Vector3 offset;
	private int index = 0;
	
    private void Start()
    {
    	cam = Camera.main;
    }

    
    private void LateUpdate() {
    	transform.position = Vector3.Slerp(transform.position, target.position + offset, 0.1f);
    	transform.forward = Vector3.Slerp(transform.forward, (target.position - transform.position).normalized, 0.1f);
		
		if (Keyboard.current[Key.Space].wasPressedThisFrame) {
			index++;
			float height = 5.0f;
			this.offset = new Vector3(Mathf.Cos((Mathf.PI/2.0f)*index) * 5.0f, height, Mathf.Sin((Mathf.PI/2.0f)*index) * 5.0f);
		}

    }
}
