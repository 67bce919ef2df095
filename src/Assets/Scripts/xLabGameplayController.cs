/*
 * Runs an area-editor lab scene that builds stage tiles and edits them with the mouse. Start
 * subscribes to entity-creation, click and cursor-grid events, then waits for ArborConfig before
 * creating the camera. Update reopens the file and mode menus whenever they are absent, and their
 * actions call the area generators, save, card exports or a scene load. The click and drag
 * handlers place or remove stage objects only while edit_mode, set by the mode menu, is true.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class LabGameplayController : MonoBehaviour
{
	// CONFIGURATION VARIABLES ===================================================

	// CLASS STORAGE VARIABLES ===================================================
	bool edit_mode = false;

	// CLASS UTILITY FUNCTIONS ===================================================

	// CLASS CALLBACK FUNCTIONS ==================================================
	void Start() {
		ArborEventBus.Subscribe<EventEntityCreated>(_OnEventEntityCreated);
		ArborEventBus.Subscribe<EventPositionClicked>(OnEventPositionClicked);
		ArborEventBus.Subscribe<EventCursorChangedGridPosition>(OnEventCursorChangedGridPosition);
		StartCoroutine(DoIntro());
	}

	IEnumerator DoIntro() {
		// IsInitialized is passed as a method group so it can be polled; InitEditor runs only
		// after this coroutine completes.
		yield return StartCoroutine(ArborUIManager.DoWaitingNotification("Initializing Area Editor...", ArborConfig.IsInitialized, "Note!"));

		InitEditor();
	}

	void InitEditor() {
		GameplayCamera.Create();
	}

	void DoNewMenu() {
		List<string> items = new List<string>();
		List<System.Action> actions = new List<System.Action>();
		// Labels and actions are parallel lists, so entry i of one must match entry i of the
		// other.
		items.Add("Create New Default Area");	actions.Add(_CreateNewDefaultArea);
		items.Add("Create New Dungeon");			actions.Add(_CreateNewDungeon);
		items.Add("Create RandRoom");				actions.Add(_CreateRandomRoom);
		ArborUIManager.SimpleMenu(null, items, actions, "lab_gameplay_mainmenu", false, true, 0f, 0f, false, false);
	}

	/// <summary>
	/// Rebuilds the card type JSON and uploads it to S3 under a key prefixed with the current
	/// project shortcode.
	/// </summary>
	void GenerateCards() {
		string card_json = ArborCardManager._RefreshCardTypes();
		string BUCKET_KEY = "fenneto-calmetec2";
		string FILE_KEY = ArborConfig.GetCurrentProjectShortcode() + "/card_type_data.json";
		Debug.Log("GENERATED CARD DATA to bucket [" + BUCKET_KEY + "] with key name [" + FILE_KEY + "] [" + card_json + "]");
		ArborAWS.UploadToS3(card_json, BUCKET_KEY, FILE_KEY);
	}

	void GenerateCharacterStartingCards() {
		string char_json = ArborCardManager.GenerateCharacterStartingCards();
		ArborDebug.Log("STARTING CHAR DATA\n" + char_json);

		string BUCKET_KEY = "fenneto-calmetec2";
		string FILE_KEY = ArborConfig.GetCurrentProjectShortcode() + "/character_starting_data.json";
		ArborAWS.UploadToS3(char_json, BUCKET_KEY, FILE_KEY);
	}

	/// <summary>
	/// Builds a 10 by 10 grid of tiles at (0..9, 0..9), each with right-click-only affordances.
	/// </summary>
	public static void _CreateNewDefaultArea() {
		for(int y = 0; y < 10; y++) {
			for(int x = 0; x < 10; x++) {
				// Create a new object
				GameObject newObject = StageObject.Create(x,y);

				// Add data changing affordances
				AffSpawnHere asa = newObject.AddComponent<AffSpawnHere>();
				newObject.AddComponent<AffAddComponent>().force_right_click_only = true;

				asa.force_right_click_only = true;
			}
		}
	}
	/// <summary>
	/// Random-walks num_cells regions on a coarse grid, then builds each region as a 12 by 12
	/// walled room with two-tile doorways to neighbouring regions, scatters 2 by 2 obstacle blocks,
	/// and spawns random enemies.
	/// </summary>
	public static void _CreateNewDungeon() {
		int cur_seed = Random.Range(0, int.MaxValue);
		int num_cells = 20;
		Dictionary<int,Vector2Int> region_dict = new Dictionary<int, Vector2Int>();


		Vector2Int region_pos = Vector2Int.zero;
		region_dict[0] = region_pos;
		// Each step stores its region under key r, so the keys run 0 to num_cells-1 and the later
		// loops can index them by i.
		for(int r = 0; r < num_cells; r++) {
			Vector2Int new_region;
			int loop_out = 0;
			do {
				// 0 is right, 1 down, 2 left and 3 up; another direction is tried while the target
				// cell is occupied, up to 100 tries.
				int r_dir = Random.Range(0,4);
				new_region = Vector2Int.right;
				if(r_dir == 1) {
					new_region = Vector2Int.down;
				} else if(r_dir == 2) {
					new_region = Vector2Int.left;
				} else if(r_dir == 3) {
					new_region = Vector2Int.up;
				}
				loop_out++;
			} while(new List<Vector2Int>(region_dict.Values).Contains(region_pos+new_region) && loop_out < 100);
			if(loop_out >= 100) {
				Debug.LogError("[LabGameplayController._CreateNewDungeon] Got into an infinite loop.");
			}

			region_pos += new_region;
			region_dict[r] = region_pos;
		}

		int REGION_SIZE = 12;
		for(int i = 0; i < region_dict.Count; i++) {
			// Create the border walls.
			for(int y = 0; y < REGION_SIZE; y++) {
				for(int x = 0; x < REGION_SIZE; x++) {
					// A tile's world position is its local position plus the region offset times
					// REGION_SIZE: tile (0, 5) in region (1, -1) sits at (12, -7).
					GameObject newObject = StageObject.Create(x+region_dict[i].x*REGION_SIZE,y+region_dict[i].y*REGION_SIZE);
					// Add data changing affordances
					newObject.AddComponent<AffSpawnHere>().force_right_click_only = true;
					newObject.AddComponent<AffAddComponent>().force_right_click_only = true;

					if(x == 0 || x == REGION_SIZE-1 || y == 0 || y == REGION_SIZE-1) {
						newObject.AddComponent<IsSolid>();
					}
					// RoundToInt(6) is 6, so the doorway columns and rows are 5 and 6. Both facing
					// regions check for each other, so openings on opposite edges line up.
					if(x == Mathf.RoundToInt(REGION_SIZE*0.5f) || x == Mathf.RoundToInt(REGION_SIZE*0.5f)-1) {
						if(y == REGION_SIZE-1 && new List<Vector2Int>(region_dict.Values).Contains(region_dict[i]+new Vector2Int(0,1))) {
							GameObject.Destroy(newObject.GetComponent<IsSolid>());
						}
					}
					if(x == Mathf.RoundToInt(REGION_SIZE*0.5f) || x == Mathf.RoundToInt(REGION_SIZE*0.5f)-1) {
						if(y == 0 && new List<Vector2Int>(region_dict.Values).Contains(region_dict[i]+new Vector2Int(0,-1))) {
							GameObject.Destroy(newObject.GetComponent<IsSolid>());
						}
					}
					if(y == Mathf.RoundToInt(REGION_SIZE*0.5f) || y == Mathf.RoundToInt(REGION_SIZE*0.5f)-1) {
						if(x == REGION_SIZE-1 && new List<Vector2Int>(region_dict.Values).Contains(region_dict[i]+new Vector2Int(1,0))) {
							GameObject.Destroy(newObject.GetComponent<IsSolid>());
						}
					}
					if(y == Mathf.RoundToInt(REGION_SIZE*0.5f) || y == Mathf.RoundToInt(REGION_SIZE*0.5f)-1) {
						if(x == 0 && new List<Vector2Int>(region_dict.Values).Contains(region_dict[i]+new Vector2Int(-1,0))) {
							GameObject.Destroy(newObject.GetComponent<IsSolid>());
						}
					}
				}
			}
		}
		for(int i = 0; i < region_dict.Count; i++) {
			Vector2Int cur_region = region_dict[i];
			// Range with int arguments excludes the maximum, so a region gets 0 to 11 attempts and
			// anchors fall in 2..7. Each cell of the 2 by 2 block, reaching up to 8, is placed
			// with an 80% chance if it is not already solid.
			int num_obstacles = Random.Range(0,12);
			for(int o = 0; o < num_obstacles; o++) {
				int obs_x = Random.Range(2,REGION_SIZE-4);
				int obs_y = Random.Range(2,REGION_SIZE-4);
				if(!IsSolid.GetSolidAtPoint(obs_x+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE) && Random.Range(0f,1f) > 0.2f) {
					GameObject newObject = StageObject.Create(obs_x+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE);
					newObject.AddComponent<IsSolid>();
					newObject.AddComponent<IsPlaceable>();
				}
				if(!IsSolid.GetSolidAtPoint(obs_x+1+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE) && Random.Range(0f,1f) > 0.2f) {
					GameObject newObject = StageObject.Create(obs_x+1+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE);
					newObject.AddComponent<IsSolid>();
					newObject.AddComponent<IsPlaceable>();
				}
				if(!IsSolid.GetSolidAtPoint(obs_x+1+cur_region.x*REGION_SIZE,obs_y+1+cur_region.y*REGION_SIZE) && Random.Range(0f,1f) > 0.2f) {
					GameObject newObject = StageObject.Create(obs_x+1+cur_region.x*REGION_SIZE,obs_y+1+cur_region.y*REGION_SIZE);
					newObject.AddComponent<IsSolid>();
					newObject.AddComponent<IsPlaceable>();
				}
				if(!IsSolid.GetSolidAtPoint(obs_x+cur_region.x*REGION_SIZE,obs_y+1+cur_region.y*REGION_SIZE) && Random.Range(0f,1f) > 0.2f) {
					GameObject newObject = StageObject.Create(obs_x+cur_region.x*REGION_SIZE,obs_y+1+cur_region.y*REGION_SIZE);
					newObject.AddComponent<IsSolid>();
					newObject.AddComponent<IsPlaceable>();
				}
			}
		}

		List<int> unit_ids = Unit.GetAllUnitIDs();
		for(int i = 0; i < region_dict.Count; i++) {
			Vector2Int cur_region = region_dict[i];
			// Each of 0 to 9 attempts picks a random unit id and tile (2..8), is skipped 70% of
			// the time, and spawns an enemy only on a non-solid tile.
			int num_enemies = Random.Range(0,10);
			for(int e = 0; e < num_enemies; e++) {
				int obs_x = Random.Range(2,REGION_SIZE-3);
				int obs_y = Random.Range(2,REGION_SIZE-3);
				int unit_id = unit_ids[Random.Range(0,unit_ids.Count)];
				if(Random.Range(0f,1f) > 0.3f) {
					continue;
				}
				if(!IsSolid.GetSolidAtPoint(obs_x+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE)) {
					UnitLuaProxy._Create(unit_id, obs_x+cur_region.x*REGION_SIZE,obs_y+cur_region.y*REGION_SIZE, false, "enemy");
				}
			}
		}
	}
	/// <summary>
	/// Samples two noise layers over a 30 by 30 grid, with coordinates normalized to x/width. A
	/// tile exists only where the land sample is at least 0.5. Border tiles are solid, and interior
	/// tiles are solid where the solid sample exceeds 0.7.
	/// </summary>
	public static void _CreateRandomRoom() {
		int width = 30;
		float noise_scale = 3.0f;
		PerlinNoiseLayer l1 = new PerlinNoiseLayer("lands", noise_scale);
		PerlinNoiseLayer l2 = new PerlinNoiseLayer("solids", 10, 1);
		for(int y = 0; y < width; y++) {
			for(int x = 0; x < width; x++) {
				float x_percent = (float)x/(float)width;
				float y_percent = (float)y/(float)width;
				float land_tile = l1.Sample(x_percent, y_percent);
				float solid_tile = l2.Sample(x_percent, y_percent);
				if(land_tile < 0.5) {
					continue;
				}

				GameObject newObject = StageObject.Create(x,y);
				AffSpawnHere asa = newObject.AddComponent<AffSpawnHere>();
				newObject.AddComponent<AffAddComponent>().force_right_click_only = true;
				asa.force_right_click_only = true;
				if(x == 0 || x == width-1 || y == 0 || y == width-1) {
					newObject.AddComponent<IsSolid>();
				} else if(land_tile >= 0.5) {
					if(solid_tile > 0.7f) {
						newObject.AddComponent<IsSolid>();
					}
				}
			}
		}
	}

	void _LaunchCardManager() {
	}

	void _OnEventEntityCreated(EventEntityCreated e) {
		StartCoroutine(_WaitAndAddAffs(e));
	}
	/// <summary>
	/// Waits one frame before asking for the entity's view; entities with no view by then get no
	/// affordances.
	/// </summary>
	IEnumerator _WaitAndAddAffs(EventEntityCreated e) {
		yield return null;
		HasData visual = e.entity_info.GetView();
		if(visual != null) {
			visual.gameObject.AddComponent<AffMakeInvincible>().force_right_click_only = true;
			visual.gameObject.AddComponent<AffAddComponent>().force_right_click_only = true;
		}
	}

	// Update is called once per frame
	void Update () {
		// Checked every frame, so if a menu with this key leaves the stack, it is rebuilt on the
		// next frame.
		if(ArborUIManager.NumMenusInStack("file_menu") <= 0) {
			List<string> items = new List<string> {"new", "Save", "Load", "GenCards", "GenStartCards", "GenWaves"};
			List<System.Action> actions = new List<System.Action> {
				()=>{DoNewMenu();},
				()=>{PerformSave();},
				()=>{ArborDebug.Log("Load pls");},
				GenerateCards,
				GenerateCharacterStartingCards,
				()=>{SceneManager.LoadScene("lab_wave_generator");}
			};
			ArborUIManager.SimpleMenu(null, items, actions, "file_menu", false, false, 250f, 250f, true, false);
		}


		if(ArborUIManager.NumMenusInStack("mode_select") <= 0) {
			List<string> items = new List<string> {"Play", "Edit"};
			// Edit mode also lets the selection manager hover grid cells that have no tile.
			List<System.Action> actions = new List<System.Action> {
				()=>{edit_mode = false; TDSelectionManager.hover_nonexistant_tiles = false;},
				()=>{edit_mode = true; TDSelectionManager.hover_nonexistant_tiles = true;}
			};
			ArborUIManager.SimpleMenu(null, items, actions, "mode_select", false, false, 250f, 250f, true, false);
		}
	}


	/// <summary>
	/// Serializes EntityInfo._data with Newtonsoft, logs it along with every SpriteRenderer, and
	/// overwrites persisted_stage.json under persistentDataPath.
	/// </summary>
	void PerformSave() {
		EntityInfo.GetAllEntities();
		string s = JsonConvert.SerializeObject(EntityInfo._data);
		ArborDebug.Log(s);
		foreach(var a in GameObject.FindObjectsOfType<SpriteRenderer>()) {
			ArborDebug.Log(a);
		}
		File.WriteAllText(Application.persistentDataPath + "/persisted_stage.json", s);
	}

	void PerformLoad() {
		// File.ReadAllText throws if no save has been written yet, and the loaded dictionary
		// replaces all entities.
		string s = File.ReadAllText(Application.persistentDataPath + "/persisted_stage.json");
		EntityInfo.SetAllEntities(JsonConvert.DeserializeObject<Dictionary<string,EntityInfo>>(s));
	}

	void OnEventPositionClicked(EventPositionClicked e) {
		if(edit_mode == false) {
			return;
		}

		// Holding Left Alt removes the stage object at the rounded click position; otherwise a
		// tile is created at the rounded x and negated y.
		if(Input.GetKey(KeyCode.LeftAlt)) {
			ArborDebug.Log("DANG " + e.pos);
			StageObject s = StageObject.GetStageObjectAtCoordinate(Mathf.RoundToInt(e.pos.x), Mathf.RoundToInt(e.pos.y));
			ArborDebug.Log("DANG " + s);
			if(s != null) {
				GameObject.Destroy(s.gameObject);
			}
		} else {
			StageObject.Create(Mathf.RoundToInt(e.pos.x), Mathf.RoundToInt(-e.pos.y));
		}
	}

	/// <summary>
	/// Gives drag painting: each grid cell the cursor enters while the left button is held gets the
	/// same delete or create as a click.
	/// </summary>
	void OnEventCursorChangedGridPosition(EventCursorChangedGridPosition e) {
		if(edit_mode == false) {
			return;
		}
		if(Input.GetMouseButton(0) == false) {
			return;
		}

		if(Input.GetKey(KeyCode.LeftAlt)) {
			StageObject s = StageObject.GetStageObjectAtCoordinate(Mathf.RoundToInt(e.new_pos.x), Mathf.RoundToInt(e.new_pos.y));
			if(s != null) {
				GameObject.Destroy(s.gameObject);
			}
		} else {
			StageObject.Create(Mathf.RoundToInt(e.new_pos.x), Mathf.RoundToInt(-e.new_pos.y));
		}
	}
}
