/*
 * Exposes GameObject find, destroy, keep-alive and instantiate operations to Lua. Found or created
 * objects are wrapped in ThisGameObjectLuaProxy, which gives scripts the object's name and a
 * position lookup by child name.
 */
using UnityEngine;

using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class GameObjectLuaProxy
{
    public static void Destroy(GameObject g)
    {
        UnityEngine.GameObject.Destroy(g);
    }
    
    public static ThisGameObjectLuaProxy Find(string gameobject_name)
    {
        return new ThisGameObjectLuaProxy(GameObject.Find(gameobject_name));
    }
    
    public static void DontDestroyOnLoad(GameObject g)
    {
        UnityEngine.GameObject.DontDestroyOnLoad(g);
    }
    
    public static ThisGameObjectLuaProxy Instantiate(GameObject g)
    {
        // The copy goes under the main camera at ground height; for example, a camera at (4, 10,
        // -6) gives (4, 0, -6). This needs a camera tagged MainCamera.
        Vector3 pos = new Vector3(Camera.main.transform.position.x, 0, Camera.main.transform.position.z);
        return Instantiate(g, pos);
    }
    
    public static ThisGameObjectLuaProxy Instantiate(GameObject g, Vector3 position)
    {
        return new ThisGameObjectLuaProxy(GameObject.Instantiate(g, position, Quaternion.identity));
    }
}

[Preserve, MoonSharpUserData]
public class ThisGameObjectLuaProxy
{
    public GameObject g;
    public string name { get { return g.name; } }
    
    public ThisGameObjectLuaProxy(GameObject _g)
    {
        g = _g;
    }
    
    private Vector3 previous_pos = Vector3.zero;
    /// <summary>
    /// Looks up a direct child or path under the gameplay container; when none is found it returns
    /// the last position this wrapper found, or zero if none.
    /// </summary>
    public Vector3 GetPositionByName(string gameobject_name)
    {
        Transform t = TDUtilities.GetGameplayContainerTransform().Find(gameobject_name);
        if(t == null)
        {
            return previous_pos;
        }
        previous_pos = t.position;
        return previous_pos;
    }

}
