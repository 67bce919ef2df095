/*
 * Marks an enemy spawn cell and keeps a static registry of all live spawns. Awake registers each
 * spawn in creation order and under an "x_z" key taken from its rounded position; OnDestroy
 * removes it. The static lookups prune destroyed entries before picking. A missing or unknown
 * spawn logs an error and falls back to the first spawn or to the zero cell.
 */
using UnityEngine;
using System.Collections.Generic;

public class IsEnemySpawn : MonoBehaviour
{
    static Dictionary<string, IsEnemySpawn> _points = new Dictionary<string, IsEnemySpawn>();
    static List<IsEnemySpawn> _in_order = new List<IsEnemySpawn>();

    public Color base_color = Color.red;
    string key;

    static void _Prune()
    {
        // Destroyed components compare equal to null under Unity's overload, so this drops spawns
        // that are already gone.
        _in_order.RemoveAll(p => p == null);
    }

    public static string GetRandomPoint()
    {
        _Prune();
        if (_in_order.Count == 0)
        {
            ArborDebug.LogError("[IsEnemySpawn.GetRandomPoint] No enemy spawn in stage [" + Stage.GetCurrentStageID() + "]");
            return "";
        }
        return _in_order[Random.Range(0, _in_order.Count)].key;
    }

    public static bool DoesThereExistPoint(string location)
    {
        // Also false when the stored component was destroyed but not yet removed.
        return location != null && _points.ContainsKey(location) && _points[location] != null;
    }

    public static IsEnemySpawn GetSpawnPoint(string location)
    {
        return DoesThereExistPoint(location) ? _points[location] : null;
    }

    public static Vector3Int GetPoint(string location)
    {
        if (!DoesThereExistPoint(location))
        {
            ArborDebug.LogError("[IsEnemySpawn.GetPoint] No enemy spawn at [" + location + "]");
            return GetFirstExistentPoint();
        }
        return _points[location].GetCell();
    }

    public static Vector3Int GetFirstExistentPoint()
    {
        _Prune();
        if (_in_order.Count == 0)
        {
            ArborDebug.LogError("[IsEnemySpawn.GetFirstExistentPoint] No enemy spawn in stage [" + Stage.GetCurrentStageID() + "]");
            return Vector3Int.zero;
        }
        return _in_order[0].GetCell();
    }

    public static List<ObjectPositionPair> GetEnemySpawnPoints()
    {
        _Prune();
        List<ObjectPositionPair> result = new List<ObjectPositionPair>();
        foreach (IsEnemySpawn p in _in_order)
        {
            result.Add(new ObjectPositionPair(p.gameObject, p.transform.position));
        }
        return result;
    }

    Vector3Int GetCell()
    {
        // Rounds to whole cells and drops the height; e.g. (3.4, 1, -2.6) becomes (3, 0, -3).
        return new Vector3Int(Mathf.RoundToInt(transform.position.x), 0, Mathf.RoundToInt(transform.position.z));
    }

    void Awake()
    {
        _Prune();
        Vector3Int cell = GetCell();
        // Two spawns on the same rounded cell share a key. The later one replaces the earlier one
        // in _points, but both stay in _in_order.
        key = cell.x + "_" + cell.z;
        // each spawn point gets its own hue, spread by the golden ratio
        base_color = Color.HSVToRGB((_in_order.Count * 0.618034f) % 1f, 0.8f, 1f);
        _points[key] = this;
        _in_order.Add(this);
    }

    void OnDestroy()
    {
        // Removes the key only if it still maps to this spawn, so destroying a replaced spawn
        // leaves the newer entry in place.
        if (key != null && _points.ContainsKey(key) && _points[key] == this)
        {
            _points.Remove(key);
        }
        _in_order.Remove(this);
    }

    // Rings the spawn point in its colour, as the stage intro shows where enemies will come from.
    public void MakeVisible()
    {
        // Alpha 0.7 keeps the ring see-through.
        Color c = new Color(base_color.r, base_color.g, base_color.b, 0.7f);
        VisibilityCircleManager.Create(new VisibilityScanRequest(transform.position + Vector3.up * 0.4f, 1.5f, c, 1.5f, 0.1f), "enemy_spawn_" + key);
    }
}
