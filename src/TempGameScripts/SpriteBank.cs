/*
 * Turns an inspector list of id and sprite pairs into a static lookup that is built once, on the
 * first Awake or GetSprite call.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpriteBankEntry{
    public Sprite s;
    public string id;
}

public class SpriteBank : MonoBehaviour
{
    public List<SpriteBankEntry> sprites = new List<SpriteBankEntry>();

    private static SpriteBank _instance;
    private static Dictionary<string, Sprite> _sprite_cache = new Dictionary<string, Sprite>();
    
    private static bool initialized = false;

    public void Awake()
    {
        // Every instance overwrites _instance, but only the first instance's list is read, because
        // Initialize runs once.
        _instance = this;
        Initialize();
    }

    static void Initialize(){
        if(initialized)
            return;

        for(int i = 0; i < _instance.sprites.Count; i++){
            _sprite_cache[_instance.sprites[i].id] = _instance.sprites[i].s;
        }

        initialized = true;
    }

    public static Sprite GetSprite(string id)
    {
        Initialize();
        // An unknown id throws KeyNotFoundException. Ids are case-sensitive.
        return _sprite_cache[id];
    }
}
