/*
 * Serializable stage-map node records, indexed by id in a shared static dictionary once Init runs,
 * with helpers that pick a node's display color and scale and find the node nearest a point.
 * Reachability from the map's first node comes from a path search between node views and is cached
 * per node, so views must be assigned before colors are queried.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class StageNodeInfo {
    public int stage_node_id;
    public float map_x_pos;
    public float map_y_pos;
    public string stage_id = null;
    public int lives_present = 0;
    public int crafting_item_present_id;
    public int crafting_item_quantity = 0;

    public string branch_id;

    public List<int> children = new List<int> ();
    public List<int> parents = new List<int> ();

    /// <summary>
    /// Counter behind Init's ids: the first Init yields 0, the next 1, and so on.
    /// </summary>
    static int num_nodes_spawned = 0;
    public static Dictionary<int, StageNodeInfo> id_to_info = new Dictionary<int, StageNodeInfo> ();
    /// <summary>
    /// Filled lazily by AccessibleFromStartingNode, one entry per node queried.
    /// </summary>
    public static Dictionary<StageNodeInfo, bool> accessibility_from_start_cache = new Dictionary<StageNodeInfo, bool> ();
    public bool first_node_in_map = false;
    public string node_type = "";
    [System.NonSerialized]
    public StageNodeView view;
    public bool cleared = false;


    public Vector3 GetPos () {
        return new Vector3 (map_x_pos, map_y_pos, 0);
    }


    bool AccessibleFromStartingNode () {
        if (accessibility_from_start_cache.ContainsKey (this)) {
            return accessibility_from_start_cache[this];
        }

        List<IGridItem2> nodes_to_here_from_start = ArborPath.FindPathBFS2 (StageSelectController2.first_node.view, this.view);

        // A null and an empty path both count as unreachable, and either answer is stored so later
        // calls skip the search.
        if (nodes_to_here_from_start != null && nodes_to_here_from_start.Count > 0) {
            accessibility_from_start_cache[this] = true;
        } else {
            accessibility_from_start_cache[this] = false;
        }

        return accessibility_from_start_cache[this];
    }


    /// <summary>
    /// Checks run in priority order: the first node is white before reachability is tested, and a
    /// cleared node holding both lives and items shows yellow.
    /// </summary>
    public Color GetNodeColor () {
        if (first_node_in_map) {
            return Color.white;
        }

        if (!AccessibleFromStartingNode ()) {
            return Color.black;
        }

        if (!cleared) {
            // (sin + 1) / 2 maps the sine into 0..1, so the color pulses from black to red about
            // every 1.26 s (2π / 5).
            return Color.Lerp (Color.black, Color.red, (Mathf.Sin (Time.time * 5f) + 1) / 2f);
        }

        if (lives_present > 0) {
            return Color.yellow;
        }

        if (crafting_item_quantity > 0) {
            return Color.green;
        }

        return Color.white;
    }


    /// <summary>
    /// Nodes with no stage, lives or items draw at 0.75 scale.
    /// </summary>
    public float GetNodeScale () {
        // filler
        if (stage_id == null && lives_present == 0 && crafting_item_quantity == 0) {
            return 0.75f;
        }

        return 1.0f;
    }

    public void Init () {
        stage_node_id = num_nodes_spawned;
        num_nodes_spawned += 1;
        id_to_info[stage_node_id] = this;
    }


    public static StageNodeInfo GetClosestStageNodeInfoToPoint (Vector3 pos, string branch_id_to_avoid = "???") {
        float best_distance = float.MaxValue;
        StageNodeInfo best_node = null;
        // Strict < keeps the earlier node on ties, and null is returned when no node is registered
        // or every node has the avoided branch.
        foreach (StageNodeInfo stage_node_info in id_to_info.Values) {
            if (stage_node_info.branch_id == branch_id_to_avoid) {
                continue;
            }

            float dist = Vector3.Distance (new Vector3 (stage_node_info.map_x_pos, stage_node_info.map_y_pos, 0), pos);
            if (dist < best_distance) {
                best_distance = dist;
                best_node = stage_node_info;
            }
        }

        return best_node;
    }
}


[System.Serializable]
public class StageGraphInfo {
	// this is the master script to track stuff in the stage select graph
	public List<int> stage_nodes = new List<int>();
}
