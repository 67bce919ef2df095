/*
 * Keeps one persistent instance that turns a list of named animation curves set in the inspector
 * into a static lookup that ignores case, used by GetEase. A lookup made before Awake, or for an
 * unknown name, logs an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ArborEase{
    public string name;
    public AnimationCurve ease;
}

public class ArborEaseBank : MonoBehaviour
{
    public List<ArborEase> eases = new List<ArborEase>();

    private static ArborEaseBank instance;

    private static Dictionary<string, AnimationCurve> _eases = new Dictionary<string, AnimationCurve>();

    void Awake()
    {
        if (instance != null && instance != this) {

            Destroy(this.gameObject);
            return;
        }
        instance = this;

        DontDestroyOnLoad(instance);

        foreach(var e in eases)
        {
            // Keys are lowercased, so names that differ only in case collide and the later entry
            // in the list wins.
            _eases[e.name.ToLowerInvariant()] = e.ease;
        }
    }

    public static AnimationCurve GetEase(string name)
    {
        string lower_name = name.ToLowerInvariant();

        if (_eases.ContainsKey(lower_name))
        {
            return _eases[lower_name];
        }

        ArborDebug.LogError("Specified a non-existent Ease.");
        return null;
    }
}
