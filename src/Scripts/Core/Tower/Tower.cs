/*
 * Loads the tower definition and aesthetic tables once, on the first call to any public entry
 * point, and builds or removes tower GameObjects on grid cells. Create checks that the cell is
 * free, charges the player when it is a purchase, then sets data, team, watch interest, visuals,
 * extra components and class behaviour before claiming the cell. Cost grows with how many towers
 * of the same id were created since the last stage load, and the stage-loaded callback clears that
 * tally. Remove frees the cell, refunds a fraction of the recorded cost when selling, and destroys
 * the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using System.Globalization;
using UnityEngine.Assertions.Must;

public class Tower {

	static Dictionary<int, Dictionary<string,string>> _tower_data = new Dictionary<int, Dictionary<string,string>>();
	static Dictionary<int, Dictionary<string,string>> _tower_aesthetic_data = new Dictionary<int, Dictionary<string,string>>();
	/// <summary>
	/// Guards Initialize so the tables are parsed and the stage callback is registered only once
	/// per process.
	/// </summary>
	static bool initialized = false;
	/// <summary>
	/// Suffix for unique object names; it is never reset, so names stay distinct across stages.
	/// </summary>
	static int tower_no = 0;
	/// <summary>
	/// Creations per tower id in the current stage, read by GetTowerCost and cleared in
	/// _OnStageLoaded.
	/// </summary>
	static Dictionary<int, int> existing_tower_class_quantity = new Dictionary<int, int>();

	public static List<int> GetTowerIDs(){
		Initialize();
		List<int> tower_ids = new List<int>();
		foreach(int tower_id in _tower_data.Keys){
			tower_ids.Add(tower_id);
		}
		return tower_ids;
	}

	public static Dictionary<string,string> GetTowerData(int tower_id){
		Initialize();
		if(_tower_data.ContainsKey(tower_id)){
			return _tower_data[tower_id];
		}
		return null;
	}

	public static Dictionary<string,string> GetTowerAestheticData(int tower_id){
		Initialize();
		if(_tower_aesthetic_data.ContainsKey(tower_id)){
			return _tower_aesthetic_data[tower_id];
		}
		return null;
	}

	public static void Initialize(){
		if(initialized){return;}
		_tower_data = ArborConfig.ParseLargeDatabase("towers", 25, 50);
		_tower_aesthetic_data = ArborConfig.ParseLargeDatabase("tower_aesthetics", 20, 50);
		Stage.RegisterStageLoadedCallback(_OnStageLoaded);
		initialized = true;
	}

	private static void _OnStageLoaded(StageDatum stage_info){
		existing_tower_class_quantity.Clear();
	}

	public static GameObject Create(int tower_id, int x, int y, bool player_purchase=false,string team = "player"){

		Initialize();
		// Runs before any money is taken, so a click on an occupied cell costs nothing.
		if(!IsPlaceable.IsLocationUnfilled(new Vector2Int(x,y))){
			ToastCanvas.Request("Location already occupied.");
			return null;
		}

		int tower_cost = GetTowerCost(tower_id);
		if(player_purchase){
			EntityInfo player_entity = Unit.GetEntityForPlayer();
			if(player_entity == null){
				return null;
			}
			float current_usd = Item.GetItemCount(player_entity,ItemType.DOLLAR);
			// An exact balance is enough: 30 dollars buys a tower costing 30 and leaves 0.
			if((current_usd - tower_cost) >= 0){
				Item.ChangeItemInInventory(player_entity,ItemType.DOLLAR,-tower_cost);
			} else{
				ToastCanvas.Request("Not enough US Currency.");
				return null;
			}
		}

		GameObject new_tower_go = MonoBehaviour.Instantiate(PrefabBank.GetPrefab("tower"));
		new_tower_go.transform.position = new Vector3((float)x,0.825f,(float)y);
		new_tower_go.transform.SetParent(TDUtilities.GetGameplayContainerTransform());

		//setting visuals, if tower_aesthetic is null, then set it to "" which will give it a default
		string new_tower_name = "tower_"+tower_no;
		tower_no ++;
		// Copies the shared row so the per-instance "is_tower" flag does not leak into the
		// database that every later tower reads.
		Dictionary<string, string> tower_data_copy = new Dictionary<string, string>(_tower_data[tower_id]);
		tower_data_copy["is_tower"] = "T";
		EntityInfo new_entity = EntityInfo.Create(new_tower_name, tower_data_copy);
		new_tower_go.GetComponent<HasData>().SetEntity(new_entity);
		new_tower_go.name = new_tower_name;

		//setting team
		new_tower_go.GetComponent<HasTeam>().SetTeamName(team);

		//NOTE: Currently automatically sets it to watch.
		new_tower_go.GetComponent<HasBrain>().StartInterest<WatchUnitInterest>(new WatchUnitInterest());
		
		Transform character_transform = new_tower_go.transform.FindDescendentWithName("character");
		UnitCharacterVisuals tower_visuals = new_tower_go.GetComponentInChildren<UnitCharacterVisuals>();
		if(tower_visuals != null){
			if(_tower_aesthetic_data != null && _tower_aesthetic_data.ContainsKey(tower_id)){
				tower_visuals.SetNewAesthetics(_tower_aesthetic_data[tower_id],"standard");
			} else {
				tower_visuals.SetNewAesthetics(new Dictionary<string,string>(),"standard");
			}
		}

		//NOTE: This is where default statistics are set.
		new_tower_go.GetComponent<HasData>().SetDatum("original_cost",tower_cost);
		new_tower_go.GetComponent<HasData>().SetDatum("grade",1);

		//adding new components
		string components_to_add = GetTowerData(tower_id)["components"];
		// Each comma-separated name is resolved with Type.GetType and added before the cell is
		// claimed, so the events fired by the claim see these components.
		if(components_to_add != null){
			foreach(string component_name in components_to_add.Split(',')){
				Type type_to_add = Type.GetType(component_name);
				new_tower_go.AddComponent(type_to_add);
			}
		}

		//Setting position after everything. This triggers events.
		IsPlaceable.TryClaimLocation(new Vector2Int(x,y),new_tower_go.GetComponent<IsTower>());

		string tower_name = _tower_data[tower_id]["display_name"];
		new_tower_go.AddComponent<Selectable>()
		.SetTooltip(tower_name,0.5f)
		.SetAnchoredToWorld(true);

		BoxCollider col = character_transform.gameObject.AddComponent<BoxCollider>();
		col.isTrigger = true;

		// The tally rises only after GetTowerCost has already priced this tower, so the first
		// tower of an id pays the base cost and the next one pays base plus 1.
		if(!existing_tower_class_quantity.ContainsKey(tower_id)){
			existing_tower_class_quantity[tower_id] = 0;
		}
		existing_tower_class_quantity[tower_id]++;

		CustomizeTowerViaClass(new_tower_go, tower_id);
		return new_tower_go;
	}

	private static void CustomizeTowerViaClass(GameObject new_tower, int tower_type_id){
		// Lowercased and trimmed, so " Standard " matches; a class matching none of the four
		// strings gets no firing or harvesting component.
		string type = GetTowerData(tower_type_id)["tower_class"].ToLowerInvariant().Trim();
		if(type == "standard"){
			new_tower.AddComponent<CanFire>();
		}
		if(type == "4way"){
			new_tower.AddComponent<CanFire4Way>();
		} if(type == "harvester"){
			new_tower.AddComponent<CanHarvest>();
		} if(type == "buffer"){
			new_tower.AddComponent<CanFireBuffArea>();
		}
	}

	//tower cost is based on other factors beyond base cost from the datasheet
	public static int GetTowerCost(int tower_id){
		// If "cst" fails to parse, TryParse sets base_cost to 0 through its out parameter, so the
		// 10 here does not survive.
		float base_cost = 10;

		bool cost_parsed = float.TryParse(GetTowerData(tower_id)["cst"],
		NumberStyles.Any,
		CultureInfo.InvariantCulture,
		out base_cost);
		if(!cost_parsed){
			ArborDebug.LogError("Issue with getting \"cst\" of tower ["+tower_id+"]");
		}

		int num_existing_towers = 0;
		if(existing_tower_class_quantity.ContainsKey(tower_id)){
			num_existing_towers = existing_tower_class_quantity[tower_id];
		}

		//this function is semi arbitrary
		base_cost += Mathf.Pow(num_existing_towers,2.5f);

		return Mathf.RoundToInt(base_cost);
	}

	//x and y should already be rounded
	public static void Remove(int x, int y, bool player_selling = false, float player_sell_fraction = 0.25f){
		if(IsPlaceable.IsLocationUnfilled(new Vector2Int(x,y))){
			ArborDebug.LogError("[Tower.Remove] Tried to sell at location " + x + " " + y + " but failed because the location was unfilled.");
			return;
		}

		IsTower target_tower = IsPlaceable.RemoveObjectAtLocation(new Vector2Int(x,y));
		if(player_selling){
			int original_cost = target_tower.GetComponent<HasData>().GetDatumInt("original_cost");
			// Refund is original_cost times the fraction, rounded; a tower bought for 40 sells for
			// 10 at the default 0.25.
			Item.ChangeItemInInventory(Unit.GetEntityForPlayer(),ItemType.DOLLAR,Mathf.RoundToInt(original_cost*player_sell_fraction));
		}
		MonoBehaviour.Destroy(target_tower.gameObject);
	}
}
