/*
 * Keeps the character roster and the player's per-profile progress: the selected character, lives,
 * game-overs, experience, levels, stage completion, owned cards and the look of the lives icon.
 * Character rows are loaded once into a static cache by InitializeIfNecessary, which most readers
 * call first, while progress values live in ArborPlayerPrefs under fixed or per-character string
 * keys. The selected id drives most lookups, and changing it fires on_character_changed. Event-bus
 * handlers registered during initialization reset lives on game over and, when a non-player unit
 * is KO'd, award experience and scatter item and crafting drops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using ArborJSON;

public class Character {
	/// it's gross, but there's no way to avoid race conditions otherwise.
	public static DelegateVoidNoParam on_character_changed;

	//begin static class Implementation

	public static void SetSelectedCharacterID(int id) {
		// The old id is read before writing so the callback fires only on a real change; this read
		// also triggers initialization on first use.
		int old_id = GetSelectedCharacterID();
		ArborPlayerPrefs.SetInt(player_prefs_key_selected_char_id, id);
		if (id != old_id && on_character_changed != null) {
			on_character_changed();
		}
	}

	public static int GetSelectedCharacterID() {
		InitializeIfNecessary();
		// The first call loads the character table and publishes the stored selection; -1 means no
		// character has been chosen.
		return ArborPlayerPrefs.GetInt(player_prefs_key_selected_char_id, -1);
	}

	public static int GetSelectedCharacterUnitID() {
		return GetUnitIDForCharacter(GetSelectedCharacterID());
	}

	//this is for getting the character's ID number given its name.
	public static int GetCharacterIDFromDisplayName(string display_name) {
		// Matching ignores case and surrounding whitespace, so " Hero " equals "hero"; the first
		// matching key in dictionary order wins.
		foreach (int key in _character_data.Keys) {
			if (_character_data[key]["display_name"].Trim().ToLowerInvariant() ==
			    display_name.Trim().ToLowerInvariant()) {
				return key;
			}
		}
		ArborDebug.LogWarning("[Character.GetCharacterIDFromDisplayName] Failed to find character with display name [" + display_name + 
			                "]");
		return -1;
	}
	

	/// <summary>
	/// The first non-null sprite wins, tried in order: the live player entity's aesthetic pack
	/// icon, then the first pack listed for the hovered or selected character's unit type, then
	/// that character's healthbar face image.
	/// </summary>
	public static Sprite GetPlayerUnitLivesSprite() {
		Sprite sprite = null;
		if (Unit.GetEntityForPlayer() != null && Unit.GetEntityForPlayer().HasDatum("aesthetic_pack_id")) {
			int player_aesthetic_pack_id = Unit.GetEntityForPlayer().GetDatumInt("aesthetic_pack_id");
			if (Unit.GetAestheticPack(player_aesthetic_pack_id).ContainsKey("lives_icon_url")) {
				sprite = ArborConfig.GetSprite(Unit.GetAestheticPack(player_aesthetic_pack_id)["lives_icon_url"], "unit_gameplay_aesthetics");
			}
		}

		int current_character = Character.GetSelectedCharacterID();
		int hovered_character = CharacterSelectBar.GetHoveredCharacterID();
		// A hovered character in the select bar takes precedence over the saved selection, so the
		// icon previews the hovered choice.
		if (hovered_character != -1) {
			current_character = hovered_character;
		}

		if (sprite == null && current_character != -1) {
			string raw = Unit.GetDatumForUnitType(Character.GetUnitIDForCharacter(current_character), "aesthetic_pack_id_list");
			if (raw != null && raw.Trim() != "") {
				// Only the first entry of the comma list is used, e.g. "5,9,12" yields pack 5.
				int aesthetic_pack_id = int.Parse(raw.Split(',')[0], CultureInfo.InvariantCulture);

				if (Unit.GetAestheticPack(aesthetic_pack_id) != null && Unit.GetAestheticPack(aesthetic_pack_id).ContainsKey("lives_icon_url")) {
					string path = Unit.GetAestheticPack(aesthetic_pack_id)["lives_icon_url"];
					if (path != null && path != "") {
						sprite = ArborConfig.GetSprite(path, "unit_gameplay_aesthetics");
					}
				}
			}
		}
		

		if (sprite == null && current_character != -1) {
			sprite = ArborConfig.GetSprite(Character.GetCharacterData(current_character)[
					"character_healthbar_face_png"], "characters");			
		}

		return sprite;
	}

	//gets character's constant properties like faceset paths
	public static string GetCharacterString(int char_id, string property) {
		InitializeIfNecessary();
		if (!_character_data.ContainsKey(char_id)) {
			ArborDebug.LogError("[Character.GetCharacterString] Failed to find char_id [" + char_id + "]");
			return null;
		}

		// Both a missing character and a missing property log an error and return null.
		if (!_character_data[char_id].ContainsKey(property)) {
			ArborDebug.LogError("[Character.GetCharacterString] Failed to find property [" + property + "]");
			return null;
		}
		return _character_data[char_id][property];
	}
	
	public static bool DoesCharacterHaveDatum(int char_id, string property) {
		InitializeIfNecessary();
		if (!_character_data.ContainsKey(char_id)) {
			ArborDebug.LogError("[Character.DoesCharacterHaveDatum] char_id not found [" + char_id + "]");
			return false;
		}

		// A property that is present but holds an empty string counts as absent.
		return _character_data[char_id].ContainsKey(property) && _character_data[char_id][property] != "";
	}

	public static Dictionary<string, string> GetCharacterData(int char_id) {
		InitializeIfNecessary();
		if (!_character_data.ContainsKey(char_id)) {
			ArborDebug.LogError("[Character.GetCharacterData] Failed to find character [" + char_id + 
			                  "]");
			return null;
		}
		return _character_data[char_id];
	}

	public static MoonSharp.Interpreter.Table GetCharacterMetadata(int char_id = -1) {
		// Any id of zero or below falls back to the selected character.
		if (char_id <= 0) {
			char_id = GetSelectedCharacterID();
		}
		Dictionary<string, string> char_data = GetCharacterData(char_id);
		string lua_contents = null;
		if (char_data != null && char_data.ContainsKey("misc_character_metadata_lua")) {
			lua_contents = char_data["misc_character_metadata_lua"];
		}
		if (lua_contents == null || lua_contents == "") {
			ArborDebug.LogError("[Character.GetCharacterMetadata] Failed to retrieve metadata for character id [" + char_id + "]");
			return null;
		}
		// The character's metadata is stored as Lua source; running it yields the table whose
		// fields GetCharacterMetadatum reads.
		return ArborLuaManager.ExecuteLuaScript(lua_contents).Table;
	}

	//will attempt to acquire a datum. nil-proof.
	public static string GetCharacterMetadatum(string datum, int char_id = -1) {
		// Only -1 is replaced here; other non-positive ids are still redirected inside
		// GetCharacterMetadata.
		if (char_id == -1) {
			char_id = GetSelectedCharacterID();
		}

		MoonSharp.Interpreter.Table metadata = GetCharacterMetadata(char_id);
		if (metadata == null) {
			return null;
		}
			
		string val = null;
		
		MoonSharp.Interpreter.DynValue datum_val = metadata.Get(datum);
		if (datum_val == null || datum_val.IsNil()) {
			ArborDebug.LogWarning("[Character.GetCharacterMetadatum] Failed to acquire datum [" + datum + "] for character id [" + char_id + "]");
			return null;
		}

		// Strings pass through, numbers use double.ToString, and booleans become "True" or
		// "False"; any other Lua type leaves val null without a warning.
		if (datum_val.Type == MoonSharp.Interpreter.DataType.String) {
			val = datum_val.String;
		}
		if (datum_val.Type == MoonSharp.Interpreter.DataType.Number) {
			val = datum_val.Number.ToString();
		}
		if (datum_val.Type == MoonSharp.Interpreter.DataType.Boolean) {
			val = datum_val.Boolean.ToString();
		}

		return val;
	}

	//does NOT account for UID filtering!
	public static List<int> GetCharacterIDs() {
		InitializeIfNecessary();
		// Ids are collected into a set and then sorted, so callers get ascending order.
		HashSet<int> character_ids = new HashSet<int>();

		foreach (int char_id in _character_data.Keys) {
			character_ids.Add(char_id);
		}

		List<int> toreturn = new List<int>(character_ids);
		toreturn.Sort();
		
		return new List<int>(toreturn);
	}

	public static List<int> GetUnlockedCharacterIDs() {
		InitializeIfNecessary();
		List<int> characters = GetCharacterIDs();
		List<int> locked_characters = new List<int>();
		//inverse filter locked characters
		foreach (int char_id in characters) {
			if (!ArborLuaManager.ExecuteLuaScript(_character_data[char_id]["is_character_available_lua_script"], "is_character_available_lua_script_" + char_id).Boolean) {
				locked_characters.Add(char_id);
			}
		}

		foreach (int char_id in locked_characters) {
			characters.Remove(char_id);
		}

		return characters;
	}

	public static int GetUnitIDForCharacter(int char_id) {
		InitializeIfNecessary();
		if (!_character_data.ContainsKey(char_id)) {
			ArborDebug.LogError("[Character.GetUnitIDForCharacter] Character [" + char_id +
			                    "] does not exist.");
			return -1;
		}

		if (!_character_data[char_id].ContainsKey("id")) {
			ArborDebug.LogError("[Character.GetUnitIDForCharacter] Character [" + char_id +
			                    "] does not have a unit_id");
			return -1;
		}
		// The value returned is parsed from the "unit_id" field with invariant culture.
		return Int32.Parse(_character_data[char_id]["unit_id"], CultureInfo.InvariantCulture);
	}

	public static int GetCharIdForUnitType(string unit_id) {
		foreach (int char_id in _character_data.Keys) {
			// The unit type is compared as an exact string against each row's "id" field; the
			// first match is returned, or -1 when none match.
			if (_character_data[char_id].ContainsKey("id") && _character_data[char_id]["id"] == unit_id) {
				return char_id;
			}
		}
		return -1;
	}
	
	//end static class Implementation


	private static Dictionary<int, Dictionary<string, string>>  _character_data = new Dictionary<int, Dictionary<string, string>>();
	/// <summary>
	/// Set by InitializeIfNecessary before any loading happens.
	/// </summary>
	private static bool initialized = false;

	//try to call this on ~every class that uses it just in-case.
	public static void InitializeIfNecessary() {
		if (initialized) {
			return;
		}
		// The flag is set before subscribing and publishing, so any code reached from those calls
		// that re-enters this method returns at once instead of recursing.
		initialized = true;
		
		ArborEventBus.Subscribe<EventDidGameOver>(_OnGameOver);
		//good idea to keep all the data local-cached- it's small. there are very few characters.
		_character_data = ArborConfig.ParseLargeDatabase("characters", 702, 900);

		ArborEventBus.Subscribe<EventKO>(_OnEnemyKO);

		// The saved selection is read straight from prefs here, because GetSelectedCharacterID
		// would call back into this method.
		int selected_char_id = ArborPlayerPrefs.GetInt(player_prefs_key_selected_char_id, -1);
		if (selected_char_id != -1) {
			ArborEventBus.Publish(new EventCharacterWasSelected(selected_char_id));
		}
	}
	
	//NOTE: profile specific. i've unified it so ALL lives/fails/exp are stored on a per-character basis. it's easier to implement.
	private const string player_prefs_key_selected_char_id = "___selected_char_id___";
	private static string GetGameOversKey() {
		return "___gameovers___";
	}
	/// <summary>
	/// A missing key is written as 0 first, so the value is persisted from the first read onwards.
	/// </summary>
	public static int GetGameOvers() {
		string key = GetGameOversKey();
		if (!ArborPlayerPrefs.HasKey(key)) {
			ArborPlayerPrefs.SetInt(key, 0);
		}
		return ArborPlayerPrefs.GetInt(key);
	}

	public static void SetGameOvers(int num_game_overs) {
		ArborPlayerPrefs.SetInt(GetGameOversKey(), num_game_overs);
	}

	private static string GetLivesKey() {
		return "___lives___";
	}
	public static int GetLives() {
		string key = GetLivesKey();
		// A new profile starts with 2 lives, and stored negatives are reported as 0 without the
		// stored value being changed.
		if (!ArborPlayerPrefs.HasKey(key)) {
			ArborPlayerPrefs.SetInt(key, 2);
		}

		int lives = ArborPlayerPrefs.GetInt(key, 0);
		if (lives < 0) {
			lives = 0;
		}
		return lives;
	}

	public static void SetLives(int num_lives) {
		ArborPlayerPrefs.SetInt(GetLivesKey(), num_lives);
	}

	public static string GetStageCompletionKey(int char_id, string stage_id) {
		// For example, character 3 and stage "forest" give "char3-level-forest".
		return "char" + char_id + "-level-" + stage_id;
	}
	public static bool GetStageCompletionStatus(int char_id, string stage_id) {
		// Completion is stored as 1 or 0; a missing key reads as 0, meaning not completed.
		if (ArborPlayerPrefs.GetInt(Character.GetStageCompletionKey(char_id, stage_id), 0) == 0) {
			return false;
		}
		return true;
	}

	public static void SetStageCompletionStatus(int char_id, string stage_id, bool status) {
		int int_value = 0;
		if (status) {
			int_value = 1;
		}
		ArborPlayerPrefs.SetInt(Character.GetStageCompletionKey(char_id, stage_id), int_value);
	}

	public static string GetPlayerPosseKey(int char_id) {
		 return "char" +  char_id +  "-posse";
	}
	/// <summary>
	/// Builds the JSON by hand from owned cards tagged "units", skipping null cards, unknown types,
	/// entries without an id and the player's own unit; ids 12 and 15 give
	/// {"current_player_posse":[12,15]}.
	/// </summary>
	public static JSONNode GetCurrentPlayerPosse() {
		List<CardInfo> cards = Character.GetOwnedCards();
		string result = "{\"current_player_posse\":[";
		foreach (CardInfo card in cards) {
			if (card == null) {
				continue;
			}
			CardType card_type = ArborCardManager.GetCardType(card.card_type_id);
			if (card_type == null) {
				continue;
			}
			if (!card_type.tags.Contains("units")) {
				continue;
			}
			string id = card_type.attributes["id"];
			if (id == null) {
				continue;
			}
			int unit_id = Int32.Parse(id, CultureInfo.InvariantCulture);
			//don't add the player to its own posse
			if (unit_id == Character.GetSelectedCharacterUnitID()) {
				continue;
			}
			result +=unit_id + ",";
		}

		// The prefix holds no comma, so a comma is present only if at least one id was appended;
		// only then is the trailing comma dropped, and with no ids the list stays [].
		if (result.Contains(",")) {
			result = result.Remove(result.Length - 1, 1);
		}
		result += "]}";
		return JSON.Parse(result);
	}

	public static string GetPlayerTowersKey(int char_id) {
		 return "char" +  char_id +  "-current-towers";
	}
	public static List<int> GetCurrentPlayerTowers() {
		List<int> towers = new List<int>();
		// Towers are the owned cards whose type carries the "towers" tag, parsed from the type's
		// "id" attribute.
		foreach (CardInfo card in GetOwnedCards()) {
			CardType card_type = ArborCardManager.GetCardType(card.card_type_id);
			if (card_type == null) {
				continue;
			}
			if (!card_type.tags.Contains("towers")) {
				continue;
			}

			int tower_id = Int32.Parse(card_type.attributes["id"], CultureInfo.InvariantCulture);
			towers.Add(tower_id);
		}
		return towers;
	}

	public static string GetOwnedCardsKey(int char_id) {
		 return "char" +  char_id +  "-owned-cards";
	}

	//the idea here is to set the char's owned cards to the passed data.
	//don't do it if a datum already exists
	private static void InitializeCardsForCharacterIfNecessary(int char_id) {
		string cards_key = GetOwnedCardsKey(char_id);
		//no need to re-acquire card data
		if (ArborPlayerPrefs.HasKey(cards_key)) {
			return;
		}
		
		// Because the key is absent at this point, this always starts from an empty owned_cards
		// array.
		string serial_data = ArborPlayerPrefs.GetString(cards_key, "{\"owned_cards\":[]}");
		JSONNode serial_as_json = JSON.Parse(serial_data);

		bool found_self = serial_data.Contains("unit_" + GetSelectedCharacterUnitID());
		
		JSONNode initial_data_owned_cards = JSON.Parse(GetCharacterData(char_id)["initial_data"]);

		// Every card in the character's initial_data JSON is appended before the result is written
		// back as a string.
		foreach(var card in initial_data_owned_cards["owned_cards"].AsArray) {
			JSONNode node = card.Value;
			serial_as_json["owned_cards"].AsArray.Add(node);
		}

		ArborPlayerPrefs.SetString(cards_key, serial_as_json.ToString());
	}

	public static List<CardInfo> GetOwnedCards() {
		// Owned cards come from the user manager for the selected character, not from the prefs
		// key built above.
		return ArborUserManager.GetCardsForCharacter(GetSelectedCharacterID());
	}

	public static string GetExpKeyForChar(int char_id) {
		return "char" +  char_id +  "-exp";
	}
	public static int GetExpForChar(int char_id) {
		string key = GetExpKeyForChar(char_id);
		if (!ArborPlayerPrefs.HasKey(key)) {
			return 0;
		}
		return ArborPlayerPrefs.GetInt(key);
	}
	public static int GetCurrentExp() {
		string key = GetExpKeyForChar(Character.GetSelectedCharacterID());
		if (!ArborPlayerPrefs.HasKey(key)) {
			return 0;
		}
		return ArborPlayerPrefs.GetInt(key);
	}
	public static int GetCurrentNeededExp() {
		string key = GetExpKeyForChar(Character.GetSelectedCharacterID());
		if (!ArborPlayerPrefs.HasKey(key)) {
			// With no experience saved yet, the needed, extra and level getters below all report
			// 1.
			return 1;
		}
		// This is the experience still needed to clear the current level, computed from the stored
		// total by GetLevelForExp.
		return GetLevelForExp(ArborPlayerPrefs.GetInt(key)).required_additional_exp_for_next_levelup;
	}
	public static int GetCurrentExtraExp() {
		string key = GetExpKeyForChar(Character.GetSelectedCharacterID());
		if (!ArborPlayerPrefs.HasKey(key)) {
			return 1;
		}
		return GetLevelForExp(ArborPlayerPrefs.GetInt(key)).remaining_exp;
	}
	public static int GetCurrentLevel() {
		string key = GetExpKeyForChar(Character.GetSelectedCharacterID());
		if (!ArborPlayerPrefs.HasKey(key)) {
			return 1;
		}
		return GetLevelForExp(ArborPlayerPrefs.GetInt(key)).lvl;
	}
	public static int GetCurrentRank() {
		EntityInfo entity = Unit.GetEntityForPlayer();
		if (entity == null) {
			return 1;
		}
		
		// Rank is read from the live player entity; with no entity the result is 1.
		return entity.GetDatumInt("rank");
	}
	public static void ClearDataForCharacter(int char_id) {
		string key = GetExpKeyForChar(char_id);
		// This deletes the given character's experience and the shared lives key, so the next
		// GetLives call restores the default of 2.
		ArborPlayerPrefs.DeleteKey(GetExpKeyForChar(char_id));
		ArborPlayerPrefs.DeleteKey(Character.GetLivesKey());
	}

	private static void _OnGameOver(EventDidGameOver e) {
		Character.SetLives(2);
	}

	private static void _OnEnemyKO(EventKO e) {
		// Experience and drops come only from units outside the "player" team.
		if (e.team_name == "player") {
			return;
		}
		string raw_exp = Unit.GetDatumForUnitType(e.unit_type_id, "exp");
		int exp_to_award = 0;
		// A missing or unparsable "exp" datum leaves exp_to_award at 0, so the kill adds nothing.
		Int32.TryParse(raw_exp,
			         System.Globalization.NumberStyles.Any,
			         CultureInfo.InvariantCulture,
			       out exp_to_award
		);
		string exp_key = Character.GetExpKeyForChar(Character.GetSelectedCharacterID());
		if (!ArborPlayerPrefs.HasKey(exp_key)) {
			ArborPlayerPrefs.SetInt(exp_key, 0);
		}
		int cur_exp = ArborPlayerPrefs.GetInt(exp_key);
		cur_exp += exp_to_award;
		ArborPlayerPrefs.SetInt(exp_key, cur_exp);
		
		//spawn coins, etc
		if (GameplayManager.GetCurrentGameplayConfig().should_items_spawn_from_defeated_units) {
			// The entity's "cur" datum sets both the rounded amount of the dropped item and how
			// many crafting-part rolls follow.
			float units_to_drop = e.entity.GetDatumFloat("cur");
			GameObject drop = Item.Create(7,
				Mathf.RoundToInt(e.entity.GetView().transform.position.x),
				Mathf.RoundToInt(e.entity.GetView().transform.position.z),
				Mathf.RoundToInt(units_to_drop),
				"");

			Rigidbody rb = drop.GetComponent<Rigidbody>();
			var is_item = drop.GetComponent<IsItem>();
			is_item.SetShouldFade();

			//add knockback, also probably purely cosmetic
			if (Unit.GetEntityForPlayer() != null) {
				// The drop is pushed from the KO'd unit toward the player with random jitter, then
				// given a fixed upward component of 1.5 before being scaled to speed 1.5.
				Vector3 dir = (Unit.GetPlayerUnitPosition() - e.entity.GetView().transform.position).normalized + UnityEngine.Random.onUnitSphere * 0.5f;
				dir = new Vector3(dir.x, 1.5f, dir.z);
				Vector3 forced_direction = dir.normalized * 1.5f;
				rb.velocity = forced_direction;
				rb.drag = 1.5f;
			}

			//overkill
			float max_hp = e.entity.GetDatumFloat("max_hp");
			bool did_spawn_overkill_bonus = false;
			// Overkill needs a hit of at least 75% of max HP on a unit with more than 20 max HP;
			// with max_hp 40, a 30-damage hit qualifies.
			if (e.damage_dealt >= max_hp * 0.75f && max_hp > 20f) {
				DebugMiniText.Create(e.location,
					          "overkill",
					          new Color(1f, 0f, 1f),
					          new Color(1f, 0f, 1f),
					          0.5f,
					          40f);

				// Overkill doubles the number of rolls, and the did_spawn_overkill_bonus flag
				// makes every roll spawn a part.
				units_to_drop *= 2f;
				did_spawn_overkill_bonus = true;
			}
			
			// The loop compares against a float, so 2.5 runs three times; without overkill each
			// roll spawns a part about a quarter of the time.
			for (int i = 0; i < units_to_drop; i++) {
				if (UnityEngine.Random.Range(0f, 1f) > 0.75f || did_spawn_overkill_bonus) {
					GameObject crafting_part = CraftingItem.SpawnCraftingItem(
						                           Mathf.RoundToInt(e.entity.GetView().transform.position.x),
						                           Mathf.RoundToInt(e.entity.GetView().transform.position.z));

					// A null spawn skips this roll only, so the remaining rolls still run.
					if (crafting_part == null) {
						continue;
					}
					Rigidbody rb_part = crafting_part.GetComponent<Rigidbody>();
					var is_crafting_item = crafting_part.GetComponent<IsItem>();
					is_crafting_item.SetShouldFade();
					//purely cosmetic.
					if (Unit.GetEntityForPlayer() != null) {
						Vector3 dir_part = (Unit.GetPlayerUnitPosition() - e.entity.GetView().transform.position).normalized;
						dir_part = new Vector3(dir_part.x, 3.5f, dir_part.z);
						Vector3 forced_direction_part = UnityEngine.Random.onUnitSphere * 1f;
						rb_part.velocity = forced_direction_part;
						rb_part.drag = 1.5f;
					}

				}
			}
		}
	}

	/// <summary>
	/// Level n costs n^3 + 100 more experience, so level 1 costs 101, level 2 costs 108 and level 3
	/// costs 127. For 250 exp: 250-101=149, then 149-108=41, and 41 &lt; 127 stops at lvl 3 with
	/// remaining_exp 41.
	/// </summary>
	public static LevelStatus GetLevelForExp(int exp) {
		LevelStatus toreturn = new LevelStatus();
		toreturn.lvl = 1;
		toreturn.remaining_exp = 0;
		toreturn.total_exp = exp;
		while (true) {
			int height_lvl = 100;
			toreturn.required_additional_exp_for_next_levelup = (int)(Mathf.Pow(toreturn.lvl, 3) + height_lvl);
			if (exp < toreturn.required_additional_exp_for_next_levelup) { // level achieved!
				break;
			}
			exp -= toreturn.required_additional_exp_for_next_levelup;
			toreturn.lvl += 1;
		}
		toreturn.remaining_exp = exp;
		// This is simply the total plus the leftover; for 250 exp it gives 291.
		toreturn.total_required_exp_for_levelup = toreturn.total_exp + toreturn.remaining_exp;
		return toreturn;
	}

	//util function. the inverse of GetLevelForExp.
	public static int GetExpForLevel(int level) {
		int height_lvl = 100;
		int exp = 0;
		for (int i = 1; i < level; i++) {
			exp += (int)(Mathf.Pow(i, 3) + height_lvl);
		}
		return exp;
	}
}
