/*
 * Routes Lua log and error messages to ArborDebug.Log and ArborDebug.LogError, passing each string
 * unchanged.
 */
using UnityEngine;

using UnityEngine.Scripting;  
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class DebugLuaProxy
{
   

    public void Log(string s)
    {
        
        ArborDebug.Log(s);
    }
    
    public void LogError(string s)
    {
        ArborDebug.LogError(s);
    }

    public void Assert(bool b)
    {
    }
}
