/*
 * Runs enemy waves for a stage. When a stage loads, it parses wave sets from a spreadsheet into
 * wave_set_dict, picks one wave-set key for the game mode, and runs the WaveUpdate coroutine,
 * which spawns each wave once its spawn_time is reached. The data is nested three deep: a wave set
 * holds wave lists, each wave list holds WaveData rows, and each row is a string dictionary keyed
 * by the spreadsheet headers. Between wave lists the coroutine rests, and skip events can end the
 * rest early. Static helpers read the shared timers and indices through the single static
 * instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.Analytics;
using UnityEngine.Rendering;
using System.Globalization;

[System.Serializable]
public class WaveSetData
{
	public int wave_set_index;
	/// <summary>
	/// Outer list is ordered wave lists, separated by resting periods; inner list is the waves
	/// spawned one after another by spawn_time within that list.
	/// </summary>
	public List<List<WaveData>> wave_list;
	public WaveSetData()
	{
		wave_list = new List<List<WaveData>>();
	}
	
	public void AddWaveList(List<WaveData> wave)
	{
		wave_list.Add(wave);
	}
	public override string ToString()
	{
		return "not implemented";
	}
}

public class WaveManager : MonoBehaviour {
	public static WAVE_MANAGER_STATE current_state;
	
	public static WaveManager instance;
	/// <summary>
	/// Filled only by _OnConfigRefreshed, so SpawnWaveUnits can look up phone dialogue only after a
	/// config refresh has run.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> phone_dialogue_data;
	
	public Dictionary<string, WaveSetData> wave_set_dict = new Dictionary<string, WaveSetData>();
	public List<string> headers = new List<string>();
	/// <summary>
	/// Ordered keys into wave_set_dict that are played in sequence; current_wave_set_index points
	/// into this list.
	/// </summary>
	private List<string> wave_set_keys = new List<string>();
	private StageDatum stage_datum;
	private int current_wave_set_index = 0;
	public bool running = false;
	
	public bool resting = true;
	public float resting_timer = 15.0f;
	public float ui_timer;
	/// <summary>
	/// Seconds elapsed within the current wave list, compared against each wave's spawn_time; reset
	/// to zero when a wave list ends.
	/// </summary>
	public float wave_timer;
	public int wave_list_index; //Located within list of wave lists, called a wave_set
	public int wave_index; 		//Located within a wave list
	private bool waiting_for_enemies_to_be_kod = false;
	private Subscription<EventSkipWaveRestingPeriod> sub_skiprestingperiod;
	private Subscription<EventJumpToNextWaveIntent> sub_jumptonextwave;
	
	/// <summary>
	/// Returns to the pre-match state without clearing wave_set_dict, which _LoadWaves rebuilds
	/// anyway.
	/// </summary>
	public void Reset()
	{
		WaveManager.current_state = WAVE_MANAGER_STATE.PREMATCH;
		wave_set_keys?.Clear();
		current_wave_set_index = 0;
		running = false;
		resting = false;
		resting_timer = 15.0f;
		ui_timer = 0;
		wave_timer =0;
		wave_list_index = 0;
		wave_index = 0;
		waiting_for_enemies_to_be_kod = false;
	}
	public static bool IsResting()
	{
		return WaveManager.instance != null 
			&& WaveManager.instance.resting == true;
	}
	public static bool IsRestingOrWaiting()
	{
		return IsResting() || (WaveManager.instance != null && instance.waiting_for_enemies_to_be_kod);
	}
	/// <summary>
	/// Reports zero unless waves are running and a rest is in progress, so callers can treat zero
	/// as nothing to skip.
	/// </summary>
	public static float RestingTimeRemaining()
	{
		if(WaveManager.instance == null
			|| WaveManager.instance.running == false
			|| WaveManager.instance.resting == false)
		{
			return 0.0f;
		}
		return WaveManager.instance.resting_timer;
	}
	/// <summary>
	/// Ignores spawn_point_id and returns the whole current wave list; it throws if the current key
	/// or wave_list_index is out of range.
	/// </summary>
	public static List<WaveData> GetCurrentWaveAtSpawnPoint(string spawn_point_id)
	{
		return WaveManager.instance.wave_set_dict[WaveManager.instance.GetCurrentWaveSetKey()].wave_list[WaveManager.instance.wave_list_index];
	}
	
	/// <summary>
	/// Progress is completed wave lists plus completed waves in the current list, scaled to 0..1;
	/// for example, 4 wave lists with index 1 and a current list of 5 waves at wave_index 2 gives
	/// 0.25 + 2 × 0.05 = 0.35.
	/// </summary>
	public static float GetCurrentStageProgress()
	{
		if(instance == null)
		{
			return 0.0f;
		}
		if(instance.running == false)
		{
			return 0.0f;
		}
		WaveSetData wave_set;
		WaveManager.instance.wave_set_dict.TryGetValue(instance.GetCurrentWaveSetKey(), out wave_set);
		if(wave_set == null)
		{
			return 0.0f;
		}
		// Once every wave list has been passed, the index equals the count, so it is reported as
		// finished rather than indexing past the end.
		if(instance.wave_list_index >= wave_set.wave_list.Count)
		{
			return 1.0f;
		}
		float fraction_per_wave_list = 1.0f / (float)wave_set.wave_list.Count;
		float fraction_per_wave = fraction_per_wave_list / (float)wave_set.wave_list[instance.wave_list_index].Count;
		return ((float)instance.wave_list_index)*fraction_per_wave_list + ((float)instance.wave_index)*fraction_per_wave;			
	}
	
	public string GetCurrentWaveSetKey()
	{
		if(this.current_wave_set_index >= wave_set_keys.Count)
		{
			ArborDebug.LogError("[WaveManager.GetCurrentWaveSetKey] current_wave_set_index of [" + this.current_wave_set_index 
				+ "] is out-of-bounds for wave set keys array of [" + this.wave_set_keys.Count + "]");
			// Callers pass this to TryGetValue; _BuildWaveMetadata never adds an empty id, so they
			// get a null wave set and skip their work.
			return "";
		}
		return wave_set_keys[this.current_wave_set_index];
	}
	
	void Awake () 
	{
		// Keeps one persistent instance; a duplicate destroys itself before registering anything,
		// so its callbacks never fire.
		if(instance != null && instance != this) 
		{
			UnityEngine.Object.Destroy(this.gameObject);
			return;
        } 
		else 
		{
            instance = this;
			ArborGameObject.DontDestroyOnLoad(this.gameObject);
        }
		Stage.RegisterStageLoadedCallback(_OnStageLoaded);
		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
		sub_skiprestingperiod = ArborEventBus.Subscribe<EventSkipWaveRestingPeriod> (OnEventSkipWaveRestingPeriod);
		sub_jumptonextwave = ArborEventBus.Subscribe<EventJumpToNextWaveIntent> (OnEventJumpToNextWaveIntent);
	}
	private void _OnConfigRefreshed()
	{
		phone_dialogue_data = ArborConfig.ParseLargeDatabaseSTR("phone_dialogue", 15, 100);
	}
	void OnEventSkipWaveRestingPeriod(EventSkipWaveRestingPeriod e)
	{
		// Skipping is only honoured during gameplay; clearing resting both ends the WaveUpdate
		// rest loop and releases _LaunchAfterIntroCutscene's wait for the first wave set.
		if(!this.resting || GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY)
		{
			return;
		}
		this.resting_timer = 0.0f;
		this.resting = false;
	}
	void OnEventJumpToNextWaveIntent(EventJumpToNextWaveIntent e)
	{
		if(IsResting() || GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY)
		{
			return;
		}
		// The first jump request only clears the wait flag; a later request moves the timers
		// forward.
		if(waiting_for_enemies_to_be_kod)
		{
			waiting_for_enemies_to_be_kod = false;
			return;
		}
		WaveSetData wave_set;
		this.wave_set_dict.TryGetValue(GetCurrentWaveSetKey(), out wave_set);
		// Nothing to jump to when the set, wave list or next wave is exhausted.
		if(wave_set == null || this.wave_list_index >= wave_set.wave_list.Count || this.wave_index >= wave_set.wave_list[this.wave_list_index].Count)
		{
			return;
		}
		ArborAudioManager2.RequestVocal("vocal_jumpaheadwave"); 
		float wave_time = float.Parse( this.wave_set_dict[GetCurrentWaveSetKey()].wave_list[this.wave_list_index][this.wave_index].data["spawn_time"], CultureInfo.InvariantCulture);
		// Moves both clocks forward by the gap to the next wave's spawn_time; for example,
		// wave_timer 3 and spawn_time 10 add 7 to ui_timer and set wave_timer to 10, so the next
		// WaveUpdate tick spawns that wave.
		this.ui_timer += (wave_time - this.wave_timer);
		this.wave_timer = wave_time;
	}
	void OnDestroy()
	{
		Stage.UnregisterStageLoadedCallback(_OnStageLoaded);
		ArborEventBus.Unsubscribe(sub_skiprestingperiod);
		ArborEventBus.Unsubscribe(sub_jumptonextwave);
		base.StopAllCoroutines();
	}
	/// <summary>
	/// Runs for the life of the stage and does one step per frame; it spawns at most one wave per
	/// frame and starts each wave as its own coroutine so the waves overlap.
	/// </summary>
	private IEnumerator WaveUpdate()
	{
		while(true)
		{
			if(Keyboard.current != null && ((UnityEngine.InputSystem.Controls.ButtonControl)Keyboard.current[UnityEngine.InputSystem.Key.I]).wasPressedThisFrame)
			{
				foreach(string key in wave_set_dict.Keys)
				{
					ArborDebug.Log("Key : [" + key + "]");
					ArborDebug.Log("WaveSet : [");
					ArborDebug.Log(wave_set_dict[key]);
					ArborDebug.Log("]");
				}
				
			}
			if(running)
			{
				WaveSetData wave_set;
				this.wave_set_dict.TryGetValue(GetCurrentWaveSetKey(), out wave_set);
				ui_timer += ArborTimeManager.GetDeltaArborTime();
				if(wave_set != null && wave_list_index < wave_set.wave_list.Count)
				{
					List<WaveData> wave_list = wave_set.wave_list[wave_list_index];
					if(wave_index < wave_list.Count)
					{
						wave_timer += ArborTimeManager.GetDeltaArborTime();
						// spawn_time is parsed with the invariant culture so the decimal point in
						// the sheet is read the same way on any locale.
						if(float.Parse(wave_list[wave_index].data["spawn_time"], CultureInfo.InvariantCulture) <= wave_timer)
						{							
							ArborCoroutine.ArborStartCoroutine2(SpawnWaveUnits(wave_list, wave_index), this);	
							this.wave_index += 1;
						}
					}
					else
					{
						// wave_index has reached the end of this list; the code moves on to the
						// next list and rests before it.
						PerformWaveChanceEvent();
						this.wave_index = 0;
						this.wave_list_index+=1;
						this.wave_timer = 0.0f;
						this.resting = true;
						this.resting_timer = 60.0f;
						ArborEventBus.Publish<EventWaveRestingPeriodBegun>(new EventWaveRestingPeriodBegun());
						// The rest lasts 60 seconds unless skipped, and it ends at once when no
						// wave list or wave set remains. The coroutine yields here, so no waves
						// spawn during the rest.
						while(this.resting_timer > 0.0f 
							&& (this.wave_list_index < wave_set.wave_list.Count
								|| this.current_wave_set_index < this.wave_set_keys.Count - 1))
						{
							this.resting_timer -= ArborTimeManager.GetDeltaArborTime();
							yield return null;
						}
						this.resting = false;
						// Announces a new wave only if one actually follows; after the final list
						// the next frame takes the else branch below and finishes.
						if(this.wave_list_index < wave_set.wave_list.Count || this.current_wave_set_index < this.wave_set_keys.Count - 1)
						{
							ArborEventBus.Publish<EventWaveBegan>(new EventWaveBegan());
						}
						
						var properties = new Dictionary<string, object> {
						  { "wave_index", this.wave_list_index },
						};
						AnalyticsEvent.Custom("wave_began", properties);
					}
					
				}
				else
				{
					Debug.Log("WAVE ISSUE 77 : current_wave_set_index : " + current_wave_set_index + " wave_set_keys.count-1 : " + (wave_set_keys.Count-1));
					// With the last set done, running stops and the state becomes WAVES_FINISHED;
					// otherwise it moves to the next set, with wave_index already zero from the
					// rest branch.
					if(current_wave_set_index >= wave_set_keys.Count-1)
					{
						this.running = false;
						WaveManager.current_state = WAVE_MANAGER_STATE.WAVES_FINISHED;
						ArborDebug.Log("WAVE ISSUE All wave sets completed");
					}
					else
					{

						++current_wave_set_index;
						wave_list_index = 0;
						ArborDebug.Log("WAVE ISSUE YAY Wave Set Completed");
						this.wave_timer = 0.0f;
					}
				}							
			}
			yield return null;
		}		
	}
	static void PerformWaveChanceEvent()
	{
		bool do_it = UnityEngine.Random.Range(0.0f, 1.0f) < 1.0f;
		if(do_it)
		{
			EstablishNewSpawnPoint();
		}
	}	
	static void EstablishNewSpawnPoint()
	{
	}
		
	/// <summary>
	/// Every stage load stops this object's coroutines and restarts WaveUpdate along with the
	/// launch sequence; a stage with id "b" only resets and runs no waves.
	/// </summary>
	private void _OnStageLoaded(StageDatum datum)
	{		
		this.Reset();
		
		
		if(Stage.GetCurrentStageID() == "b")
		{
			return;
		}
		ArborCoroutine.ArborStopCoroutines2(this);
		ArborCoroutine.ArborStartCoroutine2(this.WaveUpdate(), this);		
		ArborCoroutine.ArborStartCoroutine2(_LaunchAfterIntroCutscene(datum), this);
		
		
	}
	
	/// <summary>
	/// Waits two frames before loading waves. It then picks the wave-set key: "s1" by default, a
	/// random "s1" to "s29" in survival, or the selected character's saved episode progress in
	/// story mode.
	/// </summary>
	private IEnumerator _LaunchAfterIntroCutscene(StageDatum datum)
	{
		ArborDebug.Log("_LoadWaves 2");
		yield return null;
		yield return null;
		string stage_key = "s1";
		
		if(SystemSurvival.IsRunning())
		{
			stage_key = "s" + UnityEngine.Random.Range(1, 30);
		}
		else if(SystemStoryMode.IsRunning())
		{
			string stat_key = "_episode_progression__"+Character.GetSelectedCharacterID();
			
			stage_key = "s" + ArborPlayerPrefs.GetInt(stat_key, 1);
		}
		_LoadWaves(datum,
			new List<string>() {stage_key}
		);		
		Debug.Log("WAVE ISSUE waveset id [" + stage_key + "]");
		while(GameplayManager.GetCurrentState() == GameplayState.PRELAUNCH)
		{
			yield return null;
		}
		
		// Holds the first wave set until resting is cleared, which OnEventSkipWaveRestingPeriod
		// does during gameplay.
		resting = true;
		while(resting)
		{
			yield return null;
		}
		instance.StartWaveSet();
		ArborDebug.Log("LEVEL START: " + datum.GetDatum("id"));
		WaveManager.current_state = WAVE_MANAGER_STATE.DURING_MATCH;		
	}
	
	/// <summary>
	/// Rebuilds every wave set from the sheet and then keeps only the requested keys that exist;
	/// missing keys are logged and dropped.
	/// </summary>
	void _LoadWaves(StageDatum _stage_datum, List<string> _wave_set_keys)
	{
		ArborDebug.Log("_LoadWaves");
		this.stage_datum = _stage_datum;
		
		waves_being_spawned = 0;
		
		this._BuildWaveMetadata("wave_data_0");
		List<WaveSetData> wave_sets = new List<WaveSetData>();
		foreach(string wave_set_key in _wave_set_keys)
		{
			if(wave_set_dict.ContainsKey(wave_set_key) == false)
			{
				ArborDebug.LogError("[WaveManager._LoadWaves] wave_set_dict does not have wave_set_key [" + wave_set_key + "]");
				continue;
			}
			foreach(List<WaveData> wave_list in wave_set_dict[wave_set_key].wave_list)
			{
				foreach(WaveData wave_data in wave_list)
				{
					// Each wave gets a random enemy spawn point at load time, and SpawnWaveUnit
					// later resolves it; this writes into the shared WaveData in wave_set_dict.
					wave_data.data["spawn_location"] = IsEnemySpawn.GetRandomPoint();
				}
			}
			wave_sets.Add(wave_set_dict[wave_set_key]);
		}	
		wave_set_keys.Clear();
		this.wave_set_keys = _wave_set_keys.FindAll(k => wave_set_dict.ContainsKey(k));
		this.current_wave_set_index = 0;
		
		WaveUIDrawer.IndexWaveSet(wave_sets);
	}
	
	/// <summary>
	/// Scans column A of the rows from row 4 on. A "wave_set" row supplies the headers. A
	/// "wave_set_start" row starts a new set whose id is in column B. From the first start row
	/// onward, every row is read as a wave, and a "wave_start" mode starts a new wave list.
	/// </summary>
	void _BuildWaveMetadata(string sheet_name)
	{
		ArborDebug.Log(sheet_name);	
		
		ArborSpreadsheetQuery query = ArborConfig.Query("A4:Z9000", sheet_name);
		if(query == null)
		{
			return;
		}		
		string first_column_value = "";
		string current_wave_set_id = "";
		List<WaveData> wave_list = new List<WaveData>();
		this.wave_set_dict.Clear();
		this.headers.Clear();
		for(int j=0;j<query.GetHeight();++j)
		{
			string cell_value = query.GetString(0,j);
			if(cell_value == "wave_set")
			{
				this.headers = ArborConfig.BuildHeaderList(query, 100, j);				
			}
		
			if(cell_value == "wave_set_start")
			{
				first_column_value = cell_value;
				
				
				// Flushes the list still pending from the previous set before switching ids, so no
				// waves carry over into the new set.
				if(wave_list.Count > 0)
				{
					wave_set_dict[current_wave_set_id].AddWaveList(wave_list);
				}
				
				wave_list = new List<WaveData>();				
				current_wave_set_id = query.GetString(1,j);
				if(wave_set_dict.ContainsKey(current_wave_set_id) == false && current_wave_set_id != "")
				{
					wave_set_dict[current_wave_set_id] = new WaveSetData();
				}
			}
			
			
			if(first_column_value == "wave_set_start")
			{
				WaveData wave_data = WaveManager.ReadWave(query, this.headers, 0, j);
				if(wave_data.data["wave_mode"] == "wave_start")
				{
					if(wave_list.Count > 0)
					{
						wave_set_dict[current_wave_set_id].AddWaveList(wave_list);
					}
					wave_list = new List<WaveData>();
				}
				
				// Only rows with a unit_datum become waves; marker rows with an empty unit can
				// still split wave lists through wave_mode.
				if(wave_data.data["unit_datum"] != "")
				{
					wave_list.Add(wave_data);
				}
			}
		}
		// The last pending list has no following start row to flush it, so it is added after the
		// loop.
		if(wave_list.Count > 0)
		{
			wave_set_dict[current_wave_set_id].AddWaveList(wave_list);						
		}
		ArborDebug.Log("Waves Loaded");
	}
	
		
	/// <summary>
	/// Maps header i to column x + i; if a header name repeats, the first column with that name
	/// keeps its value.
	/// </summary>
	private static WaveData ReadWave(ArborSpreadsheetQuery query, List<string> headers, int x, int y)
	{
		WaveData wave_data = new WaveData();		
		for(int i=0; i<headers.Count; ++i)
		{	
			string key = headers[i];			
			if(wave_data.data.ContainsKey(key) == false)
			{
				string val = query.GetString(x + i, y);				
				wave_data.data[key] = val;
			}
		}		
		return wave_data;
	}
		
	public void StartWaveSet()
	{
		this.ui_timer = 0.0f;
		this.wave_timer = 0.0f;
		this.wave_list_index = 0;
		this.wave_index = 0;
		this.running = true;
		this.resting = false;
		this.resting_timer = 15.0f;
	}
	static int waves_being_spawned;
	/// <summary>
	/// Spawns unit_count units in batches of spawn_rate, waiting one arbor second after each batch.
	/// For example, 7 units at rate 3 spawn 3, 3, then 1. The loop stops early if gameplay ends,
	/// and the completion Lua script still runs.
	/// </summary>
	private static IEnumerator SpawnWaveUnits(List<WaveData> wave_list, int wave_index)
	{
		waves_being_spawned += 1;
		if(wave_list.Count > 0)
		{
			ArborLuaManager.ExecuteLuaScript(wave_list[wave_index].data["lua_on_start"], "wave_lua_on_start_"+wave_list[wave_index].data["lua_on_start"]);
		}
		// A blank or whitespace-only id means the wave has no phone call.
		string phone_dialogue_id = wave_list[wave_index].data["phone_dialogue_id"];
		phone_dialogue_id = phone_dialogue_id.Trim();
		if(phone_dialogue_id.Trim().Length > 0)
		{
			if(phone_dialogue_data.ContainsKey(phone_dialogue_id))
			{				
				// Each comma-separated string id becomes one dialogue line, resolved through the
				// db_strings table.
				string[] string_id_list = phone_dialogue_data[phone_dialogue_id]["string_id_list"].Split(',');
				string[] vocal_id_list = phone_dialogue_data[phone_dialogue_id]["vocal_id_list"].Split(',');
				
				List<DialoguePair> dialogue_pair_list = new List<DialoguePair>();
				for(int i=0;i<string_id_list.Length;++i)
				{
					AudioClip audio_clip = null;
					dialogue_pair_list.Add(new DialoguePair(ArborConfig.DB(string_id_list[i],"db_strings"), audio_clip));
				}
				
				
				PhoneManager.CreateRequest(
					new PhoneRequest(
						ArborConfig.GetSprite(phone_dialogue_data[phone_dialogue_id]["dialogue_img_url"], "phone_dialogue")
						,dialogue_pair_list)
				);
			}
		}
		// A missing or blank spawn_rate means one unit per second.
		int unit_spawn_rate = 1; //Default
		if(wave_list[wave_index].data.ContainsKey("spawn_rate") && wave_list[wave_index].data["spawn_rate"].Trim() != "")
		{
			unit_spawn_rate = int.Parse(wave_list[wave_index].data["spawn_rate"].Trim(), CultureInfo.InvariantCulture);		
		}
		
		int num_units_to_spawn = int.Parse(wave_list[wave_index].data["unit_count"], CultureInfo.InvariantCulture);
		while(num_units_to_spawn > 0)
		{
			if(GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY)
			{
				break;
			}
			//act of spawn individual unit
			for(int i=0; i<unit_spawn_rate && num_units_to_spawn > 0; ++i)
			{
				WaveManager.instance.SpawnWaveUnit(wave_list[wave_index]);
				--num_units_to_spawn;
			}			
			yield return ArborCoroutine.ArborStartCoroutineAlt2(ArborCoroutine.WaitForArborSeconds(1.0f)); 
		}
		if(wave_list.Count > 0)
		{
			ArborLuaManager.ExecuteLuaScript(wave_list[wave_index].data["lua_on_completed"], "wave_lua_on_complete_"+wave_list[wave_index].data["lua_on_completed"]);
		}
		
		waves_being_spawned -= 1;
	}
	/// <summary>
	/// Falls back to the first existing spawn point when the wave's location is gone, logging an
	/// error. Before the unit is created, it shows a red, 70% opaque visibility circle 0.4 units
	/// above the spawn cell.
	/// </summary>
	public void SpawnWaveUnit(WaveData wave_data)
	{
		Vector3Int spawner_point = Vector3Int.one * -999;
		bool error_occurred = false;
		if(IsEnemySpawn.DoesThereExistPoint(wave_data.data["spawn_location"]) == false)
		{
			ArborDebug.LogError("No spawn point [" + wave_data.data["spawn_location"] + "] for incoming unit [" + wave_data.data["unit_datum"] +  "] at round time [" + wave_data.data["spawn_time"] + "] ");
			spawner_point = IsEnemySpawn.GetFirstExistentPoint();
			error_occurred = true;
		}
		if(error_occurred == false)
		{
			spawner_point = IsEnemySpawn.GetPoint(wave_data.data["spawn_location"]);
		}
		
		Vector3 vissy_pt_1 = new Vector3(spawner_point.x,spawner_point.y,spawner_point.z);
		Vector3Int vissy_pt_2 = new Vector3Int((int)vissy_pt_1.x , (int)vissy_pt_1.y, (int)vissy_pt_1.z);
		
		Color vissy_color = Color.red;
		vissy_color = new Color(vissy_color.r, vissy_color.g, vissy_color.b, 0.7f);
		VisibilityCircleManager.Create(
		new VisibilityScanRequest((Vector3)vissy_pt_2
									+ (Vector3.up * 0.4f)
									, 1.5f
									, vissy_color
									, 0.25f
									, 0.1f
		)
		,"");
		
		stage_datum.CreateAndParseStageObject2(wave_data.data["unit_datum"], vissy_pt_2, true);
	}
}

public class WaveData
{
	public Dictionary<string, string> data = new Dictionary<string, string>();
	
	public override string ToString()
	{
		string return_value = "WaveData\n";
		foreach(string key in data.Keys)
		{
			return_value += "key : [" + key +"] Value : " + data[key] + "\n";
		}
		return return_value;
	}
}

//Event related to gameplay stages.
public class EventGameplayStageEnd
{
	public string gameplay_stage_end_status;
}
public class EventSkipWaveRestingPeriod
{
	public float time_remaining_sec;
	public EventSkipWaveRestingPeriod()
	{
		// Captures the remaining rest time at creation, before the handler sets the timer to zero.
		time_remaining_sec = WaveManager.RestingTimeRemaining();
	}
}
public class EventJumpToNextWaveIntent
{
	
}
public class EventWaveRestingPeriodBegun
{
	public EventWaveRestingPeriodBegun()
	{
	}	
}
public class EventWaveBegan
{
	public EventWaveBegan()
	{
	}
}
