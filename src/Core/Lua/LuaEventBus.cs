/*
 * Lets Lua subscribe script functions to string topics and publish string messages on them through
 * ArborEventBus.
 */
using MoonSharp.Interpreter;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborEventBusLuaProxy
{
    public delegate void Callback <T>(T t);
    
    public static void Subscribe(string topic, ScriptFunctionDelegate callback)
    {
        ArborEventBus.Subscribe(topic, callback);
    }
    
    public static void Publish(string topic, string msg)
    {
        ArborEventBus.Publish(topic, msg);
    }
}
