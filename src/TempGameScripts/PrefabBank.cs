/*
 * Keeps one persistent instance whose inspector list of id and prefab pairs becomes a static
 * lookup. The lookup is built once, on the first Awake or GetPrefab call. Instantiate places a
 * copy at a position with no rotation.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabBankEntry{
    public GameObject p;
    public string id;
}

public class PrefabBank : MonoBehaviour
{
    public List<PrefabBankEntry> prefabs = new List<PrefabBankEntry>();

    private static PrefabBank _instance;
    private static Dictionary<string, GameObject> _prefab_cache = new Dictionary<string, GameObject>();

    private static bool initialized = false;

    public void Awake()
    {
        if (_instance != null && _instance != this) {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;

        DontDestroyOnLoad(this.gameObject);

        Initialize();
    }

    /// <summary>
    /// The static flag makes this run once per session. It needs _instance to be set, so a
    /// GetPrefab call before any Awake throws.
    /// </summary>
    static void Initialize(){
        if(initialized)
            return;

        for(int i = 0; i < _instance.prefabs.Count; i++){
            // Ids are case-sensitive, and the last entry wins when ids are duplicated.
            _prefab_cache[_instance.prefabs[i].id] = _instance.prefabs[i].p;
        }

        initialized = true;
    }

    public static GameObject GetPrefab(string id)
    {
        Initialize();

        // The error is logged, but the indexer below still throws KeyNotFoundException for an
        // unknown id.
        if (!_prefab_cache.ContainsKey(id))
        {
            ArborDebug.LogError("[PrefabBank] Failed to locate prefab with id [" + id + "]");
        }

        return _prefab_cache[id];
    }

    public static GameObject Instantiate(string id, Vector3 position)
    {
        return GameObject.Instantiate(GetPrefab(id), position, Quaternion.identity);
    }
}
