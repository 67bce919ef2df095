/*
 * A MonoBehaviour whose only hook, Start, is empty.
 */
using UnityEngine;

public class EntityManager : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    void Start() {
    }
}
