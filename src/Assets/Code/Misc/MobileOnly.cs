/*
 * Destroys its GameObject at Awake unless running on mobile or WebGL.
 */
using UnityEngine;

public class MobileOnly : MonoBehaviour
{
	private void Awake() {
		if (Application.isMobilePlatform == false && Application.platform != RuntimePlatform.WebGLPlayer) {
			Destroy(gameObject);
		}
	}
}
