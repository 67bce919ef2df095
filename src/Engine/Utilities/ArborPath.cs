using System.Collections;
using System.Collections.Generic;
using Priority_Queue;
using UnityEngine;

public class ArborPath {
    private static bool initialized = false;

    // Start pos -> endpos -> result
    private static Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>> _path_cache = new Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>>();

    // Random num -> start pos -> endpos -> result 
    private static Dictionary<int, Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>>> _path_cache2 = 
        new Dictionary<int, Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>>>();

    private static void _OnEventSceneTransitionCompleted(EventSceneTransitionCompleted e) {
        _path_cache.Clear();
        _path_cache2.Clear();
    }

    private static void InitializeIfNecessary() {
        if (initialized) {
            return;
        }
        ArborEventBus.Subscribe<EventSceneTransitionCompleted>(_OnEventSceneTransitionCompleted);
        initialized = true;
    }


    private class PriorityQueuePositionNode : FastPriorityQueueNode {
        public Vector2Int cell;

        public PriorityQueuePositionNode(Vector2Int c) {
            cell = c; 
        }

        public override bool Equals(object obj) {
            return cell.Equals(((PriorityQueuePositionNode)obj).cell);
        }

        public override int GetHashCode() {
            return cell.x + (cell.y * 100000);
        }
    }

    public static ArborPathResult FindPathBFS<IGridItem>(
        ArborPathBFSConfig config
    ) where IGridItem : class {
        InitializeIfNecessary();

        List<Vector2Int> path = null;
        HashSet<Vector2Int> found_positions = new HashSet<Vector2Int>();

        int MAXIMUM_ITERATIONS = 3000;

        int iterations = 0;

        // element -> parent mapping. Only works because BFS guarrantees visiting the shortest path...
        Dictionary<Vector2Int, Vector2Int> cell_to_cell = new Dictionary<Vector2Int, Vector2Int>();

        // Edge case : start pos is the end pos
        if (config.start_pos == config.end_pos) {
            return new ArborPathResult(true, new List<Vector2Int>());
        }


        Queue<Vector2Int> queue = new Queue<Vector2Int>();

        HashSet<Vector2Int> visited = new HashSet<Vector2Int>();

        queue.Enqueue(config.start_pos);

        found_positions.Add(config.start_pos);
        found_positions.Add(config.end_pos);


        // Try to return a path as soon as found
        while (queue.Count > 0) {
            Vector2Int current_node = queue.Dequeue();
            visited.Add(current_node);

            List<Vector2Int> neighbors = GetNeighbors(current_node, config.grid);

            // Add all neighbors to the queue
            foreach (Vector2Int neighbor in neighbors) {
                found_positions.Add(neighbor);

                if (!visited.Contains(neighbor) && !queue.Contains(neighbor)) {

                    // Enqueue
                    queue.Enqueue(neighbor);


                    // Map neighbor to current
                    cell_to_cell[neighbor ] = current_node;


                    if (neighbor == config.end_pos) {
                        if (path == null) { // Make sure we never overwrite path...
                            ArborDebug.Log("BFS Path returned in iterations : " + iterations);
                            path = GetPathFromDict(config.start_pos, config.end_pos, cell_to_cell);
                        }
                    }

                }
            }

            iterations++;
            if (iterations > MAXIMUM_ITERATIONS) {
                ArborDebug.Log("[ArborPath] Emergency Stoppage. Breached iteration limit of " + MAXIMUM_ITERATIONS);
                break;
            }
        }

        ArborDebug.Log("Never found path after iterations : " + iterations);
        return new ArborPathResult((path != null), path, found_positions);
    }



    // Graph, start and target "Tree" based
    public static List<IGridItem2> FindPathBFS2(IGridItem2 starting_node, IGridItem2 finish_node) {
        InitializeIfNecessary();

        starting_node.Visit();
        finish_node.Visit();

        List<IGridItem2> path = null;
        int MAXIMUM_ITERATIONS = 3000;

        int iterations = 0;
        // element -> parent mapping. Only works because BFS guarrantees visiting the shortest path...
        Dictionary<IGridItem2, IGridItem2> cell_to_cell = new Dictionary<IGridItem2, IGridItem2>();

        // Edge case : start pos is the end pos
        if (starting_node == finish_node) {
            return new List<IGridItem2>();
        }

        Queue<IGridItem2> queue = new Queue<IGridItem2>();
        HashSet<IGridItem2> visited = new HashSet<IGridItem2>();
        queue.Enqueue(starting_node);

        // Try to return a path as soon as found
        while (queue.Count > 0 && path == null) {
            IGridItem2 current_node = queue.Dequeue();
            visited.Add(current_node);

            List<IGridItem2> neighbors = current_node.GetNeighbors();

            // Add all neighbors to the queue
            foreach (IGridItem2 neighbor in neighbors) {
                if (!visited.Contains(neighbor) && 
                        !queue.Contains(neighbor)) {

                    // Mark current_node as visited
                    current_node.Visit();

                    // Enqueue
                    queue.Enqueue(neighbor);

                    // Map neighbor to current
                    cell_to_cell[neighbor ] = current_node;

                    if (neighbor == finish_node) {
                        ArborDebug.Log("BFS Path returned in iterations : " + iterations);
                        path = GetPathFromDict(starting_node, finish_node, cell_to_cell);
                        break;
                    }
                }
            }
            iterations++;
            if (iterations > MAXIMUM_ITERATIONS) {
                ArborDebug.Log("[ArborPath] Emergency Stoppage. Breached iteration limit of " + MAXIMUM_ITERATIONS);
                break;
            }
        }
        if (path == null) {
            ArborDebug.Log("Never found path after iterations : " + iterations);
        }
        return path;
    }

    public static ArborPathResult FindPathASTAR<IGridItem>(
            Vector2Int start_pos,
            Vector2Int end_pos, 
            ArborGrid<IGridItem> grid,
            string debug_str=""
        ) where IGridItem : class {
        InitializeIfNecessary();

        int MAXIMUM_ITERATIONS = 5000;
        int iterations = 0;
        if (_path_cache.ContainsKey(start_pos)) {
            if (_path_cache[start_pos].ContainsKey(end_pos)) {
                return _path_cache[start_pos][end_pos];
            }
        }

        Dictionary<Vector2Int, float> f_element_value = new Dictionary<Vector2Int, float>(); // For f = g + h
        f_element_value[start_pos] = HeuristicCostEstimate(start_pos, end_pos);

        Dictionary<Vector2Int, float> g_element_value = new Dictionary<Vector2Int, float>(); 
        g_element_value[start_pos] = 0;
        Dictionary<Vector2Int, Vector2Int> came_from = new Dictionary<Vector2Int, Vector2Int>();


        HashSet<Vector2Int> found_positions = new HashSet<Vector2Int>();


        // Expand as much of the grid as possible. We'll overwrite values as need be
        SimplePriorityQueue<Vector2Int> queue = new SimplePriorityQueue<Vector2Int>();

        // Guarrantee they never overlap
        if (start_pos.Equals(end_pos)) {
            return new ArborPathResult(true, new List<Vector2Int>());
        }

        queue.Enqueue(start_pos, 0);
        while (queue.Count > 0) {
            Vector2Int current_node = queue.Dequeue();
            if (current_node == end_pos) {

                // If cache doesn't have end vector yet, add theend point
                if (!_path_cache.ContainsKey(start_pos)) {
                    _path_cache[start_pos] = new Dictionary<Vector2Int, ArborPathResult>();
                }
                // Save to cache and return
                _path_cache[start_pos][end_pos] = new ArborPathResult(true, GetPathFromDict(start_pos, end_pos, came_from));
                return _path_cache[start_pos][end_pos];
            }

            found_positions.Add(current_node);

            List<Vector2Int> neighbors = GetNeighbors(current_node, grid);

            // Add all neighbors to the queue
            foreach (Vector2Int neighbor in neighbors) {
                if (!found_positions.Contains(neighbor) /* finding a neighbor who COULD be part of a path */) {
                    float temp_g_val = g_element_value[current_node] + 1; // +1 is the distance between nodes, which is always one

                    // Add Pos to Frontier
                    if (!queue.Contains(neighbor)) {
                        queue.Enqueue(neighbor, temp_g_val + HeuristicCostEstimate(neighbor, end_pos));
                    }
                    else if (g_element_value.ContainsKey(neighbor) && temp_g_val >= g_element_value[neighbor]) {
                        continue; // Edge case: from observation, it's best to not update cameFrom or gScore. This is because we would phantom a loop
                    }

                    came_from[neighbor] = current_node;
                    g_element_value[neighbor] = g_element_value[current_node] + 1;
                    f_element_value[neighbor] = g_element_value[neighbor] +  HeuristicCostEstimate(neighbor, end_pos);
                    queue.UpdatePriority(neighbor, f_element_value[neighbor]);
                }
            }

            iterations++;
            if (iterations > MAXIMUM_ITERATIONS) {
                break;
            }
        }

        // If cache doesn't have end vector yet, add theend point
        if (!_path_cache.ContainsKey(start_pos)) {
            _path_cache[start_pos] = new Dictionary<Vector2Int, ArborPathResult>();
        }
        // Save to cache and return
        _path_cache[start_pos][end_pos] = new ArborPathResult(false, null);
        return _path_cache[start_pos][end_pos];
    }


    public static ArborPathResult FindPathASTAR2<IGridItem>(
            int random_num,
            Vector2Int start_pos, 
            Vector2Int end_pos, 
            ArborGrid<IGridItem> grid
            ) where IGridItem : class {
        InitializeIfNecessary();

        int MAXIMUM_ITERATIONS = 500;
        int iterations = 0;
        if (_path_cache2.ContainsKey(random_num)) {
            if (_path_cache2[random_num].ContainsKey(start_pos)) {
                if (_path_cache2[random_num][start_pos].ContainsKey(end_pos)) {
                    return _path_cache2[random_num][start_pos][end_pos];
                }
            }
        }

        Dictionary<Vector2Int, float> f_element_value = new Dictionary<Vector2Int, float>(); // For f = g + h
        f_element_value[start_pos] = RandomHeuristicCostEstimate(start_pos, end_pos);

        Dictionary<Vector2Int, float> g_element_value = new Dictionary<Vector2Int, float>(); 
        g_element_value[start_pos] = 0;
        Dictionary<Vector2Int, Vector2Int> came_from = new Dictionary<Vector2Int, Vector2Int>();


        HashSet<Vector2Int> found_positions = new HashSet<Vector2Int>();

        // Expand as much of the grid as possible. We'll overwrite values as need be
        SimplePriorityQueue<Vector2Int> queue = new SimplePriorityQueue<Vector2Int>();

        // Guarrantee they never overlap
        if (start_pos.Equals(end_pos)) {
            return new ArborPathResult(true, new List<Vector2Int>());
        }
        queue.Enqueue(start_pos, 0);
        while (queue.Count > 0) {
            Vector2Int current_node = queue.Dequeue();
            if (current_node == end_pos) {

                // If cache doesn't have end vector yet, add theend point
                if (!_path_cache2.ContainsKey(random_num)) {
                    // Make sure we accurately value start position aswell
                    _path_cache2[random_num] = new Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>>();
                }
                if (!_path_cache2[random_num].ContainsKey(start_pos)) {
                    _path_cache2[random_num][start_pos] = new Dictionary<Vector2Int, ArborPathResult>();
                }

                // Save to cache and return
                _path_cache2[random_num][start_pos][end_pos] = new ArborPathResult(true, GetPathFromDict(start_pos, end_pos, came_from));
                return _path_cache2[random_num][start_pos][end_pos];
            }

            found_positions.Add(current_node);

            List<Vector2Int> neighbors = GetNeighbors(current_node, grid);

            // Add all neighbors to the queue
            foreach (Vector2Int neighbor in neighbors) {
                if (!found_positions.Contains(neighbor) /* finding a value whuch could be part of a path */) {
                    float temp_g_val = g_element_value[current_node] + 1; // +1 is the distance between nodes, which is always one

                    // Add Pos to Frontier
                    if (!queue.Contains(neighbor)) {
                        queue.Enqueue(neighbor, temp_g_val + RandomHeuristicCostEstimate(neighbor, end_pos));
                    }
                    else if (g_element_value.ContainsKey(neighbor) && temp_g_val >= g_element_value[neighbor]) {
                        continue; // Edge case: from observation, it's best to not update cameFrom or gScore. This is because we would phantom a loop
                    }

                    came_from[neighbor] = current_node;
                    g_element_value[neighbor] = g_element_value[current_node] + 1;
                    f_element_value[neighbor] = g_element_value[neighbor] +  RandomHeuristicCostEstimate(neighbor, end_pos);
                    queue.UpdatePriority(neighbor, f_element_value[neighbor]);
                }
            }

            iterations++;
            if (iterations > MAXIMUM_ITERATIONS) {
                ArborDebug.Log("[ArborPath] Emergency Stoppage. Breached iteration limit of " + MAXIMUM_ITERATIONS);
                break;
            }
        }

        // If cache doesn't have end vector yet, add theend point
        if (!_path_cache2.ContainsKey(random_num)) {
            // Make sure we accurately value start position aswell
            _path_cache2[random_num] = new Dictionary<Vector2Int, Dictionary<Vector2Int, ArborPathResult>>();
        }
        if (!_path_cache2[random_num].ContainsKey(start_pos)) {
            _path_cache2[random_num][start_pos] = new Dictionary<Vector2Int, ArborPathResult>();
        }

        // Save to cache and return
        _path_cache2[random_num][start_pos][end_pos] = new ArborPathResult(false, null);
        return _path_cache2[random_num][start_pos][end_pos];
    }

    private static float RandomHeuristicCostEstimate(Vector2Int a, Vector2Int b) {
        if (Random.Range(0f, 1f) > 0) {
            return Vector2Int.Distance(a, b) * Random.Range(0.35f, 1.65f);
        }
        return Vector2Int.Distance(a, b);
    }

    private static float HeuristicCostEstimate(Vector2Int a, Vector2Int b) {
        return Vector2Int.Distance(a, b);
    }

    // basiccalyyyyy... O(n). Not good
    private static List<Vector2Int> GetPathFromDict(
            Vector2Int start_pos, 
            Vector2Int end_pos, 
            Dictionary<Vector2Int, Vector2Int> cell_to_cell
        ) {
        // backtrack from a to target
        List<Vector2Int> ordered_coords = new List<Vector2Int>();

        Vector2Int trace_pos = end_pos;
        ordered_coords.Add(end_pos);
        do {
            trace_pos = cell_to_cell[trace_pos];
            ordered_coords.Add(trace_pos);
        } while (trace_pos != start_pos);

        // Reverse so we have it in the correct ordering. Could do this in the first place and do in log(n) order, but 
        // I'm just coding
        ordered_coords.Reverse();
        return ordered_coords;
    }

    // Graph, start and target "Tree" based
    private static List<IGridItem2> GetPathFromDict(
            IGridItem2 start_pos, 
            IGridItem2 end_pos, 
            Dictionary<IGridItem2, IGridItem2> cell_to_cell
        ) {
        // backtrack from a to target
        List<IGridItem2> ordered_coords = new List<IGridItem2>();

        IGridItem2 trace_pos = end_pos;
        ordered_coords.Add(end_pos);
        do {
            trace_pos = cell_to_cell[trace_pos];
            ordered_coords.Add(trace_pos);
        } while (trace_pos != start_pos);

        // Reverse so we have it in the correct ordering. Could do this in the first place and do in log(n) order, but 
        // I'm just coding
        ordered_coords.Reverse();
        return ordered_coords;
    }

    private static List<Vector2Int> GetNeighbors<IGridItem>(
            Vector2Int pos,
            ArborGrid<IGridItem> grid) where IGridItem : class {
        List<Vector2Int> neighbor_positions = new List<Vector2Int>(); 

        // If Quadrent 1 is free
        if (grid.GetCell(pos.x+1, pos.y) == null) {
            neighbor_positions.Add(new Vector2Int(pos.x + 1, pos.y));
        }
        // Quadrent 2
        if (grid.GetCell(pos.x, pos.y-1) == null) {
            neighbor_positions.Add(new Vector2Int(pos.x, pos.y - 1));
        }
        // If Quadrent 3 is free
        if (grid.GetCell(pos.x-1, pos.y) == null) {
            neighbor_positions.Add(new Vector2Int(pos.x - 1, pos.y));
        }
        // Quadrent 4
        if (grid.GetCell(pos.x, pos.y+1) == null) {
            neighbor_positions.Add(new Vector2Int(pos.x, pos.y + 1));
        }
        return neighbor_positions;
    }

    private static List<PriorityQueuePositionNode> GetNeighbors<IGridItem>(PriorityQueuePositionNode pos, ArborGrid<IGridItem> grid) where IGridItem : class {
        List<PriorityQueuePositionNode> neighbor_positions = new List<PriorityQueuePositionNode>(); 

        // If Quadrent 1 is free
        if (grid.GetCell(pos.cell.x+1, pos.cell.y) == null) {
            neighbor_positions.Add(new PriorityQueuePositionNode(new Vector2Int(pos.cell.x + 1, pos.cell.y)));
        }
        // Quadrent 2
        if (grid.GetCell(pos.cell.x, pos.cell.y-1) == null) {
            neighbor_positions.Add(new PriorityQueuePositionNode(new Vector2Int(pos.cell.x, pos.cell.y - 1)));
        }
        // If Quadrent 3 is free
        if (grid.GetCell(pos.cell.x-1, pos.cell.y) == null) {
            neighbor_positions.Add(new PriorityQueuePositionNode(new Vector2Int(pos.cell.x - 1, pos.cell.y)));
        }
        // Quadrent 4
        if (grid.GetCell(pos.cell.x, pos.cell.y+1) == null) {
            neighbor_positions.Add(new PriorityQueuePositionNode(new Vector2Int(pos.cell.x, pos.cell.y + 1)));
        }

        return neighbor_positions;
    }
}
