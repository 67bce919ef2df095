/*
 * Declares a MoonSharp user-data type that exposes no members to Lua.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborMonetizationManagerLuaProxy
{
}
