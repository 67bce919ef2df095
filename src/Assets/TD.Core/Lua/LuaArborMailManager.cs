/*
 * Gives Lua static access to the unread-mail count and a mailbox request, both passed directly to
 * ArborMailManager.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Scripting;

[Preserve, MoonSharpUserData]
public class ArborMailManagerLuaProxy
{
    public static int GetNumUnreadMail() { return ArborMailManager.GetNumUnreadMail(); }
    public static void RequestMailbox() { ArborMailManager.RequestMailbox(); }
}
