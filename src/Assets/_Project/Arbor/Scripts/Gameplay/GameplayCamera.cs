using UnityEngine;

// This class is responsible for starting up the gameplay camera that only exists in gameplay scenes.
public class GameplayCamera : MonoBehaviour {

    /// <summary>
    /// Reuses an existing "GameplayCamera" object if the scene already has one, otherwise
    /// instantiates the prefab. Either way the start pose, desired position and zoom are reset.
    /// </summary>
    public static GameObject Create() {
        GameObject g = GameObject.Find("GameplayCamera");
        if(g == null) { 
            g = GameObject.Instantiate(PrefabBank.GetPrefab("gameplay_camera"));
        }
        g.transform.position = new Vector3(-4,5,-10);
        Quaternion qrot = new Quaternion();
        qrot.eulerAngles = new Vector3(55,0,0);

        g.transform.rotation = qrot;
 
        g.GetComponent<HasDesiredPosition>().SetDesiredPosition(new Vector3(11.35916f,12.53728f,-12.5175f));
        g.GetComponent<HasDesiredZoom>().SetDesiredZoom(4.1f);
        var own_camera = g.transform.FindDescendentWithName("Main Camera");
        ClickManager.ForceMainCamera(own_camera.GetComponent<Camera>());
        
        // Make sure a main camera doesn't already exist.
        foreach(Camera cam in GameObject.FindObjectsOfType<Camera>()) {
            // The rig's own "Main Camera" child is excluded here, so only other cameras with that
            // name are destroyed.
            if(cam.gameObject.name == "Main Camera" && cam.gameObject != own_camera.gameObject) {
                GameObject.Destroy(cam.gameObject);
            }
        }
        return g;
    }
}
