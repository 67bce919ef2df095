/*
 * Destroys itself in Start, removing the component whose Update would hold the desired zoom at
 * 4.5.
 */
using UnityEngine;

[RequireComponent(typeof(HasDesiredZoom))]
public class ForceDesiredZoomOnMobile : MonoBehaviour {
    private float normal_desired_zoom =  4.5f;
    private HasDesiredZoom desired_zoom;
	
    // ----------[ INITIALIZATION ]---------- 
	void Start () {
        Destroy(this);
    }
	
    // ----------[ GAMEPLAY]----------
	void Update () {
        desired_zoom.SetDesiredZoom(normal_desired_zoom);
    }
}
