/*
 * Lets Lua open the payments view by running ArborPaymentsManager.Show as a coroutine through
 * ArborCoroutine.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

[Preserve, MoonSharpUserData]
public class ArborPaymentsManagerLuaProxy
{
    public static void Show()
    {
        ArborCoroutine.ArborStartCoroutine(ArborPaymentsManager.Show(), null, "");
    }
}
