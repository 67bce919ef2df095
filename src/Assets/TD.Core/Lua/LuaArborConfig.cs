/*
 * Gives Lua two helpers: config lookups by key and sheet, passed unchanged to ArborConfig.DB and
 * DBFloat, and the straight-line distance between two 3D points.
 */
using UnityEngine;
using MoonSharp.Interpreter;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborConfigLuaProxy 
{
    public string DB(string key, string sheet_name)
    {
        return ArborConfig.DB(key, sheet_name);
    }
    
    public float DBFloat(string key, string sheet_name)
    {
        return ArborConfig.DBFloat(key, sheet_name);
    }
}

[Preserve, MoonSharpUserData]
public class VectorLuaProxy
{
    public float Distance(Vector3 a, Vector3 b)
    {
        return Vector3.Distance(a,b);
    }
}
