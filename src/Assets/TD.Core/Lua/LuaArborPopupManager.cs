/*
 * Lets Lua scripts open a popup by passing a message to ArborPopupManager.Create.
 */
using UnityEngine;
using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class ArborPopupManagerLuaProxy
{
    public static void Create(string msg)
    {
        ArborPopupManager.Create(msg);
    }
}
