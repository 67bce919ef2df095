/*
 * Gives Lua random(lower, higher) with both ends included: random(1, 6) yields 1 to 6.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class MathLuaProxy {


	public int random (int lower, int higher)
	{
		return UnityEngine.Random.Range(lower, higher + 1);
	}
}
