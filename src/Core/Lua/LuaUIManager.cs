/*
 * Lets Lua create a fresh ArborMenuConfig and pass a filled-in config to
 * ArborUIManager.RequestMenu.
 */
using MoonSharp.Interpreter;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborUIManagerLuaProxy
{
    public static void RequestMenu(ArborMenuConfig config)
    {
        ArborUIManager.RequestMenu(config);
    }
    
    public static ArborMenuConfig GetMenuConfig()
    {
        return new ArborMenuConfig();
    }
}
