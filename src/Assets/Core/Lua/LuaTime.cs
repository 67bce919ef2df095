/*
 * Exposes Unity's frame clock to Lua as read-only properties; each read returns the current
 * Time.time or Time.deltaTime.
 */
using UnityEngine;
using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class TimeLuaProxy
{
    private static float GetTime()
    {
        return Time.time;
    }
    
    private static float GetDeltaTime()
    {
        return Time.deltaTime;
    }
    
    public float time { get { return GetTime(); } }
    public float deltaTime { get { return GetDeltaTime(); } }
}
