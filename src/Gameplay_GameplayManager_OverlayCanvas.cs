/*
 * A single persistent overlay manager runs the path from a load request to a running stage and on
 * to its end. DoLoadGameplay switches to the gameplay scene if needed, loads the stage, and
 * prepares the shutter panels and lives display. It then starts either the base-area setup or the
 * standard-area setup. The standard path runs _DoIntro, which can play the spinning camera intro
 * before BeginGameplay hands control back to the camera and starts a coroutine that watches the
 * match. Update eases the two panels toward offsets picked by intro_shutters_state. The static
 * _current_state gates tower building and DoEnemiesExist, and event handlers subscribed in Awake
 * switch music and spawn items when a rest period is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization; using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using ArborJSON;
using UnityEngine.Analytics;

public class GameplayManager : MonoBehaviour
{
	/// <summary>
	/// The surviving instance. The static loading coroutines dereference it directly, so some
	/// GameplayManager must have run Awake before LoadGameplay is called.
	/// </summary>
	static GameplayManager _instance;
	/// <summary>
	/// Shared phase flag. It is INTRO or BASE during loading, GAMEPLAY after BeginGameplay, and
	/// OUTRO once the battle monitor decides the match is over. Tower creation and DoEnemiesExist
	/// act only in GAMEPLAY.
	/// </summary>
	static GameplayState _current_state;
	/// <summary>
	/// Set by DoLoadGameplay only after its null check. BeginGameplay and the battle monitor read
	/// it back, so they see the config of the most recent accepted load.
	/// </summary>
	static LoadGameplayConfig current_config;

    /// <summary>
    /// Picks the panel target in Update. CLOSED snaps both panels to offset zero, PARTIAL eases
    /// them toward 360 units up and down, and OPEN eases them toward 560.
    /// </summary>
    enum IntroShuttersState
    {
        CLOSED,
        PARTIAL,
        OPEN,
    }

    /// <summary>
    /// Maps raw time progress to eased progress for the camera moves in
    /// MoveObjectToPositionWhileAiming. It is also sampled once with progress a little past 1 on
    /// the last frame.
    /// </summary>
    public AnimationCurve intro_camera_ease;

    private RectTransform canvas_rt;
    private RectTransform upper_panel_rt;
    private Text upper_panel_text;
    private RectTransform lower_panel_rt;
    private Text lower_panel_text;

    /// <summary>
    /// Direct child named "Canvas", found with Find rather than the descendant search. _DoIntro
    /// activates it, and the spin intro deactivates it when it ends.
    /// </summary>
    private GameObject canvas_g;
    /// <summary>
    /// Starts fully transparent and ignores raycasts until DoLoadGameplay shows it, so the overlay
    /// does not catch input before a stage load.
    /// </summary>
    private CanvasGroup cg;

	/// <summary>
	/// Optional hook. _StandardAreaLoad passes in the current upper text and shows whatever string
	/// comes back. Because it is static, it must be assigned before the load reaches that step.
	/// </summary>
	public static DelegateStringStringParam upper_intro_text_interrupt;
 	public static DelegateStringStringParam lower_intro_text_interrupt;

    /// <summary>
    /// Defaults to CLOSED, the first enum value, so the panels sit at offset zero until a load
    /// changes the state.
    /// </summary>
    private IntroShuttersState intro_shutters_state;

	/// <summary>
	/// Only this subscription is kept in a field; the three subscriptions below are not stored.
	/// </summary>
	private Subscription<EventCreateTower> create_tower_sub;

    /// <summary>
    /// When true, the spin intro skips its opener block and goes straight to the spin.
    /// </summary>
    public static bool quick_start;

    static public GameplayState GetCurrentState() 
    {
		return _current_state;
	}

    public static LoadGameplayConfig GetCurrentGameplayConfig()
    {
		return current_config;
	}

	/// <summary>
	/// The first instance is kept across scene loads. Any later instance destroys its whole
	/// GameObject, so only one manager ever resolves the UI references and subscribes to events.
	/// The lookups require descendants named Canvas, upper_panel, lower_panel, upper_text and
	/// lower_text.
	/// </summary>
	void Awake()
	{
		if(_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
            this.cg = this.transform.FindDescendentWithName("Canvas").GetComponent<CanvasGroup>();

            this.canvas_rt = this.transform.FindDescendentWithName("Canvas").GetComponent<RectTransform>();
            this.upper_panel_rt = this.transform.FindDescendentWithName("upper_panel").GetComponent<RectTransform>();
            this.lower_panel_rt = this.transform.FindDescendentWithName("lower_panel").GetComponent<RectTransform>();

            this.upper_panel_text = this.transform.FindDescendentWithName("upper_text").GetComponent<Text>();
            this.lower_panel_text = this.transform.FindDescendentWithName("lower_text").GetComponent<Text>();

            this.canvas_g = this.transform.Find("Canvas").gameObject;

            // The overlay stays hidden and non-interactive until a load begins.
            this.cg.alpha = 0f;
            this.cg.blocksRaycasts = false;
            this.cg.interactable = false;

            // The subscriptions run only on the kept instance, so a destroyed duplicate never
            // receives these events.
            this.create_tower_sub = ArborEventBus.Subscribe<EventCreateTower>(_OnTowerClicked);

			ArborEventBus.Subscribe<EventWaveRestingPeriodBegun>(_OnRestingPeriodBegun);
			ArborEventBus.Subscribe<EventWaveBegan>(_OnWaveBegan);
			ArborEventBus.Subscribe<EventSkipWaveRestingPeriod>(_OnEventSkipWaveRestingPeriod);
		}
	}

    /// <summary>
    /// CLOSED lerps with t = 1, which places both panels at zero in a single frame. PARTIAL and
    /// OPEN move 10% of the remaining gap each frame, so the speed depends on frame rate. For
    /// example, going from 0 toward 560 gives 56 after one frame and 106.4 after two.
    /// </summary>
    void Update()
    {
        if(this.intro_shutters_state == IntroShuttersState.CLOSED)
        {
            this.lower_panel_rt.anchoredPosition = Vector2.Lerp(this.lower_panel_rt.anchoredPosition, Vector3.zero, 1f);
            this.upper_panel_rt.anchoredPosition = Vector2.Lerp(this.upper_panel_rt.anchoredPosition, Vector3.zero, 1f);
        }
        else if(this.intro_shutters_state == IntroShuttersState.PARTIAL)
        {
            this.lower_panel_rt.anchoredPosition = Vector2.Lerp(this.lower_panel_rt.anchoredPosition, Vector3.down * 360f, 0.1f);
            this.upper_panel_rt.anchoredPosition = Vector2.Lerp(this.upper_panel_rt.anchoredPosition, Vector3.up * 360f, 0.1f);
        }
        else if(this.intro_shutters_state == IntroShuttersState.OPEN)
        {
            this.lower_panel_rt.anchoredPosition = Vector2.Lerp(this.lower_panel_rt.anchoredPosition, Vector3.down * 560f, 0.1f);
            this.upper_panel_rt.anchoredPosition = Vector2.Lerp(this.upper_panel_rt.anchoredPosition, Vector3.up * 560f, 0.1f);
        }

        // Recomputed every frame so the panels follow canvas resizes. A 1920x1080 canvas gives
        // each panel a sizeDelta of (1920, -540).
        this.upper_panel_rt.sizeDelta = new Vector2(this.canvas_rt.sizeDelta.x, -this.canvas_rt.sizeDelta.y * 0.5f);
        this.lower_panel_rt.sizeDelta = new Vector2(this.canvas_rt.sizeDelta.x, -this.canvas_rt.sizeDelta.y * 0.5f);
    }

	/// <summary>
	/// Fire-and-forget entry point. Callers cannot wait on the load through this method.
	/// </summary>
	public static void LoadGameplay(LoadGameplayConfig config)
	{
		ArborCoroutine.ArborStartCoroutine(DoLoadGameplay(config));
	}

    /// <summary>
    /// A null config or a config without desired_stage makes the coroutine end at once.
    /// current_config keeps its old value and the overlay stays hidden.
    /// </summary>
    public static IEnumerator DoLoadGameplay(LoadGameplayConfig config)
    {
        if(config == null || config.desired_stage == null)
        {
            yield break;
        }

        // The overlay is shown and made to block input for the rest of the load.
        _instance.cg.alpha = 1f;
        _instance.cg.blocksRaycasts = true;
        _instance.cg.interactable = true;

        current_config = config;

        // The coroutine polls the scene name every frame after requesting the fade. If the active
        // scene never becomes "gameplay", it waits indefinitely.
        if(config.force_gameplay_scene)
        {
            if(SceneTransitionManager.GetCurrentSceneName() != "gameplay")
            {
                SceneTransitionManager.RequestSceneTransitionFade("gameplay");

                //allow scene to start transition
                while(SceneTransitionManager.GetCurrentSceneName() != "gameplay")
                {
                    yield return null;
                }
            }
        }

        // Waits for the stage to finish loading, because the steps below read the stage ID and
        // player data.
        yield return ArborCoroutine.ArborStartCoroutineAlt(Stage.DoLoad(config.desired_stage));
        
        if(config.should_do_UI_intro)
        {
            // With the UI intro, the panels are parked at (10000, 10000) in the CLOSED state. The
            // next Update then snaps them to zero, since CLOSED lerps with t = 1.
            _instance.intro_shutters_state = IntroShuttersState.CLOSED;
            _instance.lower_panel_rt.anchoredPosition = Vector2.one * 10000f;
            _instance.upper_panel_rt.anchoredPosition = Vector2.one * 10000f;
        }
        else
        {
            // Without the UI intro, the panels start at zero in the OPEN state, and Update eases
            // them outward toward ±560.
            _instance.intro_shutters_state = IntroShuttersState.OPEN;
            _instance.lower_panel_rt.anchoredPosition = Vector2.zero;
            _instance.upper_panel_rt.anchoredPosition = Vector2.zero;
        }

        _instance.upper_panel_text.text = "";
        _instance.lower_panel_text.text = "";

        //set lives
        Sprite player_lives_image = null;

        // The lives sprite is fetched in both branches, but only the UI-intro branch uses it.
        player_lives_image = Character.GetPlayerUnitLivesSprite();

        // With the UI intro, the lives icon is opaque white, scaled by GetNormalizedSizeForSprite
        // with 128, placed at (-64, -30), and labelled "x N" with the current lives. Otherwise the
        // icon is made fully transparent and the label is cleared.
        if(config.should_do_UI_intro)
        {
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<Image>().sprite = player_lives_image;
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<Image>().color = Color.white;
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(player_lives_image, 128);
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_text").GetComponent<Text>().text = "x " + Character.GetLives();
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<RectTransform>().anchoredPosition = new Vector2(-64, -30);
        }
        else
        {
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<Image>().color = new Color(1, 1, 1, 0);
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_text").GetComponent<Text>().text = "";
        }

        // In survival mode this overrides either branch above: the count text is cleared and the
        // icon moves to x = 0.
        if(SystemSurvival.IsRunning())
        {
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_text").GetComponent<Text>().text = "";
            _instance.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -30);
        }

        // Every stage starts in INTRO, except the stage whose ID is "b", which is treated as the
        // base area.
        _current_state = GameplayState.INTRO;

        if(Stage.GetCurrentStageID() == "b")
        {
            _current_state = GameplayState.BASE;
        }

        // The chosen setup runs as a separate coroutine that is not awaited, so DoLoadGameplay
        // ends while that setup is still running.
        if(GetCurrentState() == GameplayState.BASE)
        {
            ArborCoroutine.ArborStartCoroutine2(_instance._BaseAreaLoad(), _instance);
        }
        else
        {
            ArborCoroutine.ArborStartCoroutine2(_instance._StandardAreaLoad(config), _instance);
        }
    }

    /// <summary>
    /// Requests background music with a null clip, then waits two frames before filling in the
    /// intro text.
    /// </summary>
    IEnumerator _StandardAreaLoad(LoadGameplayConfig config)
    {
        ArborAudioManager2.RequestBGMClip(null, 0.5f);
        yield return null;
        yield return null;

        //intro
        this.upper_panel_text.text = Stage.GetMetadata("stage_name", Stage.GetCurrentStageID());
        // The lower text starts empty, so the lower hook, if one is set, receives an empty string.
        this.lower_panel_text.text = "";

        if(upper_intro_text_interrupt != null)
        {
            this.upper_panel_text.text = upper_intro_text_interrupt(upper_panel_text.text);
        }

        if(lower_intro_text_interrupt != null)
        {
            this.lower_panel_text.text = lower_intro_text_interrupt(lower_panel_text.text);

            // A non-empty lower text from the hook disables the lives icon's Image component and
            // clears the count, so only the hook's text shows on the lower panel.
            if(this.lower_panel_text.text != "")
            {
                this.lower_panel_rt.transform.FindDescendentWithName("lives_icon").GetComponent<Image>().enabled = false;
                this.lower_panel_rt.transform.FindDescendentWithName("lives_text").GetComponent<Text>().text = "";
            }
        }

        if(Unit.GetEntityForPlayer() != null)
        {
            Unit.GetEntityForPlayer().ClearInterrupts();
        }

        // The canvas camera is reassigned on each load, taking whatever Camera.main is at this
        // point.
        this.transform.FindDescendentWithName("Canvas").GetComponent<Canvas>().worldCamera = Camera.main;

        // The stage-bounds limiter is switched off for the intro camera moves. BeginGameplay turns
        // it back on.
        if(Camera.main.transform.parent != null && Camera.main.transform.parent.GetComponent<LimitDesiredPositionToWithinCurrentStage>() != null)
        {
            Camera.main.transform.parent.GetComponent<LimitDesiredPositionToWithinCurrentStage>().enabled = false;
        }

        // The posse and the currency drop both position themselves from the player unit, so they
        // rely on the player unit already existing.
        if(config.enable_posse)
        {
            SpawnPlayerPosse();
        }

        if(config.enable_pre_battle_currency_drop)
        {
            SpawnStartingCurrencyDrop();
        }

        if(config.use_player_cards)
        {
            TowerSelectionGameplayPane.InitItemsTowerConstruction();
        }

        // A player whose hp is at or below zero is restored to max_hp before the intro starts.
        EntityInfo player_entity = Unit.GetEntityForPlayer();
        if(player_entity != null && player_entity.GetDatumFloat("hp") <= 0)
        {
            player_entity.SetDatum("hp", player_entity.GetDatumFloat("max_hp"));
        }

        // Waits for the whole intro, including BeginGameplay, before this coroutine ends.
        yield return ArborCoroutine.ArborStartCoroutineAlt2(_DoIntro(config), this);
    }

    /// <summary>
    /// Places unit 29 on the "npc" team at a random tile from the reachable-location search and
    /// gives it a talk affordance with node "council_1". The search must return at least one tile
    /// for the index to be valid.
    /// </summary>
    void _SpawnNPCs()
    {
		var locs = GetOpenLocationsWithinStage();
        var loc = locs[UnityEngine.Random.Range(0, locs.Count)];
		var unit = Unit.Create(29, (int)loc.x, (int)loc.y, "npc");
		var comp = unit.AddComponent<AffTalk>();
		comp.dialogue_node_id = "council_1";
    }

    /// <summary>
    /// Base-area setup. The shutters open, the camera is orthographic with size equal to the stage
    /// centroid's ortho_cam_size plus 3, and scroll-wheel zoom is disabled.
    /// </summary>
    IEnumerator _BaseAreaLoad()
    {
        this.intro_shutters_state = IntroShuttersState.OPEN;
        this.transform.FindDescendentWithName("Canvas").GetComponent<Canvas>().worldCamera = Camera.main;

        Camera.main.orthographic = true;
        var cr = Stage.GetStageCentroid();
        Camera.main.orthographicSize = cr.ortho_cam_size + 3f;
        Transform t = Camera.main.transform.parent;
        Vector3 centroid_pos = cr.centroid_pos;
        var desired_pos = centroid_pos + -t.forward.normalized * 15f;
        HasDesiredPosition desired_pos_comp = t.GetComponent<HasDesiredPosition>();
        HasDesiredZoom desired_zoom_comp = t.GetComponent<HasDesiredZoom>();
        t.GetComponent<ChangeDesiredZoomWithScrollwheel>().enabled = false;

        //move player
        desired_pos_comp.SetDesiredPosition(new Vector3(11.35916f, 12.53728f, -12.5175f));
        // Three separate LimitDesiredPosition components each constrain one axis. X cannot go
        // below 11.35916 and has no upper limit, while Y and Z are pinned to the target point, so
        // the camera can only pan along +X.
        desired_zoom_comp.SetDesiredZoom(4.1f);
        var x = t.gameObject.AddComponent<LimitDesiredPosition>();
        x.SetLimitX(11.35916f, float.MaxValue);
        x = t.gameObject.AddComponent<LimitDesiredPosition>();
        x.SetLimitY(12.53728f, 12.53728f);
        x = t.gameObject.AddComponent<LimitDesiredPosition>();
        x.SetLimitZ(-12.5175f, -12.5175f);

        // Builds 20 slots in two rows of ten. x = 2j + 7 and z = i + 7, giving (7,0,7), (9,0,7) …
        // (25,0,7), then (7,0,8) … (25,0,8).
        var offset = new Vector3(1 * 7f, 0, 1 * 7f);
        Queue<Vector3> available_slots = new Queue<Vector3>();
        for(int i = 0; i < 2; ++i)
        {
            for(int j = 0; j < 10; ++j)
            {
                available_slots.Enqueue(new Vector3(j * 2, 0 ,  i) + offset);
            }
        }

        // The first slot, (7,0,7), goes to the player unit, which leaves at most 19 slots for
        // owned cards.
        var pos = available_slots.Dequeue();

        int selected_character_id = Character.GetSelectedCharacterUnitID();
        ArborDebug.Log("PLAYER UNIT ID [" + selected_character_id + "]");
        // The player unit's existing affordances are removed and replaced with rank-up and
        // examine.
        var player_unit = UnitLuaProxy._Create(selected_character_id, (int)pos.x, (int)pos.z, true, "player");
        foreach(var athd in player_unit.GetComponents<Affordance>())
        {
            Destroy(athd);
        }
        player_unit.AddComponent<AffRankUp>();
        player_unit.AddComponent<AffExamine>().SetExamineMessage("Hey upgrade!");

        // Each owned card tagged "units" becomes a unit and each card tagged "towers" becomes a
        // tower. A card with both tags takes two slots, and cards are skipped once the slots run
        // out. A non-numeric "id" attribute makes int.Parse throw, which stops this coroutine.
        List<CardInfo> owned = Character.GetOwnedCards();
        foreach(CardInfo card_info in owned)
        {
            string key = card_info.card_type_id;
            var card_type = ArborCardManager.GetCardType(key);
            if(card_type.tags.Contains("units") && available_slots.Count > 0)
            {
                int unit_id = int.Parse(card_type.attributes["id"], CultureInfo.InvariantCulture);
                var pos_u = available_slots.Dequeue();
                GameObject unit = UnitLuaProxy._Create(unit_id, (int)pos_u.x, (int)pos_u.z, false, "player");
                // Waits two frames after creating the unit before stripping its affordances and
                // adding rank-up and examine.
                yield return null;
                yield return null;
                foreach(var athd in unit.GetComponents<Affordance>())
                {
                    Destroy(athd);
                }
                unit.AddComponent<AffRankUp>();
                unit.AddComponent<AffExamine>().SetExamineMessage("Hey upgrade!");
            }

            if(card_type.tags.Contains("towers") && available_slots.Count > 0)
            {
                int unit_id = int.Parse(card_type.attributes["id"], CultureInfo.InvariantCulture);
                var pos_u = available_slots.Dequeue();
                GameObject unit = TowerLuaProxy._Create(unit_id, (int)pos_u.x, (int)pos_u.z, false, "player");
                yield return null;
                yield return null; 
                foreach(var athd in unit.GetComponents<Affordance>())
                {
                    Destroy(athd);
                }
                unit.AddComponent<AffRankUp>();
                unit.AddComponent<AffExamine>().SetExamineMessage("Hey upgrade!");
            }
        }
		
        yield return null;
    }

    /// <summary>
    /// Creates one player-team unit for each ID string in current_player_posse, on non-solid tiles
    /// near the player. The i-th ID uses the i-th returned tile, so the lookup must return at least
    /// as many tiles as there are IDs.
    /// </summary>
    void SpawnPlayerPosse()
    {
        JSONNode char_data = Character.GetCurrentPlayerPosse();
        Vector3 player_unit_pos = Unit.GetPlayerUnitPosition();

        var poss_size = char_data["current_player_posse"].AsArray.Count;

        List<Vector2Int> open_saucers = IsSolid.GetNonSolidPositionsNearPoint(player_unit_pos, poss_size);

        int saucer_index = 0;
        foreach(KeyValuePair<string, ArborJSON.JSONNode> entry in char_data["current_player_posse"].AsArray)
        {
            string unit_id_str = entry.Value;
            int unit_id = int.Parse(unit_id_str, CultureInfo.InvariantCulture);
            Vector2Int saucer_pos = open_saucers[saucer_index];

            // The tile's y is passed negated as the second coordinate.
            UnitLuaProxy._Create(unit_id, Mathf.RoundToInt(saucer_pos.x), Mathf.RoundToInt(-saucer_pos.y), false, "player");

            ++saucer_index;
        }
    }

	/// <summary>
	/// Runs a breadth-first search over the block grid from the player's rounded (x, z) toward the
	/// first enemy spawn point. With should_return_all_locations set, it returns every position the
	/// search reached as a list.
	/// </summary>
	List<Vector2Int> GetOpenLocationsWithinStage()
	{
		ArborPathBFSConfig con = new ArborPathBFSConfig();
        var p = Unit.GetPlayerUnitPosition();
		Vector2Int start_pos = new Vector2Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z));
        Vector3Int desired_enemy_spawn_point = IsEnemySpawn.GetFirstExistentPoint();
		Vector2Int end_pos = new Vector2Int(Mathf.RoundToInt(desired_enemy_spawn_point.x), Mathf.RoundToInt(desired_enemy_spawn_point.z));
		con.start_pos = start_pos;
		con.end_pos = end_pos;
		con.grid = IsSolid.GetBlockGrid();
		con.should_return_all_locations = true;
		var pd = ArborPath.FindPathBFS<IsSolid>(con);
		var pd_list = pd.found_positions.ToList();
		return pd_list;
	}

    /// <summary>
    /// Splits the starting currency across one or two item-7 drops near the player, each set to
    /// fade.
    /// </summary>
    void SpawnStartingCurrencyDrop()
    {
        Vector3 player_unit_pos = Unit.GetPlayerUnitPosition();
		var pd_list = GetOpenLocationsWithinStage();

        // Defaults to 30 unless the stage's currency_on_launch metadata is non-blank. A blank or
        // null value keeps 30, and a non-numeric value makes int.Parse throw.
        int available_currency = 30;

        var seed_val = Stage.GetMetadata("currency_on_launch", Stage.GetCurrentStageID());
        if(seed_val != null && seed_val.Trim() != "")
        {
            available_currency = int.Parse(seed_val, CultureInfo.InvariantCulture);
        }

        // The integer Random.Range excludes its upper bound, so this is 1 or 2.
        int num_currency_items = UnityEngine.Random.Range(1, 3);
        List<Vector2> selected_locations = new List<Vector2>();

		// Reversing the list makes the scan start from the end of the search order.
		pd_list.Reverse();
        foreach(Vector2Int found_pos in pd_list)
        {
            if(selected_locations.Count >= num_currency_items)
            {
                break;
            }

            // A tile qualifies when its distance from the player is strictly between 2 and 6, it
            // is not already chosen, and it has tile art. The scan stops as soon as enough tiles
            // are found.
            float dist = Vector2.Distance(found_pos, new Vector2(player_unit_pos.x, player_unit_pos.z));

            bool is_tile_artable = HasTileArt.IsTileArted(Mathf.RoundToInt(found_pos.x), Mathf.RoundToInt(found_pos.y));
            var dist_constraint = dist > 2 && dist < 6;
            if(dist_constraint && !selected_locations.Contains(found_pos) && is_tile_artable)
            {
                selected_locations.Add(found_pos);
            } 
        }

        // With 30 currency and 2 tiles, each drop is 15. With 25 and 2, each gets RoundToInt(12.5)
        // = 12, because halves round to even, for 24 in total. If no tile qualifies, no item is
        // created.
        float amount_per_position = ((float)available_currency / (float)selected_locations.Count);
        foreach(Vector2 loc in selected_locations)
        {
            GameObject item = Item.Create(7, (int)loc.x, (int)loc.y, Mathf.RoundToInt(amount_per_position));
            IsItem is_item = item.GetComponent<IsItem>();
            is_item.SetShouldFade();
        }
    }

	/// <summary>
	/// Switches to the rest-period music each time a rest period starts.
	/// </summary>
	void _OnRestingPeriodBegun(EventWaveRestingPeriodBegun e)
	{
		ArborAudioManager2.RequestBGM("bgm_gameplay_pretower");
	}

	/// <summary>
	/// Switches back to battle music when a wave begins.
	/// </summary>
	void _OnWaveBegan(EventWaveBegan e)
	{
		ArborAudioManager2.RequestBGM("bgm_gameplay");
	}

	/// <summary>
	/// When a rest period is skipped, flies an effect from the mouse to the player spawn and then
	/// drops an item-8 reward there. The handler returns early when there is no current player
	/// spawn, when DoesItemExist(8) returns false, or when fewer than 4 seconds remained.
	/// </summary>
	void _OnEventSkipWaveRestingPeriod(EventSkipWaveRestingPeriod e)
	{
		var spawn_component = IsPlayerSpawn.GetCurrentPlayerSpawn();
		if(spawn_component == null)
		{
			return;
		}

		// Snaps the spawn's x and z to whole tiles and sets y to 0.4.
		Vector3 player_spawn_rounded = new Vector3(Mathf.RoundToInt(spawn_component.transform.position.x), 0.4f, Mathf.RoundToInt(spawn_component.transform.position.z));
		
		if(Item.DoesItemExist(8) == false || e.time_remaining_sec < 4)
		{
			return;
		}

		ArborVisualizationFlier.RequestUIToWorld(UnityEngine.Input.mousePosition, player_spawn_rounded + Vector3.up * 0.4f, 5,
		(Vector3 p) => 
		{ 
			// Runs only when the flier arrives. The amount is a quarter of the skipped seconds,
			// rounded, so skipping 20 seconds gives 5.
			GameObject item = Item.Create(8, (int)player_spawn_rounded.x, (int)player_spawn_rounded.z, Mathf.RoundToInt(e.time_remaining_sec * 0.25f));
			
			Color scan_color = Color.blue;
			scan_color = new Color(scan_color.r, scan_color.g, scan_color.b, 0.7f);
			// Marks the drop with a blue scan circle at 0.7 alpha and radius 1.5, centred 0.4
			// above the rounded spawn point.
			var rc = new VisibilityScanRequest(player_spawn_rounded + Vector3.up * 0.4f, 1.5f, scan_color, 0.25f, 0.1f);
			VisibilityCircleManager.Create(rc, "");
		});
	}

	/// <summary>
	/// Shows the overlay and sets one simulation frame per render. It holds INTRO while the
	/// optional spin intro plays, then calls BeginGameplay either way.
	/// </summary>
	IEnumerator _DoIntro(LoadGameplayConfig config)
    {
        this.canvas_g.SetActive(true);
		ArborTimeManager.SetSimFramesPerRender(1);
		
		_current_state = GameplayState.INTRO;

        if(config.should_do_UI_intro)
        {
            this.intro_shutters_state = IntroShuttersState.CLOSED;
        }
        else
        {
            this.intro_shutters_state = IntroShuttersState.OPEN;
        }

        // The panels restart at zero. With the UI intro they stay there while CLOSED; otherwise
        // OPEN eases them outward.
        this.lower_panel_rt.anchoredPosition = Vector3.zero;
        this.upper_panel_rt.anchoredPosition = Vector3.zero;

        if(config.should_do_spinning_intro)
        {
            yield return ArborCoroutine.ArborStartCoroutineAlt2(DoSpinIntroAnimation(), this);
        }
        BeginGameplay();
    }

    /// <summary>
    /// Takes direct control of the camera container. It removes the per-axis position limiters,
    /// such as those added by the base setup, and disables the input and lerp components so they do
    /// not fight the scripted moves. BeginGameplay re-enables them afterwards.
    /// </summary>
    IEnumerator DoSpinIntroAnimation()
	{
		Transform cam_container = Camera.main.transform.parent;

        foreach(var limiter in cam_container.gameObject.GetComponents<LimitDesiredPosition>())
        {
            Destroy(limiter);
        }

		cam_container.position = new Vector3(999,999,999);
        HasDesiredPosition desired_pos = cam_container.GetComponent<HasDesiredPosition>();
        HasDesiredZoom desired_zoom = cam_container.GetComponent<HasDesiredZoom>();
		cam_container.GetComponent<ChangeDesiredPositionWithArrowKeys>().enabled = false;
        cam_container.GetComponent<ChangeDesiredZoomWithScrollwheel>().enabled = false;
        cam_container.GetComponent<HasDesiredPosition>().enabled = false;
        cam_container.GetComponent<LerpToDesiredPosition>().enabled = false;
        cam_container.GetComponent<LerpToDesiredZoom>().enabled = false;
        
        if(cam_container.GetComponent<ForceDesiredZoomOnMobile>() != null)
        {
            cam_container.GetComponent<ForceDesiredZoomOnMobile>().enabled = false;
        }

        cam_container.GetComponent<LerpToDesiredPosition>().enabled = false;
        // If a "player" child exists in the gameplay container, the camera container starts at the
        // player's x and y, with z = -50.
        Transform current_player_transform = TDUtilities.GetGameplayContainerTransform().Find("player");
        if(current_player_transform != null)
        {
            Camera.main.transform.parent.position = new Vector3(current_player_transform.position.x, current_player_transform.position.y, -50);
        }

        ArborAudioManager2.RequestSFX(ArborConfig.DBClip("sfx_bell", "db_aud"));

        // Waits 0.75 s (a click skips the wait), then starts the rest-period music and moves the
        // shutters to PARTIAL.
        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(0.75f), this);
        ArborAudioManager2.RequestBGM("bgm_gameplay_pretower", 0.5f);
        //start out with no ui
        this.intro_shutters_state = IntroShuttersState.PARTIAL;

        List<IsTagged> intro_camera_nodes = IsTagged.GetTagged("type", "intro_cam_node");
        // Nodes without an "order" datum sort before numbered ones, and numbered ones sort
        // ascending. A non-numeric order makes int.Parse throw.
        intro_camera_nodes.Sort((IsTagged a, IsTagged b) =>
        {
            if(a.GetDatum("order") == null)
            {
                return -1;
            }

            if(b.GetDatum("order") == null)
            {
                return 1;
            }

            int order_a = int.Parse(a.GetDatum("order"), CultureInfo.InvariantCulture);
            int order_b = int.Parse(b.GetDatum("order"), CultureInfo.InvariantCulture);

            return order_a.CompareTo(order_b);
        });
        if(!GameplayManager.quick_start)
        {
            List<ObjectPositionPair> openers = new List<ObjectPositionPair>();
            
            openers.Clear();

            foreach(ObjectPositionPair pos_datum in openers)
            {
                Camera.main.orthographic = false;
                Vector3 intro_camera_pos = pos_datum.p - Vector3.forward * 4.5f + Vector3.up * 4.5f + UnityEngine.Random.onUnitSphere * 2;
                Vector3 starting_position = intro_camera_pos + UnityEngine.Random.onUnitSphere * 2;
                cam_container.transform.forward = pos_datum.p - starting_position;
                
                cam_container.transform.position = intro_camera_pos;
                cam_container.transform.forward = pos_datum.p - intro_camera_pos;
                yield return ArborCoroutine.ArborStartCoroutineAlt2(MoveObjectToPositionWhileAiming(cam_container, starting_position, intro_camera_pos, desired_zoom.GetDesiredZoom(), 4f, 1, pos_datum.p), this);
                
                if(pos_datum.g != null && pos_datum.g.GetComponent<IsEnemySpawn>() != null)
                {
                    pos_datum.g.GetComponent<IsEnemySpawn>().MakeVisible();

                    yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(0.5f), this);
                }

                if(pos_datum.g != null && pos_datum.g.GetComponent<HasTeam>() != null)
                {
                    ArborEventBus.Publish<EventEmoteVictory>(new EventEmoteVictory("player", pos_datum.g.name));
                }

                yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(1.0f), this);
            }
        }

        float time = ArborTimeManager.GetTime();
        float duration_sec = 2f;
        float spin_timer = ArborTimeManager.GetTime();
        // time and spin_timer start equal, so progress begins at 0. spin_timer then advances by
        // the Arbor delta each frame, so the spin lasts 2 s of Arbor time.
        float progress = (spin_timer - time) / duration_sec;
        
        var s = Stage.GetStageCentroid();
        AnalyticsEvent.LevelStart(Stage.GetCurrentStageID(), null);
        SplashManager.CreateRequest("splash_stage_ready", "vocal_announcer_ready");

        // The panels fully open as the spin starts.
        this.intro_shutters_state = IntroShuttersState.OPEN;

		while(progress < 1f)
        {
			Camera.main.orthographic = true;
            spin_timer += ArborTimeManager.GetDeltaArborTime();
            progress = (spin_timer - time) / duration_sec;
            // The angle sweeps from 2.5π to 3.5π, half a turn. At progress 0 the offset is
            // (0,0,1)·20. At progress 1 the vector (0,1.3,-1) is normalized and scaled to about
            // (0,15.9,-12.2), so the camera stays 20 units from the centroid while it rises.
            float spin_angle = Mathf.Lerp(2.5f * Mathf.PI, 3.5f * Mathf.PI, progress);
            Vector3 temp_pos = s.centroid_pos + new Vector3(
                Mathf.Cos(spin_angle), 
                Mathf.Lerp(0, 1.3f, progress), 
                Mathf.Sin(spin_angle)).normalized * 20;
            // The orthographic size shrinks from 20 to ortho_cam_size + 3. Lerp clamps progress,
            // so a final frame slightly past 1 gives the end values.
            Camera.main.orthographicSize = Mathf.Lerp(20, s.ortho_cam_size+3, progress);
            cam_container.position = temp_pos;
            cam_container.forward = (s.centroid_pos - cam_container.position).normalized;
            
            // A click moves spin_timer to 0.01 s before the end, so the next pass puts the camera
            // at its final pose and ends the loop.
            if(ArborInput.GetMouseButtonDown(0))
            {
                spin_timer = time + duration_sec - 0.01f;
            }
            yield return null;
        }

        // The desired zoom and position are set to the spin's end view, 15 units back along the
        // camera's facing, so LerpToDesiredZoom starts from consistent targets.
        cam_container.GetComponent<HasDesiredZoom>().SetDesiredZoom(s.ortho_cam_size+3f);
        Vector3 desired_position = Stage.GetStageCentroid().centroid_pos + (-cam_container.forward).normalized * 15f;
        desired_pos.SetDesiredPosition(desired_position);
        cam_container.GetComponent<LerpToDesiredZoom>().enabled = true;

        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(1f), this);
		
        //quick refresh
        this.transform.FindDescendentWithName("Canvas").GetComponent<Canvas>().enabled = false;
        // Only this path deactivates canvas_g. When should_do_spinning_intro is false, the overlay
        // object stays active.
        yield return new WaitForEndOfFrame();
        this.transform.FindDescendentWithName("Canvas").GetComponent<Canvas>().enabled = true;
        this.canvas_g.SetActive(false);
	}

    /// <summary>
    /// Restores normal camera control. It points zoom and position at the stage centroid, seen 15
    /// units back along the current facing, and re-enables every control component that is present.
    /// Each lookup is null-checked, so a camera container missing any of them still works.
    /// </summary>
    void BeginGameplay()
    {
        Transform cam_container = Camera.main.transform.parent;
        if(cam_container != null)
        {
            HasDesiredZoom desired_zoom = cam_container.GetComponent<HasDesiredZoom>();
            var s = Stage.GetStageCentroid();
            desired_zoom?.SetDesiredZoom(s.ortho_cam_size+3f);

            Vector3 centroid_pos = s.centroid_pos;
            var desired_pos = centroid_pos + -cam_container.forward.normalized * 15f;
            HasDesiredPosition desired_pos_comp = cam_container.GetComponent<HasDesiredPosition>();
            desired_pos_comp?.SetDesiredPosition(desired_pos);

            if(cam_container.GetComponent<LerpToDesiredZoom>() != null)
            {
                cam_container.GetComponent<LerpToDesiredZoom>().enabled = true;
            }

            if(cam_container.GetComponent<LimitDesiredPositionToWithinCurrentStage>() != null)
            {
                cam_container.GetComponent<LimitDesiredPositionToWithinCurrentStage>().enabled = true;
            }

            if(cam_container.GetComponent<ChangeDesiredZoomWithScrollwheel>() != null)
            {
                cam_container.GetComponent<ChangeDesiredZoomWithScrollwheel>().enabled = true;
            }

            if(cam_container.GetComponent<ForceDesiredZoomOnMobile>() != null)
            {
                cam_container.GetComponent<ForceDesiredZoomOnMobile>().enabled = true;
            }

            if(cam_container.GetComponent<LerpToDesiredPosition>() != null)
            {
                cam_container.GetComponent<LerpToDesiredPosition>().enabled = true;
            }

            if(cam_container.GetComponent<HasDesiredPosition>() != null)
            {
                cam_container.GetComponent<HasDesiredPosition>().enabled = true;
            }

            if(cam_container.GetComponent<ChangeDesiredPositionWithArrowKeys>() != null)
            {
                cam_container.GetComponent<ChangeDesiredPositionWithArrowKeys>().enabled = true;
            }
        }

        // NORMAL starts the battle monitor and VIEWER starts the viewer spawner. Any other session
        // type starts neither.
        if(GetCurrentGameplayConfig().gameplay_type == GAMEPLAY_SESSION_TYPE.NORMAL)
        {
            ArborCoroutine.ArborStartCoroutine2(MonitorBattleGameplayType(), this);
        }
        else if(GetCurrentGameplayConfig().gameplay_type == GAMEPLAY_SESSION_TYPE.VIEWER)
        {
            ArborCoroutine.ArborStartCoroutine2(MonitorViewerGameplayType(), this);
        }
        ArborEventBus.Publish<EventStageIntroFinished>(new EventStageIntroFinished());
        
        // The phase becomes GAMEPLAY only after the intro-finished event has been published.
        _current_state = GameplayState.GAMEPLAY;
    }

    /// <summary>
    /// Waits one frame, then adds the cutscene scene on top of the loaded scenes.
    /// </summary>
    IEnumerator _DoFinalRoundIntro()
    {
        yield return null;
        SceneManager.LoadScene("final_round_cutscene", LoadSceneMode.Additive);
    }

	/// <summary>
	/// Moves t from init_pos to dest_pos and its desired zoom from init_zoom to dest_zoom over
	/// duration_sec of Arbor time, both eased by intro_camera_ease, while keeping t aimed at
	/// target_point every frame.
	/// </summary>
	IEnumerator MoveObjectToPositionWhileAiming(Transform t, Vector3 init_pos, Vector3 dest_pos, float init_zoom, float dest_zoom, float duration_sec, Vector3 target_point)
	{
        HasDesiredZoom desired_zoom = t.GetComponent<HasDesiredZoom>();
		float initial_time = ArborTimeManager.GetTime();
		float progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;

		while(progress < 1)
		{
			progress = (ArborTimeManager.GetTime() - initial_time) / duration_sec;
			t.position = Vector3.Lerp(init_pos, dest_pos, intro_camera_ease.Evaluate(progress));
            if(desired_zoom != null)
            {
                desired_zoom.SetDesiredZoom(Mathf.Lerp(init_zoom, dest_zoom, intro_camera_ease.Evaluate(progress)));
            }
            t.forward = target_point - t.position;

            // A click ends the move at once, leaving t and the zoom where they are, without the
            // final snap below.
            if(ArborInput.GetMouseButtonDown(0))
            {
                yield break;
            }

            yield return null;
		}

        // The final frame can stop short of the target, so the position, aim and zoom are set
        // exactly here.
        t.position = dest_pos;
        t.forward = target_point - t.position;
        desired_zoom.SetDesiredZoom(dest_zoom);
	}

	static IEnumerator MonitorBattleGameplayType()
	{
		// Waits one scaled-time second, then waits until the first rest period ends before
		// watching for a win or a loss.
		yield return new WaitForSeconds(1f);

		while(WaveManager.IsResting())
		{
			yield return null;
		}

        if(GetCurrentGameplayConfig().should_do_UI_intro)
        {
		    SplashManager.CreateRequest("splash_stage_begin", "vocal_announcer_go");
        }

		ArborAudioManager2.RequestBGM("bgm_gameplay");
        float start_time = ArborTimeManager.GetTime();
		bool match_length_warning_sent = false;

		while(true)
		{
			yield return new WaitForEndOfFrame();

			// Logs a possible softlock once, after 30 × 60 = 1800 seconds of Arbor time, and keeps
			// monitoring.
			if(match_length_warning_sent == false && (ArborTimeManager.GetTime() - start_time >= 30 * 60f))
			{
				ArborDebug.LogError("[GameplayManager.MonitorGameUnits] Stage [" + Stage.GetCurrentStageID() + "] has been running for " + (30 * 60f) + " seconds, and may have softlocked.");
				match_length_warning_sent = true;
			}

			// Scans every HasTeam under the gameplay container at the end of each frame. The check
			// only runs when there is at least one entity and no rest period is active.
			var entities = new List<HasTeam>(TDUtilities.GetGameplayContainerTransform().GetComponentsInChildren<HasTeam>());
			var ally_entities = new List<HasTeam>();
			var enemy_entities = new List<HasTeam>();

			if(entities.Count > 0)
			{
				if(!WaveManager.IsResting())
				{
					//create list of entities on each team
                    try
                    {
					    // Only the object named "player" on the player team counts as an ally, so
					    // defeat depends on that one unit. Any object on the "enemy" team counts
					    // as an enemy.
					    for(int i = 0; i < entities.Count; ++i)
					    {
						    if(entities[i].GetTeamName() == "player")
						    {
							    if(entities[i].name == "player")
							    {
								    ally_entities.Add(entities[i]);
							    }
						    }
						    else if(entities[i].GetTeamName() == "enemy")
						    {
							    enemy_entities.Add(entities[i]);
						    }
					    }
                    }
                    catch(Exception)
                    {
                        // If anything throws while the teams are classified, the whole frame is
                        // skipped and the check runs again next frame.
                        continue;
                    }

					bool player_alive = false;
					bool enemy_alive = false;

                    for(int i = 0; i < ally_entities.Count; ++i)
                    {
                        if(ally_entities[i] != null)
                        {
                            player_alive = true;
                            break;
                        }
                    }

					for(int i = 0; i < enemy_entities.Count; ++i)
					{
						if(enemy_entities[i] != null)
						{
							enemy_alive = true;
							break;
						}
					}

					// Victory is checked before defeat. A frame with no enemies and no running
					// waves counts as a win even if the player object is gone.
					if(enemy_alive == false && WaveManager.instance.running == false)
					{
						_current_state = GameplayState.OUTRO;

						var event_obj = new EventGameplayStageEnd();
						event_obj.gameplay_stage_end_status = "Victory";
						
						//unlock next stage
						Character.SetStageCompletionStatus(Character.GetSelectedCharacterID(), Stage.GetCurrentStageID(), true);

						// Stage completion is saved right away. The analytics call and the Victory
						// end event wait until the clear splash invokes its callback.
						SplashManager.CreateRequest("splash_clear", "vocal_announcer_clear", () =>
						{
                            AnalyticsEvent.LevelComplete(Stage.GetCurrentStageID(), null);
							ArborEventBus.Publish<EventGameplayStageEnd>(event_obj);
						});
						
						yield break;
					}

					// Losing the player leaves the loop and falls through to the defeat sequence
					// below.
					if(player_alive == false)
					{
						break;
					}
				}
			}
		}

        // Defeat sequence: camera input and bounds are switched off, the background clip stops,
        // colours are inverted for 1 s, and after a further 0.5 s the fail splash appears.
        _current_state = GameplayState.OUTRO;

        var p = Camera.main.transform.parent;
        p.GetComponent<LimitDesiredPositionToWithinCurrentStage>().enabled = false;
        p.GetComponent<ChangeDesiredPositionWithArrowKeys>().enabled = false;
        p.GetComponent<ChangeDesiredZoomWithScrollwheel>().enabled = false;
        if(p.GetComponent<ForceDesiredZoomOnMobile>() != null)
        {
            p.GetComponent<ForceDesiredZoomOnMobile>().enabled = false;
        }

		AudioSourceLuaProxy.StopBGClip();
        CameraEffect.InvertColors(true);
        ArborAudioManager2.RequestBGM("bgm_defeat");
		yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(1f), _instance);
        CameraEffect.InvertColors(false);
        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(0.5f), _instance);

        // The Defeat end event is published from the splash callback, not directly here.
        SplashManager.CreateRequest("splash_fail", "vocal_announcer_fail", () =>
        {
            AnalyticsEvent.LevelFail(Stage.GetCurrentStageID(), null);

            var e = new EventGameplayStageEnd();
            e.gameplay_stage_end_status = "Defeat";
            ArborEventBus.Publish<EventGameplayStageEnd>(e);
        });

        yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForSecondsClickToSkip(2f), _instance);
	}

	/// <summary>
	/// Viewer mode fills the stage with two opposing teams named "True" and "False", after the bool
	/// ToString values, and keeps both topped up.
	/// </summary>
	static IEnumerator MonitorViewerGameplayType()
	{
		yield return new WaitForSeconds(1f);

        var viewer_gameplay_units_a = ArborConfig.QueryRows("units", "tags", "gameplay_viewer_a");
        var viewer_gameplay_units_b = ArborConfig.QueryRows("units", "tags", "gameplay_viewer_b");
					ArborDebug.Log("BLURG " + viewer_gameplay_units_a.Count + " " + viewer_gameplay_units_b.Count);

        // If either tag has no unit rows, the viewer ends without spawning anything.
        if(viewer_gameplay_units_a.Count <= 0 || viewer_gameplay_units_b.Count <= 0)
        {
            yield break;
        }

        List<Vector2Int> open_locations = IsSolid.GetAllWalkablePositionsInCurrentStage();
        if(open_locations.Count <= 0)
        {
			ArborDebug.LogError("[GameplayManager.MonitorViewerGameplayType] Viewer failed. Could not find any available positions to spawn units at.");
            yield break;
        }

        int num = 0;
        int max_units = 10;
        bool turn = true;

        // Up to 10 units alternate between lists a and b. Each removes its tile from the pool, so
        // no two initial units share a tile. With 10 or more tiles that gives 5 per team; with 3
        // tiles it gives two "True" units and one "False".
        for(; open_locations.Count > 0 && num < max_units; ++num)
        {
            Vector2Int rand = open_locations[UnityEngine.Random.Range(0, open_locations.Count)];
            open_locations.Remove(rand);
            int id = 5;
            if(turn)
            {
                id = int.Parse(viewer_gameplay_units_a[UnityEngine.Random.Range(0, viewer_gameplay_units_a.Count)]);
            }
            else
            {
                id = int.Parse(viewer_gameplay_units_b[UnityEngine.Random.Range(0, viewer_gameplay_units_b.Count)]);
            }
            Unit.Create(id, rand.x, rand.y, turn.ToString());
            turn = !turn;
        }

        // About once per Arbor second, each team with fewer than 5 members (10 × 0.5) gets one new
        // unit. That tile comes from a fresh walkable list, so it may already be occupied.
        while(true)
        {
            var temp_open_loc = IsSolid.GetAllWalkablePositionsInCurrentStage();
            if(HasTeam.GetTeamMembers(true.ToString()).Count < max_units * 0.5f)
            {
                int id = int.Parse(viewer_gameplay_units_a[UnityEngine.Random.Range(0, viewer_gameplay_units_a.Count)]);
                Vector2Int rand = temp_open_loc[UnityEngine.Random.Range(0, temp_open_loc.Count)];
                Unit.Create(id, rand.x, rand.y, true.ToString());
            }

            if(HasTeam.GetTeamMembers(false.ToString()).Count < max_units * 0.5f)
            {
                int id = int.Parse(viewer_gameplay_units_b[UnityEngine.Random.Range(0, viewer_gameplay_units_b.Count)]);
                Vector2Int rand = temp_open_loc[UnityEngine.Random.Range(0, temp_open_loc.Count)];
                Unit.Create(id, rand.x, rand.y, false.ToString());
            }

            yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(1f), null);
            yield return null;
        }
	}

    /// <summary>
    /// Ignores tower-creation requests outside the "gameplay" scene and while the phase is not
    /// GAMEPLAY. This blocks building during intro, base and outro.
    /// </summary>
    void _OnTowerClicked(EventCreateTower e)
    {
        if(SceneTransitionManager.GetCurrentSceneName() != "gameplay")
        {
            return;
        }

        //don't build towers before intro is done
        if(_current_state != GameplayState.GAMEPLAY)
        {
            return;
        }

        Tower.Create(e.tower_id, e.location.x, e.location.y, true, "player");
    }

    /// <summary>
    /// Returns false outside GAMEPLAY. Otherwise it returns true as soon as any HasTeam under the
    /// gameplay container reports the "enemy" team.
    /// </summary>
    public static bool DoEnemiesExist()
    {
        if(_current_state != GameplayState.GAMEPLAY)
        {
            return false;
        }

        var container = TDUtilities.GetGameplayContainerTransform().gameObject;
        if(container == null)
        {
            return false;
        }

        var entities = new List<HasTeam>(container.GetComponentsInChildren<HasTeam>());
        var ally_entities = new List<HasTeam>();

        for(int i = 0; i < entities.Count; ++i)
        {
            if(entities[i].GetTeamName() == "enemy")
            {
                return true;
            }
        }

        return false;
    }
}
