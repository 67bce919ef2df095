/*
 * Wraps the Unity Transform given at construction so Lua can read and write its world-space
 * position.
 */
using UnityEngine;

using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class TransformLuaProxy
{
    private Transform t;
    
    public Vector3 position 
    {
        get
        {
            return t.position;
        }
        set
        {
            t.position = value;
        }
    }
    
    public TransformLuaProxy(Transform _t)
    {
        t = _t;
    }
}
