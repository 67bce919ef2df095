/*
 * Creates game units from the "units" sheet and looks up unit data, aesthetic packs and live
 * units. Sheet rows come from ArborConfig.ParseLargeDatabase. BuildEntityData copies a row, picks
 * an aesthetic pack id and fills in hp. Create turns that data into an EntityInfo plus a
 * GameObject tree of components, then hands the chosen pack to every IRequiresAestheticData in
 * that tree. Entities are found by key, so the player's key "player_<character id>" lets
 * GetEntityForPlayer and Create share one entity across spawns. The key counter, the list of
 * spawned units and the last player position are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Unit {

	/// Survival and other modes raise the level ("rank") of every enemy created while they are hooked in.
	public static Func<int, int> enemy_level_interrupt;

	/// <summary>
	/// Appended to generated entity keys and raised only when Create makes a key, e.g. two
	/// auto-keyed units of type 5 get "unit_5_0" and then "unit_5_1".
	/// </summary>
	static int unit_no = 0;
	/// <summary>
	/// Holds each GameObject that Create returned; destroyed ones compare equal to null and are
	/// pruned in FindSpawnedUnit and Create.
	/// </summary>
	static List<GameObject> spawned_units = new List<GameObject>();
	/// <summary>
	/// Stays Vector3.zero until a player view has been seen once, and keeps the last seen position
	/// after that.
	/// </summary>
	static Vector3 last_player_position = Vector3.zero;

	// ----------[ UNIT TYPE DATA ]----------

	static Dictionary<int, Dictionary<string, string>> GetUnitData() {
		// Every helper below reads the sheet through this call rather than keeping its own copy.
		return ArborConfig.ParseLargeDatabase("units");
	}

	public static bool DoesUnitTypeExist(int unit_type) {
		return GetUnitData().ContainsKey(unit_type);
	}

	public static List<int> GetAllUnitIDs() {
		List<int> ids = new List<int>(GetUnitData().Keys);
		ids.Sort();
		return ids;
	}

	public static string GetDatumForUnitType(int unit_type, string column) {
		Dictionary<string, string> row;
		// Gives null both for an unknown unit type and for a missing column, so callers cannot
		// tell the two apart.
		if (!GetUnitData().TryGetValue(unit_type, out row) || !row.ContainsKey(column)) {
			return null;
		}
		return row[column];
	}

	public static List<int> GetAestheticIDsForUnitType(int unit_type) {
		List<int> ids = new List<int>();
		string raw = GetDatumForUnitType(unit_type, "aesthetic_pack_id_list");
		if (raw == null) {
			return ids;
		}
		// Pieces are trimmed and parsed in order; bad pieces are skipped and duplicates kept, e.g.
		// "3, x,7,3" gives [3, 7, 3].
		foreach (string piece in raw.Split(',')) {
			int id;
			if (int.TryParse(piece.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id)) {
				ids.Add(id);
			}
		}
		return ids;
	}

	public static Dictionary<string, string> GetAestheticPack(int aesthetic_id) {
		Dictionary<string, string> pack;
		// TryGetValue leaves pack null for an unknown id, so that case returns null.
		ArborConfig.ParseLargeDatabase("unit_gameplay_aesthetics").TryGetValue(aesthetic_id, out pack);
		return pack;
	}

	public static Dictionary<string, string> GetAestheticPackForUnit(int unit_type) {
		List<int> ids = GetAestheticIDsForUnitType(unit_type);
		// Uses the first listed pack, the same one BuildEntityData gives the player.
		return ids.Count > 0 ? GetAestheticPack(ids[0]) : null;
	}

	public static Sprite GetIdleSpriteForUnit(string unit_type_id) {
		int unit_type;
		// A non-numeric id gives null; otherwise the sprite is the first pack's "standard" entry.
		if (!int.TryParse(unit_type_id, NumberStyles.Integer, CultureInfo.InvariantCulture, out unit_type)) {
			return null;
		}
		Dictionary<string, string> pack = GetAestheticPackForUnit(unit_type);
		if (pack == null || !pack.ContainsKey("standard")) {
			return null;
		}
		return ArborConfig.GetSprite(pack["standard"], "unit_gameplay_aesthetics");
	}

	// ----------[ PLAYER ]----------

	/// The player's entity is kept per character, so its rank, hp and inventory carry over between stages.
	public static string GetCurrentPlayerEntityKey() {
		// For example, character id 2 gives "player_2".
		return "player_" + Character.GetSelectedCharacterID();
	}

	/// The selected character's entity; made from its unit type if no unit of it has been spawned yet.
	public static EntityInfo GetEntityForPlayer() {
		if (!ArborConfig.IsInitialized()) {
			return null;
		}
		string key = GetCurrentPlayerEntityKey();
		EntityInfo entity = EntityInfo.GetInstance(key);
		// A valid stored entity is returned unchanged, so its current rank, hp and inventory are
		// kept rather than rebuilt from the sheet.
		if (entity != null && entity.IsValid()) {
			return entity;
		}
		// An id of -1 or lower means no character is selected, so nothing is built.
		if (Character.GetSelectedCharacterID() <= -1) {
			return null;
		}
		Dictionary<string, string> data = BuildEntityData(Character.GetSelectedCharacterUnitID(), true);
		// Create later finds this entity under the same key and reuses it instead of making a new
		// one.
		return data == null ? null : EntityInfo.Create(key, data);
	}

	public static GameObject GetEntityViewForPlayer() {
		if (!ArborConfig.IsInitialized()) {
			return null;
		}
		EntityInfo entity = EntityInfo.GetInstance(GetCurrentPlayerEntityKey());
		if (entity == null || !entity.IsValid() || entity.GetView() == null) {
			return null;
		}
		return entity.GetView().gameObject;
	}

	/// Where the player unit is, or where it was last seen.
	public static Vector3 GetPlayerUnitPosition() {
		GameObject view = GetEntityViewForPlayer();
		if (view != null) {
			// The cache is only refreshed while a view exists.
			last_player_position = view.transform.position;
		}
		return last_player_position;
	}

	/// A live unit by GameObject name, entity key or display name.
	public static Transform FindSpawnedUnit(string key) {
		if (key == null || key.Trim() == "") {
			return null;
		}
		// Destroyed units are pruned before the loop so that u.name is never read from one.
		spawned_units.RemoveAll(u => u == null);
		string lowered = key.Trim().ToLowerInvariant();
		foreach (GameObject u in spawned_units) {
			// The exact name is checked first, with the untrimmed key; display names are matched
			// trimmed and case-insensitively, and the first match in spawn order wins.
			if (u.name == key) {
				return u.transform;
			}
			HasData hd = u.GetComponent<HasData>();
			if (hd == null || !hd.IsValid()) {
				continue;
			}
			if (hd.GetEntityKey() == key || (hd.HasDatum("display_name") && hd.GetDatumString("display_name").Trim().ToLowerInvariant() == lowered)) {
				return u.transform;
			}
		}
		return null;
	}

	// ----------[ CREATION ]----------

	static Dictionary<string, string> BuildEntityData(int unit_type, bool is_player) {
		Dictionary<string, string> row;
		if (!GetUnitData().TryGetValue(unit_type, out row)) {
			ArborDebug.LogError("[Unit] Unit type [" + unit_type + "] does not exist in the units sheet.");
			return null;
		}
		// The row is copied, so the edits below do not write into the sheet's own row.
		Dictionary<string, string> data = new Dictionary<string, string>(row);
		List<int> aesthetic_ids = GetAestheticIDsForUnitType(unit_type);
		if (aesthetic_ids.Count > 0) {
			// The player always gets the first pack. Other units pick one at random; Random.Range
			// excludes its upper bound, so 3 ids give index 0, 1 or 2.
			int chosen = is_player ? aesthetic_ids[0] : aesthetic_ids[UnityEngine.Random.Range(0, aesthetic_ids.Count)];
			data["aesthetic_pack_id"] = chosen.ToString(CultureInfo.InvariantCulture);
		}
		// hp is set to max_hp only when hp is missing or blank; a filled hp from the sheet is
		// kept.
		if (data.ContainsKey("max_hp") && (!data.ContainsKey("hp") || data["hp"].Trim() == "")) {
			data["hp"] = data["max_hp"];
		}
		return data;
	}

	/// Spawns a unit of a "units" sheet type at grid x / world z. An existing entity with the same key (the player's) is reused.
	public static GameObject Create(int unit_type, int x, int z, string team, string entity_key = null) {
		// A null or blank key is replaced by a generated one, and only then does the counter
		// advance.
		if (entity_key == null || entity_key.Trim() == "") {
			entity_key = "unit_" + unit_type + "_" + unit_no;
			unit_no++;
		}
		// Before the config is initialized no unit counts as the player, so it gets a random pack.
		bool is_player = ArborConfig.IsInitialized() && entity_key == GetCurrentPlayerEntityKey();
		Dictionary<string, string> data = BuildEntityData(unit_type, is_player);
		if (data == null) {
			return null;
		}

		EntityInfo entity = EntityInfo.GetInstance(entity_key);
		bool reused = entity != null && entity.IsValid();
		if (reused) {
			// A reused entity keeps its key and receives the fresh sheet data through SetDataBatch
			// instead of being created again.
			entity.SetDataBatch(data, true);
		} else {
			entity = EntityInfo.Create(entity_key, data);
		}

		// Tree: unit, then visuals, then char_anchor, then character, with the shadow directly
		// under unit. The GameObject is named after the entity key, which FindSpawnedUnit matches
		// on.
		GameObject unit = new GameObject(entity_key);
		unit.transform.SetParent(TDUtilities.GetGameplayContainerTransform(), false);
		// x and z are used unchanged as world coordinates, raised to a height of 0.4.
		unit.transform.position = new Vector3(x, 0.4f, z);
		Transform visuals = new GameObject("visuals").transform;
		visuals.SetParent(unit.transform, false);
		Transform char_anchor = new GameObject("char_anchor").transform;
		char_anchor.SetParent(visuals, false);
		GameObject character = new GameObject("character", typeof(SpriteRenderer), typeof(UnitCharacterVisuals));
		character.transform.SetParent(char_anchor, false);
		new GameObject("shadow", typeof(SpriteRenderer)).transform.SetParent(unit.transform, false);

		unit.AddComponent<HasData>().SetEntity(entity);
		Rigidbody rb = unit.AddComponent<Rigidbody>();
		// Gravity is off, so the unit stays at its spawn height, and rotation is frozen so
		// collisions cannot tip it.
		rb.useGravity = false;
		rb.constraints = RigidbodyConstraints.FreezeRotation;
		unit.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.8f, 0.6f);
		unit.AddComponent<HasVelocity>();
		HasTeam has_team = unit.AddComponent<HasTeam>();
		unit.AddComponent<HasVision>();
		unit.AddComponent<HasBrain>();
		unit.AddComponent<UnitNavigation>();
		unit.AddComponent<CanTakeDamage>();
		unit.AddComponent<CanPunch>();
		unit.AddComponent<HasDesiredPosition>();
		unit.AddComponent<IgnoreCursorWhenOpponentNear>();
		unit.AddComponent<Selectable>().SetTooltip(entity.GetDatumString("display_name"), 0.5f).SetAnchoredToWorld(true);

		has_team.SetTeamName(team);

		if (team == "enemy") {
			// Only units on the "enemy" team get a rank. The hook receives the base level 1 and
			// its return value is stored, e.g. 5 gives rank 5; with no hook the rank is 1.
			int level = enemy_level_interrupt != null ? enemy_level_interrupt(1) : 1;
			entity.SetDatum("rank", level);
		}
		// Only newly created entities are reset to full hp here; a reused entity skips this reset.
		if (!reused && entity.HasDatum("max_hp")) {
			// the rank may have changed max_hp
			entity.SetDatum("hp", entity.GetDatumFloat("max_hp"));
		}

		Dictionary<string, string> aesthetics = null;
		if (entity.HasDatum("aesthetic_pack_id")) {
			aesthetics = GetAestheticPack(entity.GetDatumInt("aesthetic_pack_id"));
		}
		// A missing pack is logged and replaced by an empty one, so the receivers below are still
		// called.
		if (aesthetics == null) {
			ArborDebug.LogError("[Unit.Create] Unit type [" + unit_type + "] has no aesthetic pack in unit_gameplay_aesthetics.");
			aesthetics = new Dictionary<string, string>();
		}
		foreach (IRequiresAestheticData receiver in unit.GetComponentsInChildren<IRequiresAestheticData>()) {
			receiver.SetNewAesthetics(aesthetics, "standard");
		}

		// Destroyed units are pruned on each spawn so the list does not keep growing with dead
		// entries.
		spawned_units.RemoveAll(u => u == null);
		spawned_units.Add(unit);
		return unit;
	}
}
