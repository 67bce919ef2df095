/*
 * Caches the MeshRenderer in Awake; RequireComponent ensures a renderer and a filter exist.
 */
using UnityEngine;

[RequireComponent (typeof (MeshRenderer))]
[RequireComponent (typeof (MeshFilter))]
public class StageObjectVisuals : MonoBehaviour {
    MeshRenderer mr;

    void Awake () {
        mr = GetComponent<MeshRenderer> ();
    }
}
