using UnityEngine;
using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class ArborSpeechManagerLuaProxy
{
    // Creates a speech bubble emanating from target.
    public static void CreateBubble(string msg, Transform target)
    {
        // Create a speech bubble 2m above the center of target.
        ArborSpeechManager.CreateBubble(msg, target, Vector2.up * 2f);
    }
}
