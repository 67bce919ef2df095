/*
 * Exposes game operations to Lua scripts as MoonSharp user data, with most members forwarding to
 * an existing manager. Static _Create methods take the full argument list, while instance Create
 * methods fill in defaults for the Lua side. Units and towers have their y negated before
 * creation, while items and props only cast floats to int. Unit creation goes through several
 * steps in turn: team, avatar setup, extra data, team-specific movement, then Lua behaviour
 * scripts from the config sheets. Lua callbacks are wrapped in lambdas that call them only when
 * they were supplied.
 */
using Arbor.Utilitys;
using MoonSharp.Interpreter;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class UnitLuaProxy
{
    /// <summary>
    /// Static counter shared by every call, giving non-player units the keys "unit_0", "unit_1" and
    /// so on; nothing here resets it.
    /// </summary>
    static int unit_no = 0;
    public static GameObject _Create(int unit_type_id, int x, int y, bool player_unit = false, string team_name = "enemy", string component_set = null, string parameters = null, Dictionary<string, string> extra_data = null)
    {
        // This forces the team to "player", so the later check for player team without player_unit
        // only matches allied non-avatar units.
        if(player_unit)
        {
            team_name = "player";
        }

        // Unknown types return before a counter value is used; a failure inside Unit.Create still
        // uses one up.
        if(!Unit.DoesUnitTypeExist(unit_type_id))
        {
            return null;
        }

        string entity_key = "";
        if (player_unit)
        {
            entity_key = Unit.GetCurrentPlayerEntityKey();
        }
        else
        {
            entity_key = "unit_" + unit_no;
            unit_no++;
        }

               
        // The y is negated here. Create(unit_id) passes -round(p.y), so a spawn point at y = 3
        // arrives as -3 and is flipped back to 3.
        var u = Unit.Create(unit_type_id, x, -y, team_name, entity_key);
        if(u == null)
        {
            ArborDebug.LogError("[LuaScript._Create] Unit creation failed for entity key [" + entity_key + "]");
            return null;
        }

        // Other members of this file look units up by this name through Transform.Find, so the key
        // or "player" is what Lua must pass to them.
        u.name = entity_key;

        if (player_unit)
        {
            u.name = "player";
        }

        // Units on the "npc" team or with an empty team name get a WatchUnitInterest started with
        // a null argument.
        if (team_name == "npc" || team_name == "")
        {
            
            u.GetComponent<HasBrain>().StartInterest<WatchUnitInterest>(new WatchUnitInterest(null));
        }


        if (player_unit)
        {
            //Add component to mark this unit as controlled by the player
            u.AddComponent<IsPlayerAvatar>();

            //Look at unit...
            Vector3 pos = new Vector3(u.transform.position.x, u.transform.position.y, Camera.main.transform.position.z);
            
           

            ArborParallaxManager.RefreshInitialCamPosition();

            //Change the layer of the player unit to avoid collision except with terrain
            u.layer = LayerMask.NameToLayer("player");



            u.AddComponent<DesiredPositionIsCursorMarker>();
            u.AddComponent<ShouldFollowUserDirection>();

            // Object.Destroy is deferred to the end of the frame, so the component still exists
            // for the rest of this frame.
            GameObject.Destroy(u.GetComponent<IgnoreCursorWhenOpponentNear>());

        }



        // Extra data is applied before the behaviour scripts below are attached.
        if (extra_data != null)
        {
            u.GetComponent<HasData>().SetDataBatch(extra_data);
        }

        // Allied non-avatar units stop following the avatar and chase the nearest opponent. The
        // guard avoids a duplicate chase component, but AffCommandMoveTo is added without a check.
        if(team_name == "player" && !player_unit)
        {
            DesiredPositionIsPlayerAvatar dppipa = u.GetComponent<DesiredPositionIsPlayerAvatar>();
            if(dppipa != null)
            {
                GameObject.Destroy(dppipa);
            }

            if(u.GetComponent<DesiredPositionIsNearestOpponent>() == null)
            {
                u.AddComponent<DesiredPositionIsNearestOpponent>();
            }

            //Add ability to allow user to move this unit
            u.AddComponent<AffCommandMoveTo>();
        }
        





        if (component_set != null)
        {
            // component_set is a key in db_component_sets whose value is a comma-separated list of
            // keys into db_behavior_components. For example, "a, b" adds two LuaScript components,
            // each trimmed and each given the same parameters string.
            string[] size_strings = ArborConfig.DB(component_set.Trim(), "db_component_sets").Split(new char[] { ',' });
            for(int i = 0; i < size_strings.Length; i++) 
            {
                string clip = ArborConfig.DB(size_strings[i].Trim(), "db_behavior_components");
                var ls = u.AddComponent<LuaScript>();
                ls.SetScriptText(clip);
                if(parameters != null)
                {
                    ls.SetParameters(parameters);
                }
                
            }
        }

        return u;
    }

    public void Create(int unit_id, int x, int y, bool player_unit = false)
    {
        //can't use default params lua side for this function, so override...
        _Create(unit_id, x, y, player_unit, "enemy" ,null , null);
    }

    public void Create(int unit_id)
    {
        //Find enemy spawn points and try to make an enemy on one of them.  If no enemy spawn points, just don't do anything.

        List<ObjectPositionPair> spawn_points = IsEnemySpawn.GetEnemySpawnPoints();

        if(spawn_points.Count <= 0)
        {
            return;
        }



        // The integer overload excludes its upper bound, so r is a valid index from 0 to Count -
        // 1.
        int r = UnityEngine.Random.Range(0, spawn_points.Count);


        // Spawn positions are rounded to whole cells; 2.6 becomes 3.
        var unit_pos = new Vector2Int(Mathf.RoundToInt(spawn_points[r].p.x), Mathf.RoundToInt(spawn_points[r].p.y));
        Create(unit_id, unit_pos.x, -unit_pos.y, false);
    }

   

    
}






[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class TowerLuaProxy
{
    /// <summary>
    /// The y is negated as in unit creation.
    /// </summary>
    public static GameObject _Create(int tower_id, int x, int y, bool player_purchase = false, string team = "player")
    {
        return Tower.Create(tower_id, x, -y, player_purchase, team);
    }

    public void Create(int tower_id, int x, int y)
    {
        _Create(tower_id, x, y); //no player purchase
    }
}


[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ModeLuaProxy
{

    

}


[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ItemLuaProxy
{
    /// <summary>
    /// The casts truncate toward zero with no y flip, so 2.7 becomes 2 and -1.5 becomes -1.
    /// </summary>
    public static GameObject _Create(int item_id, float x, float y, int quantity = 1, string data = "")
    {
        return Item.Create(item_id, (int)x, (int)y, quantity, data);
    }

    /// <summary>
    /// The int arguments convert implicitly to the float parameters of _Create.
    /// </summary>
    public void Create(int item_id, int x, int y, int quantity = 1, string data = "")
    {
        _Create(item_id, x, y, quantity, data);
    }

    public static void ChangeItemInInventory(string unit_instance_name, int item_id, int change_quantity)
    {
        // Transform.Find with a plain name searches only the direct children of the gameplay
        // container.
        Transform unit_transform = TDUtilities.GetGameplayContainerTransform().Find(unit_instance_name);
        if (unit_transform == null)
        {
            ArborDebug.LogError("[ItemLuaProxy] Failed to find unit instance gameobject with name [" + unit_instance_name + "]");
            return;
        }

        EntityInfo ei = unit_transform.GetComponent<HasData>().GetEntity();
        if (ei == null)
        {
            ArborDebug.LogError("[ItemLuaProxy] gameobject [" + unit_instance_name + "] exists but does not have a HasData component.");
            return;
        }


        Item.ChangeItemInInventory(ei, item_id, change_quantity);
    }

}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class PropLuaProxy
{
    public static GameObject _Create(int prop_id, float x, float y, string data = "")
    {
        return Prop.Create(prop_id, (int)x, (int)y, data);
    }

    public void Create(int prop_id, int x, int y, string data = "")
    {
        _Create(prop_id, x, y, data);
    }

}


[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class StageLuaProxy
{
    public static void _Load(string stage_id)
    {
        ArborDebug.Log("=========================LOADING STAGE " + stage_id);
        

        // Only the stage id is set on the load config; the other fields keep their defaults.
        GameplayManager.LoadGameplay(new LoadGameplayConfig() { desired_stage = stage_id });
    }

    public void Load(string stage_id)
    {
        _Load(stage_id);
    }

    public static string GetCurrentStageID()
    {
        return Stage.GetCurrentStageID();
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class AILuaProxy
{
    /// <summary>
    /// The unit that this proxy steers and whose vision and position are used.
    /// </summary>
    UnityEngine.GameObject g;
    public void SetDesiredPosition(Vector3 pos) { g.GetComponent<HasDesiredPosition>().SetDesiredPosition(pos); }

    /// <summary>
    /// The last seen data snapshot of each target, keyed by its HasData component and kept per
    /// proxy instance.
    /// </summary>
    Dictionary<HasData, Dictionary<string, string>> unit_memory = new Dictionary<HasData, Dictionary<string, string>>();

    public AILuaProxy(GameObject _g) { g = _g; }

    public void SetAggressive(bool b)
    {
        if(b)
        {
            g.AddComponent<DesiredPositionIsNearestOpponent>();
        }
        else
        {
            DesiredPositionIsNearestOpponent c = g.GetComponent<DesiredPositionIsNearestOpponent>();
            if(c != null)
            {
                GameObject.Destroy(c);
            }
        }
    }


    /// <summary>
    /// The method returns the target's live position when it is within sight, otherwise its last
    /// remembered position, otherwise this unit's own position. For example, with a sight distance
    /// of 5 and a target 3 away, the live data is returned and stored.
    /// </summary>
    public Vector3 LocateVisibleGameobject(string gameobject_name)
    {
        Transform t = TDUtilities.GetGameplayContainerTransform().Find(gameobject_name);
        if(t == null)
        {
            return g.transform.position;
        }

        HasData hasdata = t.GetComponent<HasData>();

        

        if(Vector3.Distance(g.transform.position, t.position) <= g.GetComponent<HasVision>().GetSightDistance())
        {
            MemorizeTarget(t.gameObject);
            // The position comes from the target's "xpos", "ypos" and "zpos" data entries, not
            // from its transform.
            return new Vector3(hasdata.GetDatumFloat("xpos"), hasdata.GetDatumFloat("ypos"), hasdata.GetDatumFloat("zpos"));
        }
        else
        {
            if(unit_memory.ContainsKey(hasdata))
            {
                // The stored values are strings; parsing with the invariant culture reads "1.5"
                // the same under any system locale.
                return new Vector3(float.Parse(unit_memory[hasdata]["xpos"], System.Globalization.CultureInfo.InvariantCulture), float.Parse(unit_memory[hasdata]["ypos"], System.Globalization.CultureInfo.InvariantCulture), float.Parse(unit_memory[hasdata]["zpos"], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                return g.transform.position;
            }
        }
        
    }

    void MemorizeTarget(GameObject target)
    {
        HasData hasdata = target.GetComponent<HasData>();
        if(hasdata == null)
        {
            return;
        }

        // Copying the dictionary freezes the snapshot, so later changes to the target's data don't
        // alter the remembered values.
        unit_memory[hasdata] = new Dictionary<string, string>(hasdata.GetData());

    }


        
}


[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class TeamLuaProxy
{
    HasTeam t;

    /// <summary>
    /// The default range of 9 is replaced by the unit's "dst" datum whenever a team component is
    /// present.
    /// </summary>
    public Vector3 GetNearestOpponentPosition(float dst = 9)
    {
        string team_name = UnityEngine.Random.Range(0, 999999).ToString();
        if(t != null)
        {
            team_name = t.GetTeamName();
        }

        if(t != null)
        {
            dst = t.GetComponent<HasData>().GetDatumFloat("dst");
        }


        if(t == null)
        {
            return Vector3.zero;
        }

        List<HasTeam> opponents = HasTeam.GetVisibleOpponentsWithinRange(team_name, t.transform.position, dst);
        if(opponents.Count <= 0)
        {
            return t.transform.position;
        }

        // This is a linear minimum search; on equal distances the first opponent in the list is
        // kept.
        float closest_dst = float.MaxValue;
        HasTeam nearest_opponent = opponents[0];

        foreach(var o in opponents)
        {
            var newdst = Vector3.Distance(t.transform.position, o.transform.position);
            if(newdst < closest_dst)
            {
                closest_dst = newdst;
                nearest_opponent = o;
            }
        }

        return nearest_opponent.transform.position;
    }

    /// <summary>
    /// A null GameObject leaves t null, so GetNearestOpponentPosition returns Vector3.zero.
    /// </summary>
    public TeamLuaProxy(GameObject _g)
    {
        if(_g == null)
        {
            return;
        }

        t = _g.GetComponent<HasTeam>();
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ArborCutsceneManagerLuaProxy
{
    public static void PlayCutscene(string cutscene_name, ScriptFunctionDelegate finished_callback = null, string bgm_clip_id = "")
    {
        ArborCutsceneManager.instance.PlayCutscene(cutscene_name, finished_callback, bgm_clip_id);
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ArborDialogueManagerLuaProxy
{
    public static void PlayDialogue(string dialogue_node_name)
    {
        CharacterStatusCanvas.RequestDialogue(new DialogueRequest(dialogue_node_name));
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class CharacterStatusCanvasLuaProxy
{
    public static void LaunchContinueScreen(string img_name)
    {
        // The image is only checked for existence. The results screen is requested whether or not
        // the image is found.
        if (ArborConfig.DBSprite(img_name, "db_img") == null)
        {
            ArborDebug.LogWarning("[AharacterStatusCanvasLuaProxy.LaunchContinueScreen] Failed to locate image [" + img_name + "] in sheet db_img");
        }
        ResultsScreenManager.RequestResultsScreen();
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class SplashManagerLuaProxy
{
    public static void Request(string _img_id, string _audioclip_id = null, ScriptFunctionDelegate finished_callback = null)
    {
        // With a null image id no splash is created, and the callback is never invoked.
        if(_img_id == null)
        {
            return;
        }

        SplashManager.CreateRequest(_img_id, _audioclip_id, () => {

            if (finished_callback != null)
            {
                finished_callback.Invoke();
            }
        });
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class GameOverScreenManagerLuaProxy
{
    public static void Launch(string db_img_key = "", ScriptFunctionDelegate finished_callback = null)
    {
        GameOverScreenManager.Launch(db_img_key, () => {

            if (finished_callback != null)
            {
                finished_callback.Invoke();
            }
        },
        false,
        true);
    }
}






[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ArborSettingsLuaProxy
{
    /// <summary>
    /// Builds a settings menu of five text entries in the order they are added, shown in a 500 by
    /// 500 menu that blocks other UI.
    /// </summary>
    public static void Launch()
    {
        List<ArborMenuViewInfo> menu_view_infos = new List<ArborMenuViewInfo>();


        ArborMenuSimpleStringViewInfo asw = new ArborMenuSimpleStringViewInfo("Switch Account", () => {

            // The settings stack is closed before authentication is requested.
            ArborUIManager.CloseMenuStack("settings");
            ArborAuthManager.RequestAuth();

            
        });

        ArborMenuSimpleStringViewInfo am = new ArborMenuSimpleStringViewInfo("Audio Settings", () => {

            // The audio menu opens on its own "audio_settings" stack, so closing "settings"
            // afterwards leaves it open.
            ArborAudioSettingsLuaProxy.Launch();

            ArborUIManager.CloseMenuStack("settings");

        });

        ArborMenuSimpleStringViewInfo aw = new ArborMenuSimpleStringViewInfo("Credits", () => {


            CreditsPanel.SetVisible(true);

            ArborUIManager.CloseMenuStack("settings");

        });

        ArborMenuSimpleStringViewInfo av = new ArborMenuSimpleStringViewInfo("Privacy Policy", () => {

            PrivacyPolicyButton.VisitPrivacyPolicy();
        });

        ArborMenuSimpleStringViewInfo au = new ArborMenuSimpleStringViewInfo("Privacy Options", () => {

            // The privacy URL arrives asynchronously, and the tab opens inside the callback; no
            // failure handler is passed.
            UnityEngine.Analytics.DataPrivacy.FetchPrivacyUrl((url) => {

                ArborWebGLUtilities.DoOpenTab(url);
                
            }, null);
        });



        menu_view_infos.Add(asw);
        menu_view_infos.Add(am);
        menu_view_infos.Add(aw);
        menu_view_infos.Add(av);
        menu_view_infos.Add(au);

        ArborVerticalListViewInfo avlvi = new ArborVerticalListViewInfo(menu_view_infos);
        ArborUIManager.RequestMenu(new ArborMenuConfig() { content_view = avlvi, width = 500, height = 500, name = "settings", stack_name = "settings", block_all_other_ui = true });

    }
}

/// <summary>
/// Opens the audio settings panel prefab in a 600 by 450 menu that does not block other UI. It is
/// used by the settings menu above.
/// </summary>
public class ArborAudioSettingsLuaProxy
{
    public static void Launch()
    {
        ArborMenuGameObjectWrapperViewInfo ago = new ArborMenuGameObjectWrapperViewInfo(GameObject.Instantiate(PrefabBank.GetPrefab("audio_settings_panel")).GetComponent<RectTransform>());
        ArborUIManager.RequestMenu(new ArborMenuConfig() { content_view = ago, width = 600, height = 450, name = "audio_settings", stack_name = "audio_settings", block_all_other_ui = false });
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ResultsScreenManagerLuaProxy
{
    public static void Launch(ScriptFunctionDelegate finished_callback = null)
    {
        
        ResultsScreenManager.RequestResultsScreen(() => {

            if (finished_callback != null)
            {
                finished_callback.Invoke();
            }
        }, true);
    }

    /// <summary>
    /// A coroutine version of Launch: the callback sets the captured flag, and the loop yields one
    /// frame at a time until it does. If the callback never fires, the coroutine never ends.
    /// </summary>
    public static IEnumerator DoLaunch()
    {
        bool finished = false;
        ResultsScreenManager.RequestResultsScreen(() => {

            finished = true;

        }, true);

        while(finished == false)
        {
            yield return null;
        }
    }
}





[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class BuffLuaProxy
{
    public static void Create(string unit_name, string mod_id)
    {
        // The unit is found by its instance name among the gameplay container's direct children,
        // and its entity receives the buff.
        Buff.Create(TDUtilities.GetGameplayContainerTransform().Find(unit_name).gameObject.GetComponent<HasData>().GetEntity(), mod_id);
    }
}

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class GameManagerLuaProxy
{
    /// <summary>
    /// Each method forwards directly to the system that starts the matching game mode.
    /// </summary>
    public static void RequestStoryMode()
    {
        SystemStoryMode.RequestStoryMode();
    }

    public static void RequestShopMode()
    {
        SystemShop.Request(true);
    }

    public static void RequestLabMode()
    {
        SystemBase.RequestBase(true);
    }

    public static void RequestSurvivalMode()
    {
        SystemSurvival.Request();
    }
}
