/*
 * Plain data types for starting gameplay: a GameObject paired with a position, an empty event
 * type, and the load settings. All the boolean switches in the settings default to true, while the
 * stage, intro node and session type are left at their type defaults.
 */
using UnityEngine;

public class ObjectPositionPair
{
    public GameObject g;
    public Vector3 p;

    public ObjectPositionPair(GameObject _g, Vector3 _p)
    {
        this.g = _g;
        this.p = _p;
    }
}

public class EventStageIntroFinished
{
}

public class LoadGameplayConfig
{
    public string desired_stage;
    public string intro_cutscene_dialogue_node;
    public GAMEPLAY_SESSION_TYPE gameplay_type;
    public bool enable_posse = true;
    public bool use_player_cards = true;
    public bool should_spawn_player = true;
    public bool force_gameplay_scene = true;
    public bool should_do_UI_intro = true;
    public bool should_do_spinning_intro = true;
    public bool enable_pre_battle_currency_drop = true;
    public bool should_items_spawn_from_defeated_units = true;
    public bool should_show_ui_damage_indicators = true;
}
