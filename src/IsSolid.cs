/*
 * Keeps a static grid of solid blocks keyed by rounded x and z. Callers use it to query solids and
 * to find walkable cells by breadth-first search from the player spawn. Each block registers
 * itself through Init when it is enabled, started or after a scene transition, and Init also lifts
 * it to y 0.5, brightens its tint and sets up a trigger collider. A scene transition clears the
 * whole grid through one static subscription, and each instance subscribes so it can re-register.
 * Disabling a block removes its cell, drops it to y 0 and resets its tint to white.
 */
using UnityEngine;
using System.Collections.Generic;

public class IsSolid : MonoBehaviour, IGridItem
{
    public static ArborGrid<IsSolid> GetBlockGrid()
    {
        return _blocks;
    }

    public bool IsGridCellFilled(int x, int y)
    {
        return _blocks.GetCell(x, y) != null;
    }

    static ArborGrid<IsSolid> _blocks = new ArborGrid<IsSolid>();

    public static IsSolid GetSolidAtPoint(float x, float z)
    {
        // Coordinates round to the nearest cell, so (2.6, -0.4) looks up cell (3, 0).
        int x_ = Mathf.RoundToInt(x);
        int z_ = Mathf.RoundToInt(z);

        return _blocks.GetCell(x_, z_);
    }

    /// <summary>
    /// This flag is static, so the grid-clearing handler is subscribed once for all blocks, not
    /// once per instance.
    /// </summary>
    static bool callback_initialized = false;

    static void _OnEventSceneTransitionFinished(EventSceneTransitionCompleted e)
    {
        _blocks.Clear();
    }

    private MeshRenderer mr;
    private BoxCollider coll;
    private MaterialPropertyBlock mpb;

    private Subscription<EventSceneTransitionCompleted> sub_EventSceneTransitionCompleted_instance;

    public static List<Vector2Int> GetAllWalkablePositionsInCurrentStage()
    {
        ArborPathBFSConfig config = new ArborPathBFSConfig();

        IsPlayerSpawn player_spawn = IsPlayerSpawn.GetCurrentPlayerSpawn();

        if (player_spawn == null)
        {
            ArborDebug.LogError("[IsSolid.GetAllWalkablePositionsInCurrentStage] No player spawn in stage [" + Stage.GetCurrentStageID() + "]");
            return new List<Vector2Int>();
        }

        config.start_pos = new Vector2Int(Mathf.RoundToInt(player_spawn.transform.position.x), Mathf.RoundToInt(player_spawn.transform.position.z));

        // The first enemy spawn is the search target, but should_return_all_locations asks the
        // search for every cell it reached, not a single path.
        Vector3Int first_enemy_pos = IsEnemySpawn.GetFirstExistentPoint();
        config.end_pos = new Vector2Int(Mathf.RoundToInt(first_enemy_pos.x), Mathf.RoundToInt(first_enemy_pos.z));

        config.grid = GetBlockGrid();
        config.should_return_all_locations = true;

        return new List<Vector2Int>(ArborPath.FindPathBFS<IsSolid>(config).found_positions);
    }

    public static List<Vector2Int> GetNonSolidPositionsNearPoint(Vector3 point, int number_of_positions)
    {
        Vector2Int point_v2 = new Vector2Int(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.z));
        List<Vector2Int> free_points = GetAllWalkablePositionsInCurrentStage();

        free_points.Remove(point_v2);
        // Orders the free cells nearest first, after the point's own cell has been dropped.
        free_points.Sort(delegate (Vector2Int a, Vector2Int b) { if (Vector2Int.Distance(point_v2, a) < Vector2Int.Distance(point_v2, b)) { return -1; } else { return 1; } });

        ArborDebug.Log("WALKABLE ISSUE for stage [" + Stage.GetCurrentStageID() + "] and num positions [" + free_points.Count + "]");

        // Skips the 8 closest positions, or falls back to the closest ones when no others remain.
        int skip = Mathf.Min(8, free_points.Count);
        // With 12 free cells and 6 requested, 8 are skipped and the 4 that are left are taken. The
        // loop below then repeats the first one until the list holds 6.
        List<Vector2Int> points_selected = free_points.GetRange(skip, Mathf.Min(number_of_positions, free_points.Count - skip));
        if (points_selected.Count == 0)
        {
            points_selected.AddRange(free_points.GetRange(0, Mathf.Min(number_of_positions, free_points.Count)));
        }

        // Pads the list by duplicating the first pick, so callers get the requested count whenever
        // any cell was found; an empty list stays empty.
        while (points_selected.Count > 0 && points_selected.Count < number_of_positions)
        {
            points_selected.Add(points_selected[0]);
        }

        return points_selected;
    }

    void Init()
    {
        if (transform.position.y != 0.5f)
        {
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
        }

        mpb = new MaterialPropertyBlock();
        Transform obj = transform.FindDescendentWithName("object");

        if (obj == null)
        {
            // Without an 'object' child there is nothing to tint, and the block is neither
            // subscribed nor registered in the grid.
            return;
        }

        if (!callback_initialized)
        {
            ArborEventBus.Subscribe<EventSceneTransitionCompleted>(_OnEventSceneTransitionFinished);
            callback_initialized = true;
        }

        mr = obj.GetComponent<MeshRenderer>();
        mr.receiveShadows = false;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

        mr.GetPropertyBlock(mpb);


        float mod = 0.15f;
        Color c = mpb.GetColor("_Color");
        // Adds 0.15 to each colour channel of the current block colour and leaves alpha untouched.
        mpb.SetColor("_Color", c + new Color(mod, mod, mod, 0f));

        mr.SetPropertyBlock(mpb);

        coll = GetComponent<BoxCollider>();
        if (coll == null)
        {
            coll = gameObject.AddComponent<BoxCollider>();
        }

        if (coll != null)
        {
            // A trigger collider lets projectiles detect solids through OnTriggerEnter without a
            // physical collision response.
            coll.isTrigger = true;
        }

        // Makes the collider one cell wide and deep and half a unit tall.
        coll.size = new Vector3(1f, 0.5f, 1f);
        coll.enabled = true;

        int x = Mathf.RoundToInt(transform.position.x);
        int z = Mathf.RoundToInt(transform.position.z);


        _blocks.SetCell(this, x, z);
    }

    void _OnEventSceneTransitionFinished_instancemember(EventSceneTransitionCompleted e)
    {
        Init();
    }

    void Start()
    {
        Init();
        sub_EventSceneTransitionCompleted_instance = ArborEventBus.Subscribe<EventSceneTransitionCompleted>(_OnEventSceneTransitionFinished_instancemember);
    }

    void OnEnable()
    {
        Init();
    }

    void OnDisable()
    {
        coll.enabled = false;
        int x = Mathf.RoundToInt(transform.position.x);
        int z = Mathf.RoundToInt(transform.position.z);
        // Removes the cell at the block's current rounded position, so that position must still
        // match where Init or SetLocation registered it.
        _blocks.RemoveCell(x, z);

        transform.position = new Vector3(transform.position.x, 0, transform.position.z);

        float mod = 1.0f;
        mpb.SetColor("_Color", new Color(mod, mod, mod, 1.0f));
        mr.SetPropertyBlock(mpb);
    }

    void OnDestroy()
    {
        ArborEventBus.Unsubscribe<EventSceneTransitionCompleted>(sub_EventSceneTransitionCompleted_instance);
    }

    public void SetLocation(Vector3Int pos)
    {
        transform.position = new Vector3(pos.x, transform.position.y, pos.z);
        _blocks.SetCell(this, pos.x, pos.z);
    }
}
