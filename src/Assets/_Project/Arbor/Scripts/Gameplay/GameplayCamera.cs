using UnityEngine;

// This class is responsible for starting up the gameplay camera that only exists in gameplay scenes.
public class GameplayCamera : MonoBehaviour {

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
        ClickManager.ForceMainCamera(g.transform.FindDescendentWithName("Main Camera").GetComponent<Camera>());
        
        // Make sure a main camera doesn't already exist.
        if(GameObject.Find("Main Camera")) {
            GameObject.Destroy(GameObject.Find("Main Camera"));
        }
        return g;
    }
}
