/*
 * Builds the stage-select list and turns clicks into stage events on the event bus. Stage rows are
 * loaded once into static dictionaries. A button is spawned for each stage the selected character
 * may enter, and each click publishes a selection event. The handler for that event highlights the
 * button, fills the info pane and records the choice. The Go button then publishes a confirmation,
 * which plays any intro cutscene, loads gameplay and arranges a fade back to "stage_select" when
 * the stage ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Priority_Queue;
/// <summary>
/// Published by the Go button once a stage is selected, and carries the id that gameplay loads.
/// </summary>
public class EventStageWasConfirmed
{
    public string selected_stage_id;
    public EventStageWasConfirmed(string stage_id)
    {
        this.selected_stage_id = stage_id;
    }
}
/// <summary>
/// Published by a stage button click, and handled by highlighting that button and filling the info
/// pane.
/// </summary>
public class EventStageWasSelected
{
    public string selected_stage_id;
    public EventStageWasSelected(string stage_id)
    {
        this.selected_stage_id = stage_id;
    }
}
public class StageCanvas : MonoBehaviour
{
	RectTransform content_rt; 

    public GameObject stage_item_prefab;

    RectTransform selected_stage_info_pane_rt;

    Text stage_text;

    static string _current_selected_stage_id = "";

    static Dictionary<string, string> _current_selected_stage_data = null;

    /// <summary>
    /// Rows keyed by stage id, each row a map from column name to value; because it is static,
    /// every canvas shares the one loaded copy.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> stage_data = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Filled by _GenerateStageButtons; a selection event for an id that has no entry here makes
    /// the lookup in _OnEventStageWasSelected throw.
    /// </summary>
    static Dictionary<string, StageButton2> stage_buttons = new Dictionary<string, StageButton2>();

    static bool stage_data_initialized = false;
    /// <summary>
    /// The flag makes repeated calls from GetUnlockedStages and _GenerateStageButtons parse the
    /// database only once.
    /// </summary>
    static void InitializeStageData()
    {
        if(stage_data_initialized)
        {
            return;
        }
        stage_data = ArborConfig.ParseLargeDatabaseSTR("stages", 100, 500);
        stage_data_initialized = true;
    }
    Subscription<EventStageWasConfirmed> sub_stage_confirmed;
    Subscription<EventStageWasSelected> sub_stage_selected;
	void Start()
    {
        
        // Resets the choice on each load, so Go does nothing until a stage is picked again, even
        // though the static row data keeps its old value.
        _current_selected_stage_id = null;

        sub_stage_confirmed = ArborEventBus.Subscribe<EventStageWasConfirmed>(_OnEventStageWasConfirmed);
        sub_stage_selected = ArborEventBus.Subscribe<EventStageWasSelected>(_OnEventStageWasSelected);

		content_rt = GetComponent<RectTransform>();


        selected_stage_info_pane_rt = transform.Find("selected_stage_info_pane").GetComponent<RectTransform>();


        stage_text = selected_stage_info_pane_rt.transform.FindDescendentWithName("stage_text").GetComponent<UnityEngine.UI.Text>();

        stage_text.text = "";


        transform.FindDescendentWithName("go_button").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(_OnGoClicked);


		StartCoroutine(_GenerateStageButtons());
	}

    void _OnGoClicked()
    {
        // Both must be set, which happens only in _OnEventStageWasSelected.
        if(_current_selected_stage_data != null && _current_selected_stage_id != null)
        {
            ArborEventBus.Publish(new EventStageWasConfirmed(_current_selected_stage_id));
        }
    }

    public static List<string> GetUnlockedStages(int character_id, bool get_locked_stages_too = false)
    {   
        InitializeStageData();

        //If get_locked_stages_too == true, we can still get a list of the locked stages but we won't be able to enter them.
        List<string> stage_ids = new List<string>();
        int locked_stage_count = 0;
        foreach(string stage_id in stage_data.Keys)
        {
            // Rows with a null or empty key are skipped.
            if(stage_id == null || stage_id == "")
            {
                continue;
            }
            // Read before the unlock test, so every row needs a previous_stage_id entry or the
            // indexer throws.
            string prev_stage_id = stage_data[stage_id]["previous_stage_id"];

            // A stage is listed if it is "s1", if it is completed, if its previous stage is
            // completed, or if locked stages were asked for. For example, with only s1 completed,
            // a stage whose previous id is s1 is listed.
            if(stage_id != "s1" && !Character.GetStageCompletionStatus(character_id, stage_id) && !Character.GetStageCompletionStatus(character_id, prev_stage_id) && !get_locked_stages_too)
            {
                locked_stage_count += 1;
                continue;
            }
            stage_ids.Add(stage_id);
        }

        return stage_ids;
    }
    IEnumerator _GenerateStageButtons()
    {   
        //First, create the data needed to generate the stage buttons
        InitializeStageData();
    

        // Cleared because the dictionary is static and would otherwise hold buttons from an
        // earlier canvas.
        stage_buttons.Clear();

        yield return null; 

        bool get_locked_stages_too = false;

        List<string> unlocked_stages = GetUnlockedStages(Character.GetSelectedCharacterID(), get_locked_stages_too);
        
        int i = 0;
        foreach(string stage_id in unlocked_stages)
        {   
            
            GameObject g = Instantiate(stage_item_prefab, content_rt, false);
            g.name = "stage_button_"+i;
            g.GetComponent<RectTransform>().anchoredPosition = new Vector2(128, content_rt.sizeDelta.y*0.5f);
            // Moving the info pane to the last sibling after each spawn keeps it drawn above every
            // new button.
            this.selected_stage_info_pane_rt.SetAsLastSibling(); //To be on top of the other render things, we do this. Should only have to run once, but do.Not.Care.

            g.GetComponent<StageButton2>().SetStageNumber(i);
            ///Store a reference that we can use later to move any "Selected" sibling to the end of the sibling stack in the hierarchy
            stage_buttons[stage_id] = g.GetComponent<StageButton2>();
            
            // The foreach variable is fresh for each pass, so each button publishes its own stage
            // id.
            g.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>_OnStageSelected(stage_id));
            i+=1;
            // Spawns one button every 0.05 seconds, so twenty stages take about one second.
            yield return new WaitForSeconds(0.05f);
        }
    }

    internal static void _OnStageSelected(string _stage_id)
    {
        ArborEventBus.Publish(new EventStageWasSelected(_stage_id));
    }

    void _OnEventStageWasConfirmed(EventStageWasConfirmed e)
    {   
        // Once the stage ends, come back to the list
        Subscription<EventGameplayStageEnd> stage_end_sub = null;
        // The handle is declared first so the lambda can unsubscribe itself, which makes this a
        // one-shot listener for the next stage end.
        stage_end_sub = ArborEventBus.Subscribe<EventGameplayStageEnd>((EventGameplayStageEnd end) => {
            ArborEventBus.Unsubscribe(stage_end_sub);
            SceneTransitionManager.RequestSceneTransitionFade("stage_select");
        });
        string intro_cutscene_id = Stage.GetMetadata("intro_cutscene", e.selected_stage_id);
        // A blank or whitespace-only id counts as having no cutscene; otherwise gameplay loads
        // only from the cutscene's completion callback.
        if(intro_cutscene_id != null && intro_cutscene_id.Trim() != "")
        {
            //There is an intro cutscene
            ArborCutsceneManager.instance.PlayCutscene(intro_cutscene_id, ()=>{
                GameplayManager.quick_start = false;
                GameplayManager.LoadGameplay(new LoadGameplayConfig(){desired_stage = e.selected_stage_id});
            });
        }
        else
        {
            //Stage version
            GameplayManager.quick_start = false;
            GameplayManager.LoadGameplay(new LoadGameplayConfig(){desired_stage = e.selected_stage_id});    
        }
        
        
    }
    void _OnEventStageWasSelected(EventStageWasSelected e)
    {
        StageButton2 selected_stage_button = stage_buttons[e.selected_stage_id];
        Dictionary<string, string> selected_stage_data = stage_data[e.selected_stage_id];

        StageButton2.SetStageButtonSelected(selected_stage_button);

        string enemy_power_level = selected_stage_data["enemy_power_level"];
        

        // For example, id s2 with name Cave and power 5 gives "s2.Cave", a blank line, then "Enemy
        // Strength : 5".
        stage_text.text = e.selected_stage_id+"."+selected_stage_data["stage_name"]+"\n\nEnemy Strength : "+enemy_power_level;

        _current_selected_stage_id = e.selected_stage_id;
        _current_selected_stage_data = selected_stage_data;

    }
    private void OnDestroy()
    {
        // Only the two subscriptions made in Start are removed here; the stage-end listener
        // removes itself when it fires.
        ArborEventBus.Unsubscribe(sub_stage_confirmed);
        ArborEventBus.Unsubscribe(sub_stage_selected);
    }
}
