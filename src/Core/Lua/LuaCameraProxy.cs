using UnityEngine;

using UnityEngine.Scripting;
using MoonSharp.Interpreter;

[Preserve, MoonSharpUserData]
public class CameraLuaProxy
{
    private static Camera c;
    
    /// <summary>
    /// Returns the camera last given to the constructor; otherwise it looks up Camera.main and
    /// caches it, looking again once that camera is destroyed.
    /// </summary>
    public static Camera main { 
        get
        {
            if(c == null)
            {
                c = Camera.main;
            }
            return c;
        }
    }
    
    public CameraLuaProxy(Camera _c)
    {
        c = _c;
    }
}
