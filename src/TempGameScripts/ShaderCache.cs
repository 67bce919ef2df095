/*
 * Finds shaders by name on first request and keeps them in a static dictionary. A failed lookup is
 * cached as null, so later calls log the error again but never search again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderCache : MonoBehaviour
{
    private static Dictionary<string, Shader> _cache = new Dictionary<string, Shader>();

    public static Shader GetShader(string shader_path)
    {
        if (!_cache.ContainsKey(shader_path))
        {
            _cache[shader_path] = Shader.Find(shader_path);
        }

        if (_cache[shader_path] == null)
        {
            ArborDebug.LogError("[ShaderCache] Failed to locate shader at path [" + shader_path + "]");
        }

        return _cache[shader_path];
    }
}
