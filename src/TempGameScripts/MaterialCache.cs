/*
 * Loads materials from Resources by path on first request and keeps them in a static dictionary. A
 * failed load is cached as null, so later calls log the error again but never retry the load.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialCache : MonoBehaviour
{
    private static Dictionary<string, Material> _cache = new Dictionary<string, Material>();

    public static Material GetMaterial(string mat_path)
    {
        if (!_cache.ContainsKey(mat_path))
        {
            _cache[mat_path] = Resources.Load<Material>(mat_path);
        }

        if (_cache[mat_path] == null)
        {
            ArborDebug.LogError("[MaterialCache] Failed to locate Material at path [" + mat_path + "]");
        }

        return _cache[mat_path];
    }
}
