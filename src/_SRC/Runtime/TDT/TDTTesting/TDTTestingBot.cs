/*
 * Drives an automated play-through. One persistent bot checks each frame which screen or scene is
 * active, maps it to a testing node, and lets that node publish the input events a player would
 * send. The coroutine swaps nodes only when the node type changes: it calls OnEnd on the old node
 * and OnBegan on the new one, then runs OnUpdate every frame, so each node's random choices are
 * made once per visit. The static helpers go through the single instance, so Start must have run
 * before they are called.
 */
#define TESTING

using System;
using System.Collections;
using System.Security;
using UnityEngine;

/// <summary>
/// Event payload for a grid cursor move, carrying the position it moved to and the one it left.
/// </summary>
public class EventCursorChangedGridPosition {
	public Vector2Int new_pos;
    public Vector2Int previous_pos;
    public EventCursorChangedGridPosition(Vector2Int _new_pos, Vector2Int _previous_pos) {
    	new_pos = _new_pos;
        previous_pos = _previous_pos;
    }
}

public class TDTTestingBot : MonoBehaviour
{   
    /// <summary>
    /// Set by the first bot whose Start runs. The static accessors read it without a null check, so
    /// they need that Start to have happened first.
    /// </summary>
    private static TDTTestingBot _instance;
    public bool force_run;
    /// <summary>
    /// GameplayTestingNode reads this and truncates it to an int to get simulation frames per
    /// render. Start sets it to 2 in testing mode.
    /// </summary>
    public float speed_factor;
	/// <summary>
	/// While false, the testing coroutine only waits. Only StartPlaying and StopPlaying change it.
	/// </summary>
	private bool playing = false;
	/// <summary>
	/// The node for the screen the bot last acted on. It is replaced only when a node of a
	/// different type comes back from GetNewTestingNode.
	/// </summary>
	private AIBotTestingNode current_node;
	
	// ******* tricks

	public static float GetSpeedFactor() { return _instance.speed_factor; }
	public static void SetSpeedFactor(float f) { _instance.speed_factor = f; }
    
    // ******* BASE behaviour

	private void Start()
    {
        //  --- Singleton ---
        if (_instance!=null && _instance!=this) {
            // Any later copy destroys its own GameObject and returns before it can start a second
            // testing coroutine.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        _instance = this;
        // Logs every command-line argument and then an end marker, so the log shows which flags
        // the player was launched with.
        foreach(string arg in Environment.GetCommandLineArgs()) {
            ArborDebug.Log($"====={arg}");
        }
        ArborDebug.Log($"====={"END OF COMMAND LINE PLAYER ARGS"}=====");
        // The loop starts even when not playing; it idles until StartPlaying sets the flag.
        _instance.StartCoroutine(_instance.DoTestingLogic());
    	// Testing mode comes from the command-line datum or from the inspector's force_run. Either
    	// one sets the speed to 2 and starts play.
    	if(ArborConfig.DoesCommandLineDatumExist("testingmode") || force_run) {
            speed_factor = 2f;
    		StartPlaying();
    	}
        //   -----
    }
    
    public static void StartPlaying() {
    	_instance.playing = true;
    }
    
    public static void StopPlaying() {
    	_instance.playing = false;
    }
    
    /// <summary>
    /// Waits one second, then runs once per frame forever.
    /// </summary>
    private IEnumerator DoTestingLogic() {
        yield return new WaitForSeconds(1f);
    	while (true) {
    		yield return null;
    		if(!playing) continue;
    		
    		// Check if a node is necessary
    		// If a node is necessary then create it
    		AIBotTestingNode new_node = GetNewTestingNode();
    		Debug.Log(current_node);
            Debug.Log(new_node);
            // A swap happens when there is no current node, or when the new node has a different
            // type. A null new node keeps the current node running. A new node of the same type is
            // discarded, so the delays and choices made in OnBegan survive from frame to frame.
            if (current_node==null || (new_node!=null && current_node.GetType()!=new_node.GetType())) {
    			if (current_node!=null) current_node.OnEnd();
    			current_node = new_node;
    			if (current_node!=null) current_node.OnBegan();
    		}
    		
    		// If a node exists, process it
    		if (current_node!=null) current_node.OnUpdate();
    	}
    }
    
    /// <summary>
    /// Overlays are checked before scene names, in this order: results screen, authorization, then
    /// a playing cutscene. An overlay shown on top of a scene therefore gets its own node. Unknown
    /// scenes return null. A fresh node is built every frame, but the caller only compares its
    /// type.
    /// </summary>
    private AIBotTestingNode GetNewTestingNode()
    {
        string scene_name = SceneTransitionManager.GetCurrentSceneName();
        AIBotTestingNode n = null;
        if (ResultsScreenManager.IsVisible()) {
            n = new ResultsScreenTestingNode();
        }
        else if (ArborAuthManager.IsVisible()) {
            n = new AuthorizationTestingNode();
        }
        else if (ArborCutsceneManager.IsPlaying()) {
            n = new CutsceneTestingNode(); // cutscenes play over the current scene (the pretitle over `loading`)
        }
        else if (scene_name=="title") {
            n = new TitleTestingNode();
        }
        else if (scene_name=="mode_select") {
            n = new ModeSelectTestingNode();
        }
        else if (scene_name=="character_select") {
            n = new CharacterSelectTestingNode();
        }
        else if (scene_name=="stage_select") {
            n = new StageSelectTestingNode();
        }
        else if (scene_name=="cutscene") {
            n = new CutsceneTestingNode();
        }
        else if (scene_name=="gameplay") {
            n = new GameplayTestingNode();
        }
        return n;
    }
    
}

/// <summary>
/// Per-screen behaviour. OnBegan runs once when the node becomes current, OnUpdate runs every frame
/// while it is current, and OnEnd runs once when it is replaced.
/// </summary>
public abstract class AIBotTestingNode
{
    public abstract string GetName();
    public virtual void OnBegan() { }
    public virtual void OnUpdate() { }
    public virtual void OnEnd() { }
    public virtual string GetReport() { return ""; }
}

//  ==================== CutsceneTestingNode
public class CutsceneTestingNode : AIBotTestingNode
{
    /// <summary>
    /// Decided once per visit with about even odds. When true, the whole cutscene is skipped; when
    /// false, one slide advance is requested every frame.
    /// </summary>
    bool skip_cutscene = false;
    public override string GetName() { return "CutsceneTesting"; }
    
    public override void OnBegan()
    {
        if (UnityEngine.Random.Range(0f,1f)>0.5f) {
            skip_cutscene = true;
        }
    }
    
    public override void OnUpdate()
    {
        if (skip_cutscene) {
            ArborEventBus.Publish(new EventCutsceneSkipRequest());
            return;
        }
        ArborEventBus.Publish(new EventCutsceneSlideAdvanceRequested());
    }
}

//  ==================== TitleTestingNode
public class TitleTestingNode : AIBotTestingNode
{
    /// <summary>
    /// began_dt is the time the node became current. waiting_delay is a random pause of 0 to 10
    /// seconds before the bot acts.
    /// </summary>
    float began_dt;
    float waiting_delay;
    public override string GetName() { return "TitleTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        waiting_delay = UnityEngine.Random.Range(0f, 10f);
    }
    public override void OnUpdate()
    {
        // Once the delay has passed, the proceed intention is published every frame until the
        // scene changes.
        if (ArborTimeManager.GetTime()-began_dt>=waiting_delay) {
            ArborEventBus.Publish(new EventTitleProceedIntention());
        }
        // This closes the warning menu that TitleManager.WarningPrompt opens. That prompt sets its
        // shown flag before opening, so the next proceed intention goes straight to the
        // mode_select transition.
        if (ArborUIManager.ExistsAnyView()) {
            ArborUIManager.CloseAllMenuStacks();
        }
    }
}

//  ==================== ResultsScreenTestingNode
public class ResultsScreenTestingNode : AIBotTestingNode
{
    float began_dt;
    float waiting_delay;
    bool will_continue = true; 
    public override string GetName() { return "ResultsScreenTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        waiting_delay = UnityEngine.Random.Range(0f, 13f);
        // Range above 0.7 means about 30% of visits give up instead of continuing.
        if (UnityEngine.Random.Range(0f, 1f) > 0.7f) {
            will_continue = false;
        }
    }
    public override void OnUpdate()
    {
        if (ArborTimeManager.GetTime()-began_dt>=waiting_delay) {
            if (will_continue) {
                ArborEventBus.Publish(new EventContinueIntention());
            } else {
                ArborEventBus.Publish(new EventGiveUpIntention());
            }
        }
    }
}

//  ==================== ModeSelectTestingNode
public class ModeSelectTestingNode : AIBotTestingNode
{
    float began_dt;
    float waiting_delay;
    bool will_continue = true; 
    public override string GetName() { return "ModeSelectTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        // Waits 0 to 3 seconds, then always picks Story mode, republishing it every frame until
        // the scene changes.
        waiting_delay = UnityEngine.Random.Range(0f, 3f);
    }
    public override void OnUpdate()
    {
        if (ArborTimeManager.GetTime()-began_dt>=waiting_delay) {
            ArborEventBus.Publish(new EventModeSelection("Story"));
        }
    }
}

//  ==================== AuthorizationTestingNode
public class AuthorizationTestingNode : AIBotTestingNode
{
    float began_dt;
    float waiting_delay;
    public override string GetName() { return "AuthorizationTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        waiting_delay = UnityEngine.Random.Range(0f, 3f);
    }
    public override void OnUpdate()
    {
        // Past sign-in as a guest once the delay is over (ArborAuthManager ignores repeats while a sign-in is out).
        if (ArborTimeManager.GetTime()-began_dt>=waiting_delay) {
            ArborEventBus.Publish(new EventGuestAuthRequested());
        }
    }
}

//  ==================== CharacterSelectTestingNode
public class CharacterSelectTestingNode : AIBotTestingNode
{
    /// <summary>
    /// This list is static, so it persists across visits. It holds characters not yet picked in the
    /// current cycle and takes the unlocked list again when it runs empty.
    /// </summary>
    static System.Collections.Generic.List<int> unchosen_characters = new System.Collections.Generic.List<int>();

    float began_dt;
    float hover_waiting_delay;
    float waiting_delay;
    bool will_continue = true; 
    /// <summary>
    /// Stays -1 until OnBegan picks an ID.
    /// </summary>
    int chosen_character = -1;
    public override string GetName() { return "CharacterSelectTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        hover_waiting_delay = UnityEngine.Random.Range(0f, 5f);
        // The click delay is drawn from the hover delay up to five seconds later, so the hover
        // always comes first. For example, a hover at 2.0 gives a click between 2.0 and 7.0.
        waiting_delay = UnityEngine.Random.Range(hover_waiting_delay, hover_waiting_delay+5f);
        
        System.Collections.Generic.List<int> unlocked_characters = Character.GetUnlockedCharacterIDs();
        
        // Half of visits pick from the not-yet-picked list, so every character gets covered over
        // time; the other half pick any unlocked character. In both cases the pick is then removed
        // from the not-yet-picked list.
        if (UnityEngine.Random.Range(0f, 1f) >= 0.5f) {
            if (unchosen_characters.Count <= 0) unchosen_characters = unlocked_characters;
            chosen_character = unchosen_characters[UnityEngine.Random.Range(0, unchosen_characters.Count)];
        } else {    
            chosen_character = unlocked_characters[UnityEngine.Random.Range(0, unlocked_characters.Count)];
        }
        
        if (unchosen_characters.Contains(chosen_character)) {
            unchosen_characters.Remove(chosen_character);
        }
    }
    
    public override void OnUpdate()
    {
        float dt = ArborTimeManager.GetTime()-began_dt;
        if (dt >= hover_waiting_delay) {
            ArborEventBus.Publish(new EventCharacterSelectIconHovered(chosen_character));
        }
        if (dt >= waiting_delay) {
            ArborEventBus.Publish(new EventCharacterSelectIconClicked(chosen_character));
        }
        if (ArborUIManager.ExistsAnyView()) {
            ArborUIManager.CloseAllMenuStacks();
        }
    }
}

//  ==================== StageSelectTestingNode
public class StageSelectTestingNode : AIBotTestingNode
{
    /// <summary>
    /// Uses the same rotation scheme as character selection, applied to stage names.
    /// </summary>
    static System.Collections.Generic.List<string> unchosen_stages = new System.Collections.Generic.List<string>();

    float began_dt;
    float hover_waiting_delay;
    float waiting_delay;
    bool will_continue = true; 
    string chosen_stage = "-1";
    public override string GetName() { return "StageSelectTesting"; }
    public override void OnBegan()
    {
        began_dt = ArborTimeManager.GetTime();
        hover_waiting_delay = UnityEngine.Random.Range(0f, 5f);
        waiting_delay = UnityEngine.Random.Range(hover_waiting_delay, hover_waiting_delay+5f);
        
        // Stages are listed for the currently selected character ID, so the choices follow
        // whatever character select picked.
        System.Collections.Generic.List<string> unlocked_stages  = StageCanvas.GetUnlockedStages(Character.GetSelectedCharacterID(), false);
        
        if (UnityEngine.Random.Range(0f, 1f) >= 0.5f) {
            if (unchosen_stages.Count <= 0) unchosen_stages = unlocked_stages;
            chosen_stage = unchosen_stages[UnityEngine.Random.Range(0, unchosen_stages.Count)];
        } else {    
            chosen_stage = unlocked_stages[UnityEngine.Random.Range(0, unlocked_stages.Count)];
        }
        
        if (unchosen_stages.Contains(chosen_stage)) {
            unchosen_stages.Remove(chosen_stage);
        }
    }
    
    public override void OnUpdate()
    {
        float dt = ArborTimeManager.GetTime()-began_dt;
        // The stage is selected after the hover delay and confirmed after the longer delay. Both
        // events repeat every frame once due.
        if (dt >= hover_waiting_delay) {
            ArborEventBus.Publish(new EventStageWasSelected(chosen_stage));
        }
        if (dt >= waiting_delay) {
            ArborEventBus.Publish(new EventStageWasConfirmed(chosen_stage));
        }
        if (ArborUIManager.ExistsAnyView()) {
            ArborUIManager.CloseAllMenuStacks();
        }
    }
}

//  ==================== GameplayTestingNode
public class GameplayTestingNode : AIBotTestingNode
{
    public override string GetName() { return "GameplayTesting"; }
    public override void OnBegan()
    {
        // Resets Unity's global random generator to seed 0 each time gameplay begins, so the
        // random sequence used by the picks below restarts from the same point.
        UnityEngine.Random.InitState(0);
    }
    
    public override void OnUpdate()
    {
        // The speed factor is truncated: 2.0 gives two simulation frames per render, and 1.9 gives
        // one.
        ArborTimeManager.SetSimFramesPerRender((int)TDTTestingBot.GetSpeedFactor());
        // Does nothing until the player's entity view exists.
        if (Unit.GetEntityViewForPlayer() == null) return;
        if (WaveManager.IsResting()) {
           ArborEventBus.Publish(new EventSkipWaveRestingPeriod());
        }
        // Copies the unfilled placeable tiles. If none are left, this frame does nothing.
        System.Collections.Generic.List<Vector2Int> all_empty_tiles = new System.Collections.Generic.List<Vector2Int>(IsPlaceable.GetUnfilledPlaceableTiles());
        if (all_empty_tiles.Count<=0) {
            return;
        }
        // Each frame tries one random tower type on one random empty tile.
        Vector2Int empty_tile = all_empty_tiles[UnityEngine.Random.Range(0, all_empty_tiles.Count)];
        System.Collections.Generic.List<int> tower_ids = Tower.GetTowerIDs();
        int chosen_tower_id = tower_ids[UnityEngine.Random.Range(0, tower_ids.Count)];
        EntityInfo player_info = Unit.GetEntityForPlayer();
        int item_3_squares_count = Item.GetItemCount(player_info, 7);
        float cost = 10f;
        float.TryParse(Tower.GetTowerData(chosen_tower_id)["cst"], System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture, out cost);
        if (cost>item_3_squares_count) {
            item_3_squares_count = Item.GetItemCount(player_info, 7);
            float.TryParse(Tower.GetTowerData(chosen_tower_id)["cst"], System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture, out cost);
        }
        // Tower creation is requested only while the scene is still gameplay.
        if(SceneTransitionManager.GetCurrentSceneName()=="gameplay") {
            ArborEventBus.Publish(new EventCreateTower(empty_tile, chosen_tower_id));
        }
    }
}
