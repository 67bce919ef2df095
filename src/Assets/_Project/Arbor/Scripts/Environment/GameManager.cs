/*
 * An empty MonoBehaviour; its Start and Update hooks do nothing.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {

    // ----------[ INITIALIZATION ]---------- 
    void Start() {
    }
    void Update() {
    }
}
