using MoonSharp.Interpreter;
using UnityEngine.Scripting;

//A lot of the useful functions for ArborUserManager are all async, which would result in unnecessary
// complications for Lua. This is more simple and often times more safe, because it is working off the last known
// user data from either a user sync, or a purchase, or a transaction in which the user data was affected. 
[Preserve, MoonSharpUserData]
public class ArborUserManagerLuaProxy
{
    public static int GetLastKnownPremiumCurrency()
    {
        return ArborUserManager.GetLastKnownPremiumCurrency();
    }
}
