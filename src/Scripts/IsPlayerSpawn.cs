/*
 * Keeps one player spawn per stage in a static map. When a spawn registers in Awake, it creates
 * the selected character's unit at its rounded x and negated z, but only if the current gameplay
 * config asks for a player. OnDestroy removes the stage's entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class IsPlayerSpawn : MonoBehaviour
{
    static Dictionary<string, IsPlayerSpawn> stage_to_player_spawn = new Dictionary<string, IsPlayerSpawn>();

    new string stage = "-1";

    public static IsPlayerSpawn GetCurrentPlayerSpawn()
    {
        if (!stage_to_player_spawn.ContainsKey(Stage.GetCurrentStageID()))
        {
            return null;
        }

        return stage_to_player_spawn[Stage.GetCurrentStageID()];
    }

    void Awake()
    {
        stage = Stage.GetCurrentStageID();

        // A duplicate in the same stage only logs and returns, so it neither registers nor spawns.
        // Because it holds the same stage key, its OnDestroy still removes the first spawn's
        // entry.
        if (stage_to_player_spawn.ContainsKey(stage))
        {
            ArborDebug.LogError("[IsPlayerSpawn.Start] It appears I am a second IsPlayerSpawn tile in stage [" + stage + "]. This is not allowed.");
            return;
        }

        ArborDebug.Log("WALKABLE ISSUE. Now creating playerspawn for stage [" + stage+"]");
        // register as the singleton player spawn
        stage_to_player_spawn.Add(stage, this);
        
        int selected_id = Character.GetSelectedCharacterID();

        if (!GameplayManager.GetCurrentGameplayConfig().should_spawn_player) { return; }
        UnitLuaProxy._Create(Character.GetUnitIDForCharacter(selected_id), Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(-transform.position.z), true, "enemy", null, null, Character.GetCharacterData(selected_id));
    }

    void OnDestroy()
    {
        if (stage_to_player_spawn.ContainsKey(stage))
        {
            stage_to_player_spawn.Remove(stage);
        } 
        ArborDebug.Log("WALKABLE ISSUE. Now Removing playerspawn for stage [" + stage + "]");
    }
}
