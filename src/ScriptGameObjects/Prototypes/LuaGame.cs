using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
[UnityEngine.Scripting.Preserve]
//actually known as "controller". we call it "game" in naming mostly to be thematic - scripters will use
//the variable name game
//this is the interface that lua uses to run basically anything to do with the "game"
//so like anything that's the actual game being played during actual gameplay
//ex: not running the deck builder or opening a dialog for saying hello

public class LuaGame {
}
