/*
 * Drives a persistent, single-instance UI overlay for several game scenes. It shows the player's
 * and the current enemy's portraits, the wave bar, the tower, abilities and autoplay panels, the
 * back button and the inventory notepad. Each Update works out where every panel should be from
 * the scene name, the gameplay state and the dialogue flag, then eases it toward that position.
 * Dialogue requests are queued by static calls and drained one at a time by a polling coroutine.
 * ProcessDialogueRequest feeds Yarn lines through callbacks into ProcessDialogueNode, and
 * running_dialogue_request tells the draw methods to stop moving the portraits while it owns them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Newtonsoft.Json;
using System.Globalization;

public class CharacterStatusCanvas : MonoBehaviour
{
    /// <summary>
    /// The single live instance. Awake sets it, and the static API reaches the instance state
    /// through it. RequestDialogue and IsRunningDialogue quietly do nothing while it is null.
    /// </summary>
    static CharacterStatusCanvas instance;

    Canvas canvas;
    Image mugshot_im_left;
    Image mugshot_im_right;


    /// <summary>
    /// The non-player entity that last took damage. Its health is shown by right_entity_hp_view,
    /// and _DrawCharacters clears the right portrait whenever this is null.
    /// </summary>
    EntityInfo right_entity_data;
    OrbStatView right_entity_hp_view;

    /// <summary>
    /// The speaker currently shown on each side during dialogue. ProcessDialogueNode compares the
    /// next speaker against it to choose between a full swap animation and a simple sprite change.
    /// Both are reset to null at the start of every request.
    /// </summary>
    string left_dialogue_char_name = "";
    string right_dialogue_char_name = "";

    RectTransform scroll_content_rt;
    RectTransform notepad_rt;
    RectTransform wave_ui_rt;
    RectTransform wave_ui_progress_underline;

    RectTransform wave_begin_button_rt;
    Image wave_begin_button_im;
    RectTransform wave_begin_button_resting_time_bar;
    Color wave_begin_button_initial_color;
    Text wave_begin_button_text;


    RectTransform tower_pane_rt;
    RectTransform dialogue_rt;
    RectTransform dialogue_prompt_icon_rt;
    Vector2 dialogue_prompt_icon_initial_position;
    Text dialogue_text;
    RectTransform dialogue_text_rt;
    RectTransform right_char_rt;
    RectTransform left_char_rt;

    RectTransform right_char_mugshot_rt;
    RectTransform left_char_mugshot_rt;

    RectTransform abilities_panel_rt;
    RectTransform back_button_rt;

    Text left_username_text;

    DialogueRunner dialogue_runner;

    ArborDialogueVariableStorage dialogue_variable_storage;
    
    Subscription<EventStageIntroFinished> sub_on_stage_intro_finished;

    static bool is_visible = false;

    /// <summary>
    /// Maps a speaker's display name to an emotion tag. Both are trimmed and lower-cased on insert.
    /// The map is cleared when each dialogue request begins, so set emotions last for one
    /// conversation only.
    /// </summary>
    private Dictionary<string, string> character_to_ui_emotional_state = new Dictionary<string, string>();

    /// <summary>
    /// Anchored positions for the two portrait slots. Gameplay uses zero, and dialogue moves the
    /// portraits 142 units inward. The hidden positions sit 550 units off to each side;
    /// _DrawCharacters and the dialogue slide animations both use them.
    /// </summary>
    static Vector2 left_char_visible_position = Vector2.zero;
    static Vector2 left_char_dialogue_visible_position = new Vector2(142f, 0);
    static Vector2 left_char_invisible_position = new Vector2(-550, 0);

    static Vector2 right_char_visible_position = Vector2.zero;
    static Vector2 right_char_dialogue_visible_position = new Vector2(-142f, 0);
    static Vector2 right_char_invisible_position = new Vector2(550f, 0f);

    /// <summary>
    /// Panes for dialogue choices, indexed in the same order as the Yarn options. Nothing in this
    /// class fills the list, so it must be populated on the component. Option i uses pane i.
    /// </summary>
    public List<RectTransform> dialogue_option_panes = new List<RectTransform>();

    /// <summary>
    /// Seconds-like countdown, in arbor time, for the player's hurt flash. _OnEventDamageTaken sets
    /// it to 0.75, and _DrawCharacters counts it down and swaps in the damaged sprite while it is
    /// positive.
    /// </summary>
    static float damage_timer = 0f;

    RectTransform autoplay_rt;
    Button autoplay_button;
    Text autoplay_text;

    RectTransform panel_rt;

    EntityInfo player_data;

    /// <summary>
    /// Per-frame countdown for the idle blink. Frames 15 to 11 show half-closed eyes, 10 to 6
    /// closed, and 5 to 1 half again. At zero or below it is re-rolled to between 60 and 299
    /// frames.
    /// </summary>
    int blink_counter = 0;

    void Awake()
    {
        // Keeps a single instance: a copy created by a later scene load destroys its own
        // GameObject before touching any state. The surviving one is marked DontDestroyOnLoad so
        // its queue and subscriptions outlive scene changes.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }


        instance = this;
        DontDestroyOnLoad(gameObject);

        
        canvas = GetComponent<Canvas>();
        // Every UI part is found by child name here. A missing or renamed child makes these
        // lookups return null and leads to a null reference later in Awake or in Update.
        panel_rt = transform.Find("contents").GetComponent<RectTransform>();
        right_char_rt = (transform.FindDescendentWithName("right_char")).GetComponent<RectTransform>();
        left_char_rt = (transform.FindDescendentWithName("left_char")).GetComponent<RectTransform>();

        right_char_mugshot_rt = (right_char_rt.transform.FindDescendentWithName("mugshot")).GetComponent<RectTransform>();
        left_char_mugshot_rt = (left_char_rt.transform.FindDescendentWithName("mugshot")).GetComponent<RectTransform>();

        left_username_text = (transform.FindDescendentWithName("left_username")).GetComponent<Text>();

        mugshot_im_left = left_char_rt.transform.Find("mugshot").GetComponent<Image>();
        mugshot_im_right = right_char_rt.transform.Find("mugshot").GetComponent<Image>();


        right_entity_hp_view = (right_char_rt.transform.FindDescendentWithName("hp_view")).GetComponent<OrbStatView>();

        scroll_content_rt = transform.Find("contents").Find("notepad_content").Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>();
        notepad_rt = transform.Find("contents").Find("notepad_content").GetComponent<RectTransform>();

        wave_ui_rt = transform.FindDescendentWithName("wave_ui").GetComponent<RectTransform>();
        wave_ui_progress_underline = transform.FindDescendentWithName("progress_underline").GetComponent<RectTransform>();
        wave_begin_button_rt = transform.FindDescendentWithName("wave_begin_button").GetComponent<RectTransform>();
        wave_begin_button_resting_time_bar = transform.FindDescendentWithName("resting_time_bar").GetComponent<RectTransform>();
        wave_begin_button_im = transform.FindDescendentWithName("wave_begin_button").GetComponent<Image>();
        wave_begin_button_text = wave_begin_button_rt.transform.FindDescendentWithName("Text").GetComponent<Text>();


        tower_pane_rt = (transform.FindDescendentWithName("tower_pane")).GetComponent<RectTransform>();

        // The wave button's starting colour is saved so _DrawWaveUI can restore it after pulsing
        // toward red.
        wave_begin_button_initial_color = wave_begin_button_im.color;
        
        dialogue_rt = transform.FindDescendentWithName("dialogue").GetComponent<RectTransform>();
        dialogue_prompt_icon_rt = dialogue_rt.FindDescendentWithName("prompt_icon").GetComponent<RectTransform>();
        // The prompt icon's starting local position is saved here. ProcessDialogueNode moves the
        // icon itself while waiting for a click.
        dialogue_prompt_icon_initial_position = dialogue_prompt_icon_rt.localPosition;

        dialogue_text = transform.FindDescendentWithName("dialogue_text").GetComponent<Text>();
        dialogue_text_rt = dialogue_text.GetComponent<RectTransform>();

        dialogue_runner = transform.FindDescendentWithName("dialogue_runner").GetComponent<DialogueRunner>();

        autoplay_rt = (transform.FindDescendentWithName("auto_play_panel")).GetComponent<RectTransform>();

        autoplay_text = transform.FindDescendentWithName("auto_play_speed_text").GetComponent<Text>();
        autoplay_button = transform.FindDescendentWithName("auto_play_button").GetComponent<Button>();
        autoplay_button.onClick.AddListener(_OnAutoPlayButtonClicked);


        abilities_panel_rt = (transform.FindDescendentWithName("abilities_panel")).GetComponent<RectTransform>();
        back_button_rt = (transform.FindDescendentWithName("back_button")).GetComponent<RectTransform>();
        back_button_rt.GetComponent<Button>().onClick.AddListener(() => {
            ArborEventBus.Publish(new EventBackButtonIntent());
        });


        // Event wiring. Character selection and cloud commits refresh the player portrait,
        // stage-intro completion may start a dialogue, and damage events drive the hurt flash and
        // the right-hand portrait. The config refresh callback reloads sprites once data is ready.
        ArborEventBus.Subscribe<EventCharacterWasSelected>(_OnEventCharacterWasSelected);
        ArborEventBus.Subscribe<EventCloudCommitFinished>(_OnEventCloudCommitFinished);


        ArborConfig.RegisterOnRefreshedCallback(_ConfigLoaded);

        wave_begin_button_rt.GetComponent<Button>().onClick.AddListener(_OnSkipWaveButtonClicked);
        

        // Scene loads rebind the canvas camera and rebuild the inventory. The dialogue poller is
        // started once here and runs for the object's whole life.
        SceneManager.sceneLoaded += _OnSceneLoaded;
        sub_on_stage_intro_finished = ArborEventBus.Subscribe<EventStageIntroFinished>(OnStageIntroFinished);
        ArborEventBus.Subscribe<EventDamageTaken>(_OnEventDamageTaken);

        ArborCoroutine.ArborStartCoroutine2(PollForDialogueRequests(), this);
    }

    void OnDestroy() {
        // Removes the stage-intro subscription using the handle kept in Awake.
        ArborEventBus.Unsubscribe(sub_on_stage_intro_finished);
    }
    
    void _OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // The canvas is re-pointed at each scene's main camera after every load, because the
        // object persists across scenes while cameras do not.
        canvas.worldCamera = Camera.main;
        canvas.planeDistance = 0.5f;

        // Any enemy portrait left from the previous scene is cleared. The code that puts the right
        // slot into its hidden position treats a null sprite as "hide".
        mugshot_im_right.sprite = null;

        if (scene.name == "gameplay")
        {
            InitInventory();
        }

        SetVisible(true);
    }

    void _ConfigLoaded()
    {
        // Runs when configuration data refreshes. Sprites come from config, so the player portrait
        // and the back button image are reloaded here.
        _RefreshPlayerCharacterImage();

        back_button_rt.GetComponent<Image>().sprite = ArborConfig.DBSprite("img_back", "db_img");
    }

    void _OnSkipWaveButtonClicked() {
        // One button serves two purposes. During the rest period it skips the rest; otherwise it
        // asks to jump ahead to the next wave, matching the "Jump Ahead" label set in _DrawWaveUI.
        if (WaveManager.IsResting())
        {
            ArborEventBus.Publish(new EventSkipWaveRestingPeriod());
        }
        else
        {
            ArborEventBus.Publish(new EventJumpToNextWaveIntent());
        }
    }

    void _OnAutoPlayButtonClicked()
    {
        // Cycles the bot speed through 0, 2, 4 and 6. Adding 2 to 6 gives 8, which wraps to 0. The
        // label gets one ">" per 2 units, so speed 6 shows ">>>" and speed 0 shows an empty label
        // and stops the bot.
        TDTTestingBot.SetSpeedFactor(TDTTestingBot.GetSpeedFactor() + 2f);
        if (TDTTestingBot.GetSpeedFactor() >= 8f)
            TDTTestingBot.SetSpeedFactor(0f);

        string speed_str = "";
        for(int i = 0; i < TDTTestingBot.GetSpeedFactor() / 2; i++)
        {
            speed_str += ">";
        }
        autoplay_text.text = speed_str;

        if (TDTTestingBot.GetSpeedFactor() <= 0)
            TDTTestingBot.StopPlaying();
        else
            TDTTestingBot.StartPlaying();
    }

    void Update()
    {
        // Nothing is positioned until config and metadata are loaded, because the draw methods
        // read character and sprite data.
        if (!ArborConfig.IsInitialized() || !ArborConfig.IsMetadataInitialized())
        {
            return;
        }

        Vector3 panel_desired_pos = new Vector3(0.0f, 0.0f, 0.0f);
        bool is_visible = false;
        if (!IsVisible())
        {
            // The main contents panel slides 600 units left when hidden. The lerp factor is scaled
            // by deltaTime×60, so it is 0.2 per frame at 60 fps and its speed does not depend on
            // frame rate, unlike the fixed 0.1 factors used below.
            panel_desired_pos = new Vector3(-600.0f, 0.0f, 0.0f);

        }
        else
        {
            is_visible = true;
        }

        panel_rt.anchoredPosition = Vector3.Lerp(panel_rt.anchoredPosition, panel_desired_pos, 0.2f * Time.deltaTime*60.0f);


        _DrawWaveUI();
        _DrawTowerPane();
        _DrawCharacters();
        _DrawAutoplayPanel();


        Vector2 abilities_panel_desired_pos = new Vector2(250f, 0.0f);
        if (is_visible)
        {
            Vector2 notepad_desired_position = new Vector2(-10, -93);

            var player_ent = Unit.GetEntityForPlayer();
            // The notepad drops to y=-870, out of view, when there is no valid player entity, the
            // inventory is empty, the game-over screen is up, or the scene is mode_select.
            // Otherwise it rests at (-10,-93).
            if (player_ent == null || !player_ent.IsValid() || Item.IsInventoryEmpty(player_ent) || GameOverScreenManager.IsVisible() || SceneTransitionManager.GetCurrentSceneName() == "mode_select")
            {
                notepad_desired_position = new Vector2(-10, -870);
            }

            notepad_rt.anchoredPosition = Vector3.Lerp(notepad_rt.anchoredPosition, notepad_desired_position, 0.2f * Time.deltaTime * 60.0f);


            // The abilities panel sits 250 units off to the side unless the overlay is visible in
            // the gameplay scene without the game-over screen.
            if (SceneTransitionManager.GetCurrentSceneName() == "gameplay" && !GameOverScreenManager.IsVisible())
            {
                abilities_panel_desired_pos = Vector2.zero;
            }
        }

        var back_button_desired_position = new Vector2(40, 400);
        // The back button is lowered into view only in lab_stageselect, in shop, and in gameplay
        // when the stage id is "b". In every other scene it is parked 400 units up.
        if (SceneTransitionManager.GetCurrentSceneName() == "lab_stageselect" || (SceneTransitionManager.GetCurrentSceneName() == "gameplay" && Stage.GetCurrentStageID() == "b") || SceneTransitionManager.GetCurrentSceneName() == "shop")
        {
            back_button_desired_position = new Vector2(40, -40);
        }
        back_button_rt.anchoredPosition = Vector2.Lerp(back_button_rt.anchoredPosition, back_button_desired_position, 0.1f);

        abilities_panel_rt.anchoredPosition = Vector2.Lerp(abilities_panel_rt.anchoredPosition, abilities_panel_desired_pos, 0.1f);

    }

    void OnStageIntroFinished(EventStageIntroFinished e) {
        ArborDebug.Log("BEGIN CUTSCENE");
        string stage_id = Stage.GetCurrentStageID();
        // Starts a dialogue only when a Yarn node is named after the current stage id, so stages
        // without such a node skip the cutscene.
        if (!DialogueRunner.NodeExists(stage_id)) {
            return;
        }
        ArborDebug.Log("BEGIN CUTSCENE2");
        RequestDialogue(new DialogueRequest(stage_id, null));
        ArborCoroutine.ArborStartCoroutine2(_OnStageIntroFinished(), this);
    }

    IEnumerator _OnStageIntroFinished()
    {
        yield break;
    }

    bool _MouseNearWaveButtonArea()
    {
        // True when the mouse is in the middle 64% of the canvas width and the top 15% of its
        // height. For example, on a 1920×1080 size this is x between 345.6 and 1574.4 and y above
        // 918. The test compares raw Input.mousePosition with the canvas size delta.
        Vector2 sizeDelta = ArborUIManager.GetCanvasSizeDelta();
        if (Input.mousePosition.x > sizeDelta.x * 0.18f && Input.mousePosition.x < sizeDelta.x * 0.82f && Input.mousePosition.y > sizeDelta.y * 0.85f)
        {
            return true;
        }
        return false;
    }

    void _DrawWaveUI()
    {
        // The wave bar shows only in gameplay while the overlay is visible and the game-over
        // screen is down. When it should be hidden and already sits at or above y=400, the method
        // returns early and leaves the button and labels as they were.
        bool should_be_visible = IsVisible() && SceneTransitionManager.GetCurrentSceneName() == "gameplay";
        if (GameOverScreenManager.IsVisible())
        {
            should_be_visible = false;
        }


        if (!should_be_visible && wave_ui_rt.anchoredPosition.y >= 400f)
            return;

        var final_pos = new Vector2(0, -40f);

        var wave_begin_button_desired_pos = new Vector2(0f, -150f);
        // The bar is parked at y=400 during dialogue, during cycle results, once stage progress
        // reaches 1, on stage "b", or in stage_select. Otherwise it settles at y=-40.
        if (!should_be_visible || SceneTransitionManager.GetCurrentSceneName() == "stage_select" || running_dialogue_request || GameplayManager.GetCurrentState() == GameplayState.CYCLE_RESULTS || WaveManager.GetCurrentStageProgress() >= 1f || Stage.GetCurrentStageID() == "b")
        {
            final_pos = new Vector2(0f, 400f);
        }

        // The begin button drops into view at y=-150 only during the rest period or while the
        // mouse hovers near the top area. While shown, its colour swings between the saved colour
        // and red following a sine of time×3. Whenever it is hidden, the saved colour is restored.
        if (!should_be_visible || SceneTransitionManager.GetCurrentSceneName() == "stage_select" || (!(WaveManager.IsResting() || _MouseNearWaveButtonArea())) || running_dialogue_request || Stage.GetCurrentStageID() == "b")
        {
            wave_begin_button_desired_pos = new Vector2(0f, 80f);
            wave_begin_button_im.color = wave_begin_button_initial_color;
        }
        else
        {
            wave_begin_button_im.color = Color.Lerp(wave_begin_button_initial_color, Color.red, (Mathf.Sin(ArborTimeManager.GetTime() * 3f) + 1.0f) / 2.0f);
        }

        float wave_start_time = WaveManager.RestingTimeRemaining();
        // The rest bar's width is the remaining rest time over 60, clamped to 0..1. For example,
        // 30 remaining gives half width, and anything from 60 up gives full width.
        wave_begin_button_resting_time_bar.localScale = new Vector3(Mathf.Clamp01(wave_start_time / 60f), 1f, 1f);
        // The label shows the remaining time rounded by the "#." format. It becomes plain "Begin
        // Wave" once the time reaches zero, and "Jump Ahead" overrides both whenever the manager
        // is neither resting nor waiting.
        string wave_string = "Begin Wave (" + wave_start_time.ToString("#.") + ")";
        if(wave_start_time <= 0f)
        {
            wave_string = "Begin Wave";
        }
        if (!WaveManager.IsRestingOrWaiting())
        {
            wave_string = "Jump Ahead";
        }
        wave_begin_button_text.text = wave_string;

        wave_begin_button_rt.anchoredPosition = Vector2.Lerp(wave_begin_button_rt.anchoredPosition, wave_begin_button_desired_pos, 0.1f);

        wave_ui_rt.anchoredPosition = Vector2.Lerp(wave_ui_rt.anchoredPosition, final_pos, 0.1f);

        var progress = WaveManager.GetCurrentStageProgress();

        // The underline's x scale eases toward stage progress in 0..1 at 5% per frame, so a jump
        // in progress grows the line smoothly.
        wave_ui_progress_underline.localScale = Vector3.Lerp(wave_ui_progress_underline.localScale, new Vector3(progress, 1f), 0.05f);
    }


    void _DrawAutoplayPanel()
    {
        // The autoplay panel is hidden on the loading, title, mode_select, character_select,
        // stage_select and cutscene scenes, and during cycle results or the BASE state. When shown
        // it rests at (-40,-40); when hidden it rests at y=205.
        bool should_be_visible = SceneTransitionManager.GetCurrentSceneName() != "loading" 
            && SceneTransitionManager.GetCurrentSceneName() != "title" 
            && SceneTransitionManager.GetCurrentSceneName() != "mode_select" 
            && SceneTransitionManager.GetCurrentSceneName() != "character_select" 
            && SceneTransitionManager.GetCurrentSceneName() != "stage_select" 
            && SceneTransitionManager.GetCurrentSceneName() != "cutscene" 
            && GameplayManager.GetCurrentState() != GameplayState.CYCLE_RESULTS 
            && !(GameplayManager.GetCurrentState() == GameplayState.BASE);
        
        if (!should_be_visible && autoplay_rt.anchoredPosition.y >= 200f)
            return;

        var desired_position = new Vector2(-40f, 200f + 5f);
        if (should_be_visible)
        {
            desired_position = new Vector2(-40f, -40f);
        }
        



        autoplay_rt.anchoredPosition = Vector2.Lerp(autoplay_rt.anchoredPosition, desired_position, 0.1f);

    }

    void _DrawTowerPane()
    {
        // The tower pane returns early once hidden and at or below y=-200. It rises to zero only
        // while a tower target is selected, no dialogue is running, and neither cycle results nor
        // game over are showing.
        if (!IsVisible() && tower_pane_rt.anchoredPosition.y <= -200f)
            return;

        var desired_position = new Vector2(0, -200f);
        if (IsVisible() && TowerSelectionGameplayPane.HasTarget() && !running_dialogue_request && GameplayManager.GetCurrentState() != GameplayState.CYCLE_RESULTS && !GameOverScreenManager.IsVisible())
        {
            desired_position = new Vector2(0f, 0f);
        }
        
        
        tower_pane_rt.anchoredPosition = Vector2.Lerp(tower_pane_rt.anchoredPosition, desired_position, 0.1f);
    }



    void _DrawCharacters()
    {
        // Portraits are shown only once a character is selected, outside character_select and
        // cutscene, and not during game over or gameplay cycle results. When hidden and both slots
        // are already past ±600, the method skips all work.
        bool character_is_visible = Character.GetSelectedCharacterID() > -1 && IsVisible() && SceneTransitionManager.GetCurrentSceneName() != "character_select" && SceneTransitionManager.GetCurrentSceneName() != "cutscene";
        
        if (GameOverScreenManager.IsVisible())
        {
            character_is_visible = false;
        }

        if (SceneTransitionManager.GetCurrentSceneName() == "gameplay" && GameplayManager.GetCurrentState() == GameplayState.CYCLE_RESULTS) {
            character_is_visible = false;
        }

        if (!character_is_visible && left_char_rt.anchoredPosition.x < -600f && right_char_rt.anchoredPosition.x > 600f)
            return;

        if (Character.GetSelectedCharacterID() <= -1) return; // no character chosen yet (loading, tutorial): no portrait to draw
        var char_data = Character.GetCharacterData(Character.GetSelectedCharacterID());

        // While the hurt timer runs, the left portrait uses the character's "damaged" sprite if it
        // has one. It flashes between white and red on a fast sine of time×40, and the timer loses
        // one arbor delta per frame.
        if(damage_timer > 0.0f)
        {
            if(char_data != null && char_data.ContainsKey("damaged"))
            {
                Sprite mugshot_sprite = ArborConfig.GetSprite(char_data["damaged"], "characters");
                mugshot_im_left.sprite = mugshot_sprite;
            }
            damage_timer -= ArborTimeManager.GetDeltaArborTime();
            float blink_signal = (Mathf.Sin(ArborTimeManager.GetTime() * 40f) + 1.0f) / 2f;
            mugshot_im_left.color = Color.Lerp(Color.white, Color.red, blink_signal);
        }
        else if (!running_dialogue_request)
        {
            // When idle, the neutral face is reloaded every frame. A blink frame chosen below
            // therefore only replaces it for the current frame, and the eyes reopen as soon as the
            // counter leaves the 1 to 15 window. Blinking needs both the half and closed sprites;
            // otherwise the counter just keeps counting down.
            _RefreshPlayerCharacterImage();
            mugshot_im_left.color = Color.white;

            Sprite blink_half_sprite = null;
            Sprite blink_closed_sprite = null;
            if (char_data.ContainsKey("blink_half")) {
                blink_half_sprite = ArborConfig.GetSprite(char_data["blink_half"], "db_img");
            }

            if (char_data.ContainsKey("blink_closed"))
            {
                blink_closed_sprite = ArborConfig.GetSprite(char_data["blink_closed"], "db_img");
            }

            blink_counter--;

            if (blink_half_sprite != null && blink_closed_sprite != null)
            {
                // Blink as half, closed, half, then stay neutral until the next random blink.

                if (blink_counter <= 15 && blink_counter > 10)
                {
                    mugshot_im_left.sprite = blink_half_sprite;
                }
                else if (blink_counter <= 10 && blink_counter > 5)
                {
                    mugshot_im_left.sprite = blink_closed_sprite; // Closed
                }
                else if (blink_counter <= 5 && blink_counter > 0)
                {
                    mugshot_im_left.sprite = blink_half_sprite;
                }
                

                if (blink_counter <= 0)
                {
                    blink_counter = UnityEngine.Random.Range(60, 300);
                }
            }
        }
        

        left_username_text.text = ArborUserManager.GetUserName();



        // During dialogue, ProcessDialogueRequest and ProcessDialogueNode own the portrait
        // positions and sprites. This branch only resets the tint and eases the slot scales back
        // to one, which also undoes the 1.1 and 1.25 "pop" scales those methods apply when a
        // speaker's sprite changes.
        if (running_dialogue_request)
        {
            mugshot_im_left.color = Color.white;
            mugshot_im_right.color = Color.white;

            left_char_rt.transform.localScale = Vector3.Lerp(left_char_rt.transform.localScale, Vector3.one, 0.1f);
            right_char_rt.transform.localScale = Vector3.Lerp(right_char_rt.transform.localScale, Vector3.one, 0.1f);
            return;
        }

        // Simple animation
        float tick = (Mathf.Sin(Time.time * 3f) + 1.0f) / 2f;
        // Idle breathing: the y scale swings between 1 and 1.075 on a sine of time×3. The right
        // mugshot keeps x=-1 so it stays mirrored to face left.
        Vector3 left_picture_final_scale = new Vector3(1, 1f + 0.075f * tick, 0.2f);
        Vector3 right_picture_final_scale = new Vector3(-1f, 1f + 0.075f * tick, 0.2f);
        left_char_mugshot_rt.transform.localScale = Vector3.Lerp(left_char_mugshot_rt.transform.localScale, left_picture_final_scale, 0.2f);
        right_char_mugshot_rt.transform.localScale = Vector3.Lerp(right_char_mugshot_rt.transform.localScale, right_picture_final_scale, 0.2f);


        Vector2 final_left_position = left_char_visible_position;
        Vector2 final_right_position = right_char_visible_position;

        if (!character_is_visible)
        {
            final_left_position = left_char_invisible_position;
        }

        // The right slot also hides when it has no sprite or the scene is stage_select. It eases
        // at 0.5 per frame, against 0.1 on the left, so it snaps in faster when a new enemy is
        // hit.
        if (!character_is_visible || mugshot_im_right.sprite == null || SceneTransitionManager.GetCurrentSceneName() == "stage_select")
        {
            final_right_position = right_char_invisible_position;
        }
        
        left_char_rt.anchoredPosition = Vector2.Lerp(left_char_rt.anchoredPosition, final_left_position, 0.1f);
        right_char_rt.anchoredPosition = Vector2.Lerp(right_char_rt.anchoredPosition, final_right_position, 0.5f);

        if(right_entity_data == null)
        {
            mugshot_im_right.sprite = null;
        }
    }

    void _OnEventDamageTaken(EventDamageTaken e)
    {
        // Any damage event whose entity name contains "player" starts the 0.75 hurt flash. Events
        // whose team is "player" stop there, so only other teams' entities can take over the right
        // portrait.
        if (e.entity_name.Contains("player"))
        {
            damage_timer = 0.75f;
        }
        
        if(e.team_name == "player")
        {
            return;
        }

        var ent = EntityInfo.GetInstance(e.entity_key);
        var is_different_entity = ent != right_entity_data;
        right_entity_data = ent;
        right_entity_hp_view.SetAssociatedEntity(ent);

        

        // The sprite and the 0.75 entry scale are only reset when a different entity is hit.
        // Repeated hits on the same target just keep the health view bound to it.
        if(is_different_entity)
        {
            right_char_rt.transform.localScale = Vector3.one * 0.75f;
            mugshot_im_right.sprite = GetSpriteForData(right_entity_data);
            mugshot_im_right.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(mugshot_im_right.sprite, 256);
        }
    }

    public Sprite GetSpriteForData(EntityInfo entity_data)
    {
        if(entity_data == null)
        {
            return null;
        }


        Sprite sprite = null;

        string entity_unit_id_s = entity_data.GetDatumString("id");
        var character_id = Character.GetCharIdForUnitType(entity_unit_id_s);
        // Units that map to a playable character use that character's health-bar face. Other units
        // fall back to the "standard" sprite of their aesthetic pack, looked up by the unit id
        // parsed as an invariant-culture integer. A result of null is treated elsewhere as "hide
        // the right slot".
        if(character_id != -1 && Character.GetCharacterData(character_id).ContainsKey("character_healthbar_face_png"))
        {
            sprite = ArborConfig.GetSprite(Character.GetCharacterData(character_id)["character_healthbar_face_png"], "characters");
        }
        else
        {
            var aesthetic_data = Unit.GetAestheticPackForUnit(int.Parse(entity_unit_id_s, System.Globalization.CultureInfo.InvariantCulture));
            if (aesthetic_data.ContainsKey("standard"))
            {
                sprite = ArborConfig.GetSprite(aesthetic_data["standard"], "unit_gameplay_aesthetics");
                mugshot_im_right.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(mugshot_im_right.sprite, 256);
            }
        }

        return sprite;
    }




    void _RefreshPlayerCharacterImage()
    {
        var character_id = Character.GetSelectedCharacterID();
        // Each early return disables the left image so no stale sprite shows. This happens when no
        // character is selected, the character has no face sprite name, or the sprite cannot be
        // loaded.
        if(character_id <= -1)
        {
            mugshot_im_left.enabled = false;
            return;
        }

        string sprite_name = Character.GetCharacterData(character_id)["character_healthbar_face_png"];
        if(sprite_name == null)
        {
            mugshot_im_left.enabled = false;
            return;
        }

        var sprite = ArborConfig.GetSprite(sprite_name, "characters");
        if (sprite == null)
        {
            mugshot_im_left.enabled = false;
            return;
        }

        mugshot_im_left.sprite = sprite;
        // The sprite is sized to a 240-unit normalised box. The examine text gets a fresh random
        // number on every call, which is every idle frame through _DrawCharacters.
        mugshot_im_left.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(sprite, 240);
        mugshot_im_left.GetComponent<AffExamine>().examine_message = "Hi there! " + UnityEngine.Random.Range(0, 10000);
        mugshot_im_left.enabled = true;
    }

    void _OnEventCharacterWasSelected(EventCharacterWasSelected e)
    {
        _RefreshPlayerCharacterImage();
    }

    

    void _OnEventCloudCommitFinished(EventCloudCommitFinished e)
    {
        // Cloud commits can arrive before config is loaded; character data is not read until it
        // is.
        if (!ArborConfig.IsInitialized())
        {
            return;
        }

        _RefreshPlayerCharacterImage();
    }

    IEnumerator _DoOnEventPostUserIdentityEstablished()
    {
        yield return new WaitForSeconds(0f);
    }

    void InitInventory() {
        // First renders the inventory by passing nulls, which makes _InventoryUpdated read the
        // datum itself. The callback is registered only after a later frame finds the player
        // entity, since the player may spawn after the scene loads.
        _InventoryUpdated(null, null, null);
        StartCoroutine(WaitForPlayerSpawnToRegisterInventoryCallback());
    }

    IEnumerator WaitForPlayerSpawnToRegisterInventoryCallback() {
        while(Unit.GetEntityForPlayer() == null) {
            yield return null;
        }
        Unit.GetEntityForPlayer().RegisterForDatumChangeCallback("inventory", _InventoryUpdated);
    }

    void _InventoryUpdated(string inventory_str_rep, string old_inventory_str, string entity_key) 
    {
        // The player entity is cached and re-fetched whenever it changes, so the item click
        // handlers and the Lua data proxy act on the current player. With no player the update is
        // dropped.
        if (player_data == null || player_data != Unit.GetEntityForPlayer()) {
            player_data = Unit.GetEntityForPlayer();
            if (player_data == null) {
                return;
            }
        }

        if(inventory_str_rep == null) {
            inventory_str_rep = player_data.GetDatumString("inventory");
        }

        // GetComponentsInChildren also returns scroll_content_rt's own RectTransform, so this
        // count is one more than the entries under it.
        RectTransform[] existing_elements = scroll_content_rt.GetComponentsInChildren<RectTransform>();
        if (inventory_str_rep == null || inventory_str_rep.Trim() == "") {
            return;
        }

        Item.InventorySerializer items = JsonUtility.FromJson<Item.InventorySerializer>(inventory_str_rep);

        // Example: 4 entries give 5 elements, and 3 items give num_to_remove 2, so the loop
        // destroys two children and stops. Destroy takes effect at the end of the frame, so
        // changing children while enumerating the transform does not break the foreach.
        int num_to_remove = (existing_elements.Length - items.items.Count);

        foreach (Transform child in scroll_content_rt) {
            GameObject.Destroy(child.gameObject);
            num_to_remove--;
            if (num_to_remove <= 0)
            {
                break;
            }
        }


        foreach (Item.InventoryItemSerializer item in items.items)
        {
            int iid = item.item_id;
            int iquantity = item.quantity;

            GameObject notepad_entry_temp = GameObject.Instantiate(PrefabBank.GetPrefab("character_status_item"));

            Sprite item_sprite = ArborConfig.GetSprite(Item.GetAestheticData(iid)["standard"], "item_aesthetics");

            notepad_entry_temp.transform.Find("icon").GetComponent<Image>().sprite = item_sprite;

            // A quantity of 1 or less shows a blank count.
            if (iquantity > 1)
            {
                notepad_entry_temp.transform.Find("quantity_text").GetComponent<Text>().text = iquantity.ToString();
            }
            else
            {
                notepad_entry_temp.transform.Find("quantity_text").GetComponent<Text>().text = "";
            }

            Dictionary<string, string> item_data = Item.GetData(iid);
            notepad_entry_temp.transform.Find("name_text").GetComponent<Text>().text = item_data["display_name"];

            var selectable = notepad_entry_temp.AddComponent<Selectable>();
            selectable.SetTooltip(item_data["display_name"] + "\n" + item_data["description"], 0.5f);

            var lua_code = item_data["lua_script_on_usage"];

            notepad_entry_temp.GetComponent<Button>().onClick.RemoveAllListeners();
            // Clicking runs the item's Lua usage script with "data" bound to the player. The item
            // is removed from the inventory only when the script returns true, and the usage voice
            // line plays either way. The listener list is cleared first so a reused button does
            // not fire twice.
            notepad_entry_temp.GetComponent<Button>().onClick.AddListener(() => 
            {
                if (ArborLuaManager.ExecuteLuaScript(lua_code, "item_usage_lua_" + item_data["id"], LuaPassInUserData).Boolean)
                {
                    Item.ChangeItemInInventory(player_data, int.Parse(item_data["id"], CultureInfo.InvariantCulture), -1);
                }
                ArborVocalManager.PlayGameplayVocal(Character.GetSelectedCharacterUnitID(), "item_usage", 0.5f);
            });

            notepad_entry_temp.transform.SetParent(scroll_content_rt, false);
        }
    }

    void LuaPassInUserData(MoonSharp.Interpreter.Script script)
    {
        // The proxy type is registered before an instance is placed in script globals, so Lua
        // scripts can call its members through reflection.
        MoonSharp.Interpreter.UserData.RegisterType<HasDataLuaProxy>(MoonSharp.Interpreter.InteropAccessMode.Reflection, null);
        script.Globals["data"] = new HasDataLuaProxy(player_data);
    }


    /// <summary>
    /// Mailbox between the Yarn runner and ProcessDialogueRequest. The runner's callbacks store the
    /// latest line or option set with its continuation, and the processing loop polls these fields,
    /// then clears them before continuing.
    /// </summary>
    class DialogueRequestOptions
    {
        public LineInfo current_line;
        public System.Action request_new_line_callback;

        public Yarn.OptionSet current_options;
        public System.Action<int> current_options_selection_callback;

        public void OnLineReached(Yarn.Line line, System.Action continue_action)
        {
            current_line = new LineInfo(line);
            request_new_line_callback = continue_action;
        }

        public void OnOptionsReached(Yarn.OptionSet options, System.Action<int> selection_callback)
        {
            current_options = options;
            current_options_selection_callback = selection_callback;
        }
    }


    public static void RequestDialogue(DialogueRequest d)
    {
        if (instance == null)
            return;

        // Requests are only queued here; the PollForDialogueRequests coroutine starts them one at
        // a time on a later frame.
        instance.dialogue_request_queue.Enqueue(d);
    }
    
    /// <summary>
    /// Coroutine form of RequestDialogue. It queues the node with a callback that flips a local
    /// flag, then yields once per frame until that flag is set, so callers can yield on a whole
    /// conversation.
    /// </summary>
    public static IEnumerator DoRequestDialogue(string dialogue_node_id) {
        bool finished = false;
        RequestDialogue(new DialogueRequest(dialogue_node_id, () => {
            finished = true;
        }));

        while (finished == false) {
            yield return null;
        }
    }

    Queue<DialogueRequest> dialogue_request_queue = new Queue<DialogueRequest>();
    IEnumerator PollForDialogueRequests()
    {
        while (true)
        {
            // At most one request runs at a time. The flag is set before the request coroutine
            // starts, so a request queued in the same frame waits until the running one clears it.
            if (dialogue_request_queue.Count > 0 && running_dialogue_request == false)
            {
                running_dialogue_request = true;
                var dialogue_node_id = dialogue_request_queue.Dequeue();
                ArborCoroutine.ArborStartCoroutine2(ProcessDialogueRequest(dialogue_node_id), this);
            }
            yield return null;
        }
    }

    DialogueProgressionMode dialogue_progression_mode = DialogueProgressionMode.CLICK;
    DialogueProgressionLocation dialogue_progression_location = DialogueProgressionLocation.CHARACTER_BUBBLE;
    /// <summary>
    /// These settings are reset to CLICK and CHARACTER_BUBBLE each time a request starts, so values
    /// set before a request begins are overwritten and only changes made during the dialogue take
    /// effect.
    /// </summary>
    public static void SetDialogueProgressionMode(DialogueProgressionMode new_mode) {
        CharacterStatusCanvas.instance.dialogue_progression_mode = new_mode;
    }

    public static void SetDialogueProgressionLocation(DialogueProgressionLocation new_location) {
        CharacterStatusCanvas.instance.dialogue_progression_location = new_location;
    }

    Vector2 dialogue_bubble_visible_position = new Vector2(0, 75f);
    Vector2 dialogue_bubble_hidden_position = new Vector2(0, -200f);


    public static void SetDialogueCharacterEmotionalState(string character_display_name, string emotional_state) 
    {
        if (character_display_name == null || emotional_state == null) {
            return;
        }

        // Keys and values are trimmed and lower-cased so lookups during dialogue ignore case and
        // spacing. A later call for the same name replaces the earlier state.
        CharacterStatusCanvas.instance.character_to_ui_emotional_state[character_display_name.Trim().ToLowerInvariant()] = emotional_state.Trim().ToLowerInvariant();
    }

    bool running_dialogue_request = false;
    IEnumerator ProcessDialogueRequest(DialogueRequest request)
    {
        DialogueRequestOptions options = new DialogueRequestOptions();

        if (request == null) 
        {
            ArborDebug.LogWarning("[CharacterStatusCanvas.ProcessDialogueRequest] Can't run null dialogue request.");
            running_dialogue_request = false;
            
            yield break;
        }

        request.dialogue_start_node_name = request.dialogue_start_node_name.Trim();
        if (request.dialogue_start_node_name == "" || request.dialogue_start_node_name == null)
        {
            // The finished callback still runs for an empty node name. Without it, a caller
            // waiting in DoRequestDialogue would never finish. The running flag is released so the
            // queue moves on.
            if (request.finished_callback != null)
            {
                request.finished_callback();
            }
            running_dialogue_request = false;
            ArborDebug.LogWarning("[CharacterStatusCanvas.ProcessDialogueRequest] Can't run dialogue node [" + request.dialogue_start_node_name + "]");

            yield break;
        }

        if(ArborYarnDialogueLoader.DoesNodeExist(request.dialogue_start_node_name) == false)
        {
            if (request.finished_callback != null)
            {
                request.finished_callback();
            }
            running_dialogue_request = false;
            ArborDebug.LogWarning("[CharacterStatusCanvas.ProcessDialogueRequest] requested dialogue node does not exist [" + request.dialogue_start_node_name + "]");
            ArborYarnDialogueLoader.DebugPrintAllNodes();
            yield break;
        }
        

        // Each conversation starts from clean state: no emotions, click-to-advance and the
        // speech-bubble layout.
        character_to_ui_emotional_state.Clear();

        // default to using "clicking" to progress.
        dialogue_progression_mode = DialogueProgressionMode.CLICK;
        dialogue_progression_location = DialogueProgressionLocation.CHARACTER_BUBBLE;

        if(Camera.main.transform.parent != null)
        {
            // Camera follow and zoom helpers are turned off so ProcessDialogueNode's camera moves
            // toward the speaker are not pulled back. They are re-enabled after the conversation.
            Camera.main.transform.parent.GetComponent<LerpToDesiredZoom>().enabled = false;
        }

        if (Camera.main.transform.parent != null)
            Camera.main.transform.parent.GetComponent<LerpToDesiredPosition>().enabled = false;

        // Hide the left and right character
        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_left, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);
        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_right, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);

        ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(left_char_rt, left_char_rt.anchoredPosition, left_char_invisible_position, 0.25f, ArborEaseBank.GetEase("out")), this);
        var wait_handle = ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(right_char_rt, right_char_rt.anchoredPosition, right_char_invisible_position, 0.25f, ArborEaseBank.GetEase("out")), this);


        // Both gameplay portraits fade and slide out over 0.25. Only the right slide is awaited,
        // since both run for the same time, and then the slots are forced to the hidden positions
        // and their buttons are turned off.
        yield return wait_handle;

        mugshot_im_left.sprite = null;
        mugshot_im_right.sprite = null;
        left_char_rt.anchoredPosition = left_char_invisible_position;
        right_char_rt.anchoredPosition = right_char_invisible_position;

        mugshot_im_left.GetComponent<Button>().enabled = false;
        mugshot_im_right.GetComponent<Button>().enabled = false;

        right_dialogue_char_name = null;
        left_dialogue_char_name = null;

        options.current_line = null;
        options.request_new_line_callback = null;

        // The runner delivers lines and options through these callbacks into the options object,
        // so they must be registered before StartDialogue.
        DialogueRunner.RegisterForOnLineReached(options.OnLineReached);

        options.current_options_selection_callback = null;

        DialogueRunner.RegisterForOnOptionsReached(options.OnOptionsReached);

        dialogue_runner.StartDialogue(request.dialogue_start_node_name);
        
        Transform talking_unit = null;

        // The loop keeps going while the runner is active or a delivered line or option set is
        // still pending. The inner wait yields until the runner hands over the next one.
        while(DialogueRunner.IsDialogueRunning || options.current_line != null || options.current_options_selection_callback != null)
        {
            while (options.current_line == null && options.current_options_selection_callback == null) {
                yield return null;
            }

            string dialogue_data = "";
            if(options.current_line != null) {
                ArborDialogueData.strings.TryGetValue(options.current_line.line.ID, out dialogue_data);
            }

            // Line text may carry a speaker prefix. For example, "Guide_r:Hi" gives '_' at 5 and
            // ':' at 7, the character after '_' is 'r', so the speaker "Guide" goes on the RIGHT
            // with text "Hi". Any letter other than 'l' means RIGHT. With only a colon the speaker
            // defaults to LEFT, and with neither the whole line is text with no speaker.
            int left_right_char_index = dialogue_data.IndexOf('_');
            int speaker_character_index = dialogue_data.IndexOf(':');

            string found_character_name = "";
            string final_dialogue_text = dialogue_data;
            if(dialogue_progression_location == DialogueProgressionLocation.CHARACTER_BUBBLE) {
                DialogueCharPosition character_position = DialogueCharPosition.LEFT;
                if (left_right_char_index != -1 && speaker_character_index != -1) {

                    if (dialogue_data[left_right_char_index + 1] == 'l')
                    {
                        character_position = DialogueCharPosition.LEFT;
                    }
                    else
                    {
                        character_position = DialogueCharPosition.RIGHT;
                    }

                    found_character_name = dialogue_data.Substring(0, left_right_char_index);
                    final_dialogue_text = dialogue_data.Substring(speaker_character_index + 1);
                }
                else if(speaker_character_index != -1) {
                    found_character_name = dialogue_data.Substring(0, speaker_character_index);
                    final_dialogue_text = dialogue_data.Substring(speaker_character_index + 1);
                }


                int character_id = Character.GetCharacterIDFromDisplayName(found_character_name);

                Sprite mugshot = null;

                if(character_id != -1)
                {
                    string mugshot_name = Character.GetCharacterData(character_id)["character_healthbar_face_png"];
                    // An emotion such as "happy" becomes "ui_happy". If the character data has
                    // that key, its sprite replaces the default face.
                    if(character_to_ui_emotional_state.ContainsKey(found_character_name.Trim().ToLowerInvariant())) {
                        string emotional_state = character_to_ui_emotional_state[found_character_name.Trim().ToLowerInvariant()];
                        if(!emotional_state.StartsWith("ui_", StringComparison.Ordinal)) {
                            emotional_state = "ui_" + emotional_state.Trim().ToLowerInvariant();
                        }

                        if(Character.GetCharacterData(character_id).ContainsKey(emotional_state)) {
                            mugshot_name = Character.GetCharacterData(character_id)[emotional_state];
                        }
                    }

                    mugshot = ArborConfig.GetSprite(mugshot_name, "characters");
                }

                // When a spawned unit matches the speaker's name, it is turned to face the
                // opposite side from its portrait. A left-slot speaker faces right, and a
                // right-slot speaker faces left.
                talking_unit = Unit.FindSpawnedUnit(found_character_name);
                if(talking_unit != null)
                {
                    if (character_position == DialogueCharPosition.LEFT)
                    {
                        talking_unit.FindDescendentWithName("character").GetComponent<UnitCharacterVisuals>().BumpFacingDirection(Vector3.right);
                    }
                    else
                    {
                        talking_unit.FindDescendentWithName("character").GetComponent<UnitCharacterVisuals>().BumpFacingDirection(Vector3.left);
                    }
                }

                DialogueNode node = new DialogueNode(final_dialogue_text, found_character_name.Trim().ToLowerInvariant(), mugshot, character_position, null, true, talking_unit, options.current_options, options.current_options_selection_callback);
                yield return ArborCoroutine.ArborStartCoroutineAlt2(ProcessDialogueNode(node), this);
            } else if(dialogue_progression_location == DialogueProgressionLocation.CENTER) {
                CenterTextRequest request2 = new CenterTextRequest();
                request2.message = dialogue_data;
                request2.duration_sec = 1.5f;
                yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCenterTextManager.RequestText(request2), this);
            } else if (dialogue_progression_location == DialogueProgressionLocation.LOWER_CENTER) {
                CenterTextRequest request2 = new CenterTextRequest();
                request2.message = dialogue_data;
                request2.duration_sec = 1.5f;
                request2.ending_delay_sec = 1.5f;
                request2.location = CenterTextLocation.LOWER_CENTER;
                yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCenterTextManager.RequestText(request2), this);
            }

            options.current_line = null;
            options.current_options_selection_callback = null;
            // Both mailbox fields are cleared before the runner's continuation is called, because
            // the continuation may deliver the next line at once through the callbacks.
            options.request_new_line_callback();
        }

        DialogueRunner.UnRegisterForOnLineReached(options.OnLineReached);

        DialogueRunner.UnRegisterForOnOptionsReached(options.OnOptionsReached);

        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.MoveObjectOverTime(dialogue_rt, dialogue_bubble_visible_position, dialogue_bubble_hidden_position, 0.25f, ArborEaseBank.GetEase("out")), this);
        // The finished callback runs as soon as the runner ends and the bubble starts to hide,
        // before the portrait exit animation completes.
        if(request.finished_callback != null) {
            request.finished_callback();
        }
        // Hide the left and right character
        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_left, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);
        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_right, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);
        ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(left_char_rt, left_char_rt.anchoredPosition, left_char_invisible_position, 0.5f, ArborEaseBank.GetEase("out")), this);
        wait_handle = ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(right_char_rt, right_char_rt.anchoredPosition, right_char_invisible_position, 0.5f, ArborEaseBank.GetEase("out")), this);
        
        yield return wait_handle;

        // After the exit slide, the player's gameplay face is restored, the enemy slot is cleared,
        // and the right image returns to 240×240. The running flag is released last, so
        // _DrawCharacters takes the portraits back only once they are back in gameplay form.
        _RefreshPlayerCharacterImage();
        mugshot_im_right.sprite = null;

        if(Camera.main.transform.parent != null && Camera.main.transform.parent.GetComponent<LerpToDesiredZoom>() != null) {
            Camera.main.transform.parent.GetComponent<LerpToDesiredZoom>().enabled = true;
        }

        if (Camera.main.transform.parent != null && Camera.main.transform.parent.GetComponent<LerpToDesiredPosition>() != null)
        {
            Camera.main.transform.parent.GetComponent<LerpToDesiredPosition>().enabled = true;
        }

        mugshot_im_right.GetComponent<RectTransform>().sizeDelta = new Vector2(240f, 240f);
        mugshot_im_left.GetComponent<Button>().enabled = true;
        mugshot_im_right.GetComponent<Button>().enabled = true;
        running_dialogue_request = false;
        yield return null;
    }





    IEnumerator ProcessDialogueNode(DialogueNode node)
    {
        RectTransform talking_char_rt = null;

        // Text is cleared only for spoken lines. An option set leaves the previous line's text in
        // the bubble while the choices show.
        if (node.options_selection_callback == null) {
            dialogue_text.text = "";
        }

        foreach(RectTransform t in dialogue_option_panes) {
            t.gameObject.SetActive(false);
        }

        // Move the camera
        if (node.unit_transform != null) {
            float from_orthographic_size = Camera.main.orthographicSize;
            // The camera target is the unit's visual centre, offset from its pivot, and pulled 10
            // units back along the camera's forward axis. The camera rig moves and zooms to size 3
            // over one second.
            Vector3 ortho_offset = TDUtilities.GetCenterOfEntity(node.unit_transform.gameObject) - node.unit_transform.position - Camera.main.transform.forward * 10.0f;
            float animation_time = 1.0f;
            float target_zoom = 3f;
            // Block for a little bit.
            ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.MoveObjectOverTime(Camera.main.transform.parent, Camera.main.transform.parent.position, node.unit_transform, ortho_offset, animation_time, ArborEaseBank.GetEase("inout")), this);
            ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeValueOverTime((float zoom_value) => {
                Camera.main.orthographicSize = zoom_value;
            }, from_orthographic_size, target_zoom, animation_time, ArborEaseBank.GetEase("inout")), this);
            // The one-second wait happens only when the zoom or position is more than 0.1 away
            // from the target, so consecutive lines from an already-framed unit are not delayed.
            if (Mathf.Abs(target_zoom - Camera.main.orthographicSize) > 0.1f || (((node.unit_transform.position + ortho_offset) - Camera.main.transform.parent.position).magnitude > 0.1f)) {
                yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(animation_time), this);
            }
        }

        // Show the dialogue bubble
        ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.MoveObjectOverTime(dialogue_rt, dialogue_rt.anchoredPosition, new Vector2(dialogue_rt.anchoredPosition.x, dialogue_bubble_visible_position.y), 0.25f, ArborEaseBank.GetEase("out")), this);

        // Set up the characters
        if (node.options_selection_callback == null)
        {
            if (node.dialogue_position == DialogueCharPosition.LEFT)
            {
                dialogue_text_rt.anchoredPosition = new Vector2(150, 0);
                talking_char_rt = mugshot_im_left.GetComponent<RectTransform>();

                // A new speaker on this side gets the full swap: fade out, slide off, change
                // sprite at a 540 size, fade in, then slide to the dialogue position. The same
                // speaker with a new sprite, such as a changed emotion, only pops its scale up for
                // _DrawCharacters to ease back.
                if (node.char_name != left_dialogue_char_name)
                {
                    ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_left, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);

                    yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(left_char_rt, left_char_rt.anchoredPosition, left_char_invisible_position, 0.25f, ArborEaseBank.GetEase("out")), this);

                    mugshot_im_left.sprite = node.char_sprite;
                    mugshot_im_left.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(node.char_sprite, 540);

                    ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_left, new Color(1, 1, 1, 0), Color.white, 0.25f, ArborEaseBank.GetEase("out")), this);

                    yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(left_char_rt, left_char_rt.anchoredPosition, left_char_dialogue_visible_position, 0.25f, ArborEaseBank.GetEase("out")), this);

                    
                }
                else
                {

                    if (mugshot_im_left.sprite != node.char_sprite)
                    {
                        left_char_rt.transform.localScale = Vector3.one * 1.1f;
                    }
                    mugshot_im_left.sprite = node.char_sprite;
                    mugshot_im_left.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(node.char_sprite, 540);
                }
                left_dialogue_char_name = node.char_name;
            }
            else if (node.dialogue_position == DialogueCharPosition.RIGHT)
            {
                // The text shifts left for right-side speakers to leave room for the right
                // portrait.
                dialogue_text_rt.anchoredPosition = new Vector2(-125, 0);
                talking_char_rt = mugshot_im_right.GetComponent<RectTransform>();

                if (node.char_name != right_dialogue_char_name)
                {
                    ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_right, Color.white, new Color(1, 1, 1, 0), 0.25f, ArborEaseBank.GetEase("out")), this);

                    yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(right_char_rt, right_char_rt.anchoredPosition, right_char_invisible_position, 0.25f, ArborEaseBank.GetEase("out")), this);

                    mugshot_im_right.sprite = node.char_sprite;
                    mugshot_im_right.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(node.char_sprite, 540);

                    ArborCoroutine.ArborStartCoroutine2(ArborCoroutine.ChangeColorOverTime(mugshot_im_right, new Color(1, 1, 1, 0), Color.white, 0.25f, ArborEaseBank.GetEase("out")), this);

                    yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.MoveObjectOverTime(right_char_rt, right_char_rt.anchoredPosition, right_char_dialogue_visible_position, 0.25f, ArborEaseBank.GetEase("out")), this);

                    
                }
                else
                {
                    if (mugshot_im_right.sprite != node.char_sprite) {
                        right_char_rt.transform.localScale = Vector3.one * 1.25f;
                    }

                    mugshot_im_right.sprite = node.char_sprite;
                    mugshot_im_right.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(node.char_sprite, 540);
                }

                right_dialogue_char_name = node.char_name;
            }
        }

        if(node.options_selection_callback == null) {
            float talking_counter = 0f;
            // The scale is saved before typing starts and restored afterwards, so the talking bob
            // leaves the portrait unchanged.
            Vector3 initial_talking_char_scale = talking_char_rt.transform.localScale;

            // Typewriter effect: one character is added per frame while the portrait bobs up to 5%
            // on a fast sine. Right-side portraits keep x=-1 so they stay mirrored.
            while (dialogue_text.text.Length < node.dialogue_text.Length)
            {
                char new_char = node.dialogue_text[dialogue_text.text.Length];
                dialogue_text.text += new_char;

                talking_counter += ArborTimeManager.GetDeltaArborTime();
                float talking_sin_signal = Mathf.Abs((Mathf.Sin(talking_counter * 35f) + 1.0f) / 2.0f);
                if (node.dialogue_position == DialogueCharPosition.LEFT)
                {
                    talking_char_rt.transform.localScale = Vector3.one + Vector3.up * 0.05f * talking_sin_signal;
                }
                else
                {
                    talking_char_rt.transform.localScale = new Vector3(-1f, 1, 1) + Vector3.up * 0.05f * talking_sin_signal;
                }

                // Pause helper that keeps the talking bob running during punctuation delays by
                // sharing talking_counter with the loop through the closure.
                IEnumerator WaitForArborSecondsCharacterTalking(float delay_time_sec) {
                    float initial_time = ArborTimeManager.GetTime();
                    while (ArborTimeManager.GetTime() - initial_time < delay_time_sec) {
                        talking_counter += ArborTimeManager.GetDeltaArborTime();
                        talking_sin_signal = Mathf.Abs((Mathf.Sin(talking_counter * 35f) + 1.0f) / 2.0f);
                        if (node.dialogue_position == DialogueCharPosition.LEFT)
                        {
                            talking_char_rt.transform.localScale = Vector3.one + Vector3.up * 0.05f * talking_sin_signal;
                        }
                        else
                        {
                            talking_char_rt.transform.localScale = new Vector3(-1f, 1, 1) + Vector3.up * 0.05f * talking_sin_signal;
                        }
                        yield return null;
                    }
                }

                // In CLICK mode, a click while typing fills in the full line. The loop condition
                // then fails and the typing ends at once.
                if(ArborInput.GetMouseButtonDown(0) && dialogue_progression_mode == DialogueProgressionMode.CLICK)
                {
                    dialogue_text.text = node.dialogue_text;
                }

                // A comma pauses 0.15, and a full stop, question mark or exclamation mark pauses
                // 0.25, both counted in arbor time.
                if(new_char == ',')
                {
                    yield return ArborCoroutine.ArborStartCoroutineAlt2(WaitForArborSecondsCharacterTalking(0.15f), this);
                }

                if(new_char == '.' || new_char == '?' || new_char == '!')
                {
                    yield return ArborCoroutine.ArborStartCoroutineAlt2(WaitForArborSecondsCharacterTalking(0.25f), this);
                }

                // delay between letters
                yield return null;
            }

            talking_char_rt.transform.localScale = initial_talking_char_scale;

            if (dialogue_progression_mode == DialogueProgressionMode.CLICK) {
                dialogue_prompt_icon_rt.gameObject.SetActive(true);
                while (!ArborInput.GetMouseButtonDown(0)) {
                    // While waiting for the click, the prompt icon sits 550 units right for left
                    // speakers or 350 for right speakers, and 50 up. It bounces by up to a quarter
                    // of the bubble's height following |sin(time×3)|.
                    Vector2 offset = (Vector2.right * 550f);
                    if (node.dialogue_position == DialogueCharPosition.RIGHT) {
                        offset = (Vector2.right * 350f);
                    }

                    dialogue_prompt_icon_rt.localPosition = offset + Vector2.up * 50f + Vector2.up * dialogue_rt.sizeDelta.y * 0.25f * Mathf.Abs(Mathf.Sin(ArborTimeManager.GetTime() * 3f));
                    yield return null;
                }

                dialogue_prompt_icon_rt.gameObject.SetActive(false);
            } else if(dialogue_progression_mode == DialogueProgressionMode.AUTOMATIC) {
                // Wait a little bit after full text appears
                yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(1.0f), this);
            }
        }
        else
        {
            // We have options to display.
            bool option_chosen = false;

            int option_index = 0;
            foreach (Yarn.OptionSet.Option option in node.options.Options) {
                // The index is copied per option so each pane's handler reports its own option
                // index rather than the loop's final value.
                int inner_index = option_index;

                dialogue_option_panes[option_index].gameObject.SetActive(true);
                dialogue_option_panes[option_index].FindDescendentWithName("dialogue_text").GetComponent<Text>().text = ArborDialogueData.strings[option.Line.ID];

                void _OnPaneClicked() {
                    node.options_selection_callback(inner_index);
                    option_chosen = true;
                }

                // Old listeners are removed because the panes are reused across option sets.
                // Without this, one click would also fire handlers from earlier choices.
                dialogue_option_panes[option_index].GetComponent<Button>().onClick.RemoveAllListeners();
                dialogue_option_panes[option_index].GetComponent<Button>().onClick.AddListener(_OnPaneClicked);

                ++option_index;
            }
            // Waits until a pane is clicked. The chosen index has already gone to the runner's
            // selection callback, and the caller then continues the runner.
            while(!option_chosen) {
                yield return null;
            }
        }
    }

    public void AddStringTable(YarnProgram yarnScript)
    {
        var table = new TextAsset();

        if (table == null || string.IsNullOrEmpty(table.text))
        {
            table = yarnScript.baseLocalisationStringTable;
        }
    }


    public static void SetVisible(bool b)
    {
        is_visible = b;
    }

    public static bool IsRunningDialogue()
    {
        if (instance == null)
        {
            return false;
        }
        return instance.running_dialogue_request || instance.running_dialogue_request;
    }


    public static bool IsVisible()
    {
        // Overlay visibility comes only from the current scene and state. It is hidden on loading
        // and title, while the results screen is up, and during gameplay cycle results, and shown
        // everywhere else.
        if(SceneTransitionManager.GetCurrentSceneName() == "loading" || ResultsScreenManager.IsVisible() || SceneTransitionManager.GetCurrentSceneName() == "title" || (SceneTransitionManager.GetCurrentSceneName() == "gameplay" && GameplayManager.GetCurrentState() == GameplayState.CYCLE_RESULTS))
        {
            return false;
        }
        return true;
    }
}
