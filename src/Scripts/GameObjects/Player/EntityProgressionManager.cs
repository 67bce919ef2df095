/*
 * Keeps one persistent instance that listens on the event bus, gives every created entity a
 * persisted "rank" datum that defaults to 1, and recomputes rank-scaled stats when that rank
 * changes. A rank-up request is charged 5 of item 14 per current rank. It then raises the rank by
 * one and publishes a rank-up event, which can show an account prompt past rank 2. Each stat value
 * comes from that stat's Lua equation, run with n set to the rank and base set to the unit or
 * tower base value.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class EntityProgressionManager : MonoBehaviour {	
	
	static EntityProgressionManager instance;
	
	void Awake() {
		// A second copy destroys itself, so the bus subscriptions below are made only once.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
		}
		else {
			instance = this;

			ArborGameObject.DontDestroyOnLoad(gameObject);
			ArborEventBus.Subscribe<EventRankUpIntention>(_OnEventRankUpIntention);
			ArborEventBus.Subscribe<EventEntityCreated>(_OnEventEntityCreated);
			ArborEventBus.Subscribe<EventEntityDestroyed>(_OnEventEntityDestroyed);
			ArborEventBus.Subscribe<EventDidRankUp>(_OnEventDidRankUp);
		}
	}
	
	void _OnEventEntityCreated(EventEntityCreated e) {
		// The rank callback is hooked up here and removed in the destroyed handler, and the
		// refresh below fills in stats for the starting rank.
		e.entity_info.RegisterForDatumChangeCallback("rank", _OnRankChanged);
		if (!e.entity_info.HasDatum("rank")) {
			e.entity_info.SetDatum("rank", 1);
		}
		e.entity_info.SetPersistDatum("rank");

		RefreshProgressiveStats(e.entity_info);
	}
	
	void _OnEventEntityDestroyed(EventEntityDestroyed e) {
		e.entity_info.UnregisterForDatumChangeCallback("rank", _OnRankChanged);
	}

	void _OnRankChanged(string new_value, string old_value, string entity_key) {
		// Values arrive as strings, so setting the same rank again skips a needless stat refresh.
		if (new_value == old_value) {
			return;
		}
		EntityInfo entity = EntityInfo.GetInstance(entity_key);
		RefreshProgressiveStats(entity);
	}

	void _OnEventRankUpIntention(EventRankUpIntention e) {
		//need proof of work
		//convert to currency, 
		bool has_enough_coins = false;

		EntityInfo entity = EntityInfo.GetInstance(e.entity_key);
		int cur_rank = entity.GetDatumInt("rank");
		int num_coins = Item.GetItemCount(14);
		// Cost grows linearly with rank: at rank 3 the cost is 15, and holding exactly 15 still
		// passes because 15 - 15 >= 0.
		int coins_to_pay = Mathf.RoundToInt(5 * cur_rank);
		if (num_coins - coins_to_pay >= 0) {
			has_enough_coins = true;
		}
		else {
			has_enough_coins = false;
		}
		
		if (!has_enough_coins) {
			ArborUIManager.SimpleNotification("Not enough recourses!", "rank-up fail", true);
			return;
		}

		if (e.entity_key != null && e.entity_key != "") {
			if (EntityInfo.DoesEntityExist(e.entity_key)) {
				RankUpEntity(EntityInfo.GetInstance(e.entity_key));
			}

			// The cost is taken from the player's entity inventory, whichever entity was ranked.
			Item.ChangeItemInInventory(Unit.GetEntityForPlayer(), 14, -coins_to_pay);
		}
	}

	const string _prog_stat_lua_datum = "progression_equation_lua";
	//this function is a bit more sophisticated. what it does is it gathers ALL stats
	//that have progression equations associated with them
	void RefreshProgressiveStats(EntityInfo entity) {
		List<string> stats_with_progression = new List<string>();
		foreach (string stat_id in Stat.GetAllStats()) {
			if (!entity.HasDatum(stat_id)) {
				continue;
			}
			string equation_lua = Stat.GetDatumForStat(stat_id, _prog_stat_lua_datum);
			// Only stats with an equation text containing "return" count as progressive; the rest
			// keep their value.
			if (equation_lua == null || !equation_lua.Contains("return")) {
				continue;
			}

			stats_with_progression.Add(stat_id);
		}

		foreach (string stat_id in stats_with_progression) {
			bool has_base = true;
			MoonSharp.Interpreter.DynValue ret = ArborLuaManager.ExecuteLuaScript(Stat.GetDatumForStat(stat_id, _prog_stat_lua_datum),
				"stat_progression_" + stat_id,
				(script) => {
					// The rank is exposed to the equation as the float global n.
					script.Globals["n"] = (object)entity.GetDatumFloat("rank");
					if (!entity.HasDatum("is_tower")) {
						string datum_val = Unit.GetDatumForUnitType(entity.GetDatumInt("id"), stat_id);
						// A unit type with no base value for this stat sets has_base to false, and
						// the loop then discards the script result.
						if (datum_val == null || datum_val == "") {
							//this is actually really noisy if the person isn't using a stat equation
							has_base = false;
							return;
						}
						script.Globals["base"] = (object)float.Parse(datum_val, CultureInfo.InvariantCulture);
					}
					if (entity.HasDatum("is_tower")) {
						script.Globals["base"] = (object)float.Parse(Tower.GetTowerData(entity.GetDatumInt("id"))[stat_id], CultureInfo.InvariantCulture);
					}

				});
			
			if (!has_base) {
				continue;
			}
			float old_val = entity.GetDatumFloat(stat_id);
			// The Lua result's Number is written back as the stat's new value.
			entity.SetDatum(stat_id, (float)ret.Number);
		}		
	}
	
	void RankUpEntity(EntityInfo entity) {
		int new_rank = entity.GetDatumInt("rank") + 1;
		entity.SetDatum("rank", new_rank);
		ArborEventBus.Publish(new EventDidRankUp(entity.GetEntityKey(), new_rank));
	}

	void _OnEventDidRankUp(EventDidRankUp e) {
		if (e.new_rank > 2) {
			ArborUserManager.ShowAccountCreationPromptIfNecessary("Don't lose your progress!\n\nCreate an CalmeTec account for cloud saves, leaderboards, shopping, and more!");
		}
	}
}


public class EventDidRankUp {
	public string entity_id;
	public int new_rank;

	public EventDidRankUp(string _entity_id, int _new_rank) {
		entity_id = _entity_id;
		new_rank = _new_rank;
	}
}
