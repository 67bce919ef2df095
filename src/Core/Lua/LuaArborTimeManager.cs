using UnityEngine;
using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class TimeManagerLuaProxy
{
    public static void SetTimeFactor(float f)
    {
    }

    public static void SetTimeFactor(float f, float t)
    {
    }

    public static float GetTimeFactor()
    {
        return 1;
    }
    
    public static float GetTime()
    {
        return ArborTimeManager.GetTime();
    }
    
    public static void SetResetTime(float f, float t)
    {
        ArborTimeManager.SetResetTime(f, t);
    }

    public static float GetDeltaTime()
    {
        return ArborTimeManager.GetDeltaArborTime();
    }
}
