/*
 * Exposes character queries to Lua scripts through MoonSharp. Each method, instance or static,
 * forwards directly to Character.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
/// Preserve keeps Unity's code stripping from removing a type that is reached only from Lua;
/// MoonSharpUserData registers it with MoonSharp.
/// </summary>
[Preserve]
[MoonSharpUserData]
public class CharacterLuaProxy {
	public Dictionary<string, string> GetCharacterData(int char_id) {
		return Character.GetCharacterData(char_id);
	}

	/// <summary>
	/// Returns the selected character's ID, despite the "player" name.
	/// </summary>
	public int GetSelectedPlayerID() {
		return Character.GetSelectedCharacterID();
	}

	public int GetLives() {
		return Character.GetLives();
	}

	public static int GetCurrentLevel() {
		return Character.GetCurrentLevel();
	}

	public static int GetCurrentRank() {
		return Character.GetCurrentRank();
	}

	public static int GetExtraExp() {
		return Character.GetCurrentExtraExp();
	}

	public static int GetNeededExp() {
		return Character.GetCurrentNeededExp();
	}

	public static Sprite GetPlayerUnitLivesSprite() {
		return Character.GetPlayerUnitLivesSprite();
	}
}
