/*
 * Spawns stage-object prefabs on an integer grid and keeps a static ArborGrid of live ones keyed
 * by rounded world x and z. Create places grid (x, y) at world (x, 0, -y), so Create(3, 2) lands
 * at (3, 0, -2) and Start registers it at cell (3, -2). Re-enabling after Start evicts any
 * occupant of that cell, and disabling clears it.
 */
using System.Collections.Generic;
using UnityEngine;


public class StageObject : MonoBehaviour {
    bool initialized = false;

    static int num_stageobjects = 0;

    static ArborGrid<StageObject> _grid = new ArborGrid<StageObject>();

    /// <summary>
    /// Expects the z-based key, meaning the negated y that was given to Create.
    /// </summary>
    public static StageObject GetStageObjectAtCoordinate (int x, int y) {
        return _grid.GetCell (x, y);
    }

    public static GameObject Create (int x, int y) {
        GameObject new_stageobject = GameObject.Instantiate (PrefabBank.GetPrefab ("stage_object"));

        new_stageobject.transform.position = new Vector3 ((float)x, 0, (float)(-y));

        new_stageobject.AddComponent<HasTileArt> ().SetData ("5");

        new_stageobject.name = "stage_object_" + num_stageobjects++;

        new_stageobject.AddComponent<HasData> ();
        var data = new Dictionary<string, string> ();
        data.Add ("x", x.ToString ());
        // Stores the negated y so it matches the z-based grid key.
        data.Add ("y", (-y).ToString ());
        EntityInfo.Create ("stageobject_" + new_stageobject.ToString (), data);

        return new_stageobject;
    }

    void Start () {
        _grid.SetCell (this, Mathf.RoundToInt (transform.position.x), Mathf.RoundToInt (transform.position.z));
        initialized = true;
    }

    void OnEnable () {
        if (!initialized) {
            // we are just getting disabled and enabled at startup, we setup in Start
            return;
        }

        StageObject old_stage_object = _grid.GetCell (Mathf.RoundToInt (transform.position.x), Mathf.RoundToInt (transform.position.z));
        if (old_stage_object != null) {
            // Disabling first runs the old object's OnDisable, which empties the cell before this
            // one claims it.
            old_stage_object.enabled = false;
            Destroy (old_stage_object.gameObject);
        }

        _grid.SetCell (this, Mathf.RoundToInt (transform.position.x), Mathf.RoundToInt (transform.position.z));
        ArborDebug.Log ("DANG add cell " + Mathf.RoundToInt (transform.position.x) + " " + Mathf.RoundToInt (transform.position.z));
    }

    void OnDisable () {
        _grid.RemoveCell (Mathf.RoundToInt (transform.position.x), Mathf.RoundToInt (transform.position.z));
    }

}
