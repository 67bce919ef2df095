/*
 * Lets Lua set the simulation speed and read game time through ArborTimeManager. The factor is
 * stored as a whole, non-negative number so it can be read back and restored. A timed change
 * restores the previous factor only if no newer change came after it.
 */
using UnityEngine;
using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class TimeManagerLuaProxy
{
    // Simulation frames per rendered frame; the factor is whole frames (0 pauses the simulation).
    private static int time_factor = 1;
    /// <summary>
    /// Counts SetTimeFactor calls; each pending restore compares the count it captured with this
    /// one.
    /// </summary>
    private static int time_factor_request = 0;

    public static void SetTimeFactor(float f)
    {
        time_factor_request++;
        // Example: 2.6 rounds to 3, and -1 clamps to 0.
        time_factor = Mathf.Max(0, Mathf.RoundToInt(f));
        ArborTimeManager.SetSimFramesPerRender(time_factor);
    }

    // Sets the factor for t seconds, then returns to the factor in force before.
    public static void SetTimeFactor(float f, float t)
    {
        int previous = time_factor;
        SetTimeFactor(f);
        ArborCoroutine.ArborStartCoroutine(RestoreTimeFactorAfter(previous, t, time_factor_request));
    }

    private static System.Collections.IEnumerator RestoreTimeFactorAfter(int previous, float t, int request)
    {
        yield return new WaitForSeconds(t);
        // Example: SetTimeFactor(3, 5) followed by SetTimeFactor(2) moves the counter on, so the
        // 5-second timer leaves factor 2 in place.
        if (request == time_factor_request)
        {
            SetTimeFactor(previous);
        }
    }

    public static float GetTimeFactor()
    {
        return time_factor;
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
