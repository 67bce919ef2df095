using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArborPathResult {
    public bool success; 
    public List<Vector2Int> path = new List<Vector2Int>();
    public HashSet<Vector2Int> found_positions = new HashSet<Vector2Int>(); // General - Broad search positions

    public ArborPathResult(bool _success, List<Vector2Int> _path, HashSet<Vector2Int> _found_positions=null) {
        success = _success;
        path = _path;
        found_positions = _found_positions;
    }
}


public class ArborPathBFSConfig {
    public Vector2Int start_pos;
    public Vector2Int end_pos;
    public ArborGrid<IsSolid> grid;
    public bool should_return_all_locations; // Wether the path algorithm can return early, in order to optimize
}
