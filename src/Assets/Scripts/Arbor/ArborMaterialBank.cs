/*
 * Maps string ids to materials assigned in the Inspector through a static cache. The first
 * instance survives scene loads and fills the cache once. GetMaterial also triggers that fill,
 * which needs an instance to exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArborMaterialBank : MonoBehaviour
{
    private static ArborMaterialBank _instance;

    public List<MaterialBankEntry> materials = new List<MaterialBankEntry>();

    private static Dictionary<string, Material> _material_cache = new Dictionary<string, Material>();
    private static bool initialized = false;

    public void Awake()
    {
        EstablishSingleton();
        // Also runs in a duplicate whose GameObject is being destroyed; the initialized flag makes
        // that call a no-op.
        Initialize();
    }

    private void EstablishSingleton()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private static void Initialize()
    {
        if (initialized)
            return;

        // If two entries share an id, the later one wins.
        for (int i = 0; i < _instance.materials.Count; i++)
            _material_cache[_instance.materials[i].id] = _instance.materials[i].m;

        initialized = true;
    }

    public static Material GetMaterial(string id)
    {
        Initialize();
        // A missing id is logged, and the following indexer then throws KeyNotFoundException.
        if (!_material_cache.ContainsKey(id))
            ArborDebug.LogError("[ArborMaterialBank] Failed to locate material with id [" + id + "]");
        return _material_cache[id];
    }
}

[System.Serializable]
public class MaterialBankEntry
{
    public Material m;
    public string id;
}
