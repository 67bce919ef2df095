/*
 * Lets Lua read the current scene name and request a fading transition to a named scene through
 * SceneTransitionManager.
 */
using MoonSharp.Interpreter;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborSceneManagerLuaProxy
{
    public static string GetActiveSceneName()
    {
        return SceneTransitionManager.GetCurrentSceneName();
    }
    
    public static void RequestFade(string scene)
    {
        SceneTransitionManager.RequestSceneTransitionFade(scene, null, true);
    }
}
