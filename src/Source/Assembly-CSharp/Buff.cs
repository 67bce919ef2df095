/*
 * Runs one timed or ongoing effect on an entity, either a Lua script taken from the "buffs" config
 * table or a CSharpBuff object, as a component on the entity's view object. Create builds a
 * config-driven buff, refusing a second copy of a non-stackable id and optionally starting a
 * countdown that destroys it, while CreateBuffOnEntity and CreateAreaBuff attach C# buffs. On each
 * gameplay tick the component calls the Lua Update or the C# OnUpdate, destroys itself once the C#
 * buff reports finished, and moves an icon sprite around the target. A static map from entity to
 * its live buffs is shared by every instance: Init adds to it, OnDestroy removes from it, and
 * Animate uses each buff's place in that list to space the icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;

public class Buff : MonoBehaviour {

	// ------------------------------
	// --------- CONFIG -------------
	// ------------------------------

	static bool _initialized = false;
	static Dictionary<string, Dictionary<string, string>> buff_config_data = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>
	/// Loads the table once, on first use; every entry point calls this, so callers need no setup
	/// order.
	/// </summary>
	static void InitializeConfig() {
		if (_initialized) return;
		buff_config_data = ArborConfig.ParseLargeDatabaseSTR("buffs", 100, 500);
		_initialized = true;
	}

	/// <summary>
	/// Logs and returns null when either the id or the datum is missing; Create treats null as "not
	/// stackable" and as a zero duration.
	/// </summary>
	public static string GetBuffDatum(string buff_id, string datum) {
		InitializeConfig();

		if (!buff_config_data.ContainsKey(buff_id)) {
			ArborDebug.LogError("[Buff.GetBuffDatum] buff id [" + buff_id + "] does not exist.");
			return null;
		}
		if (!buff_config_data[buff_id].ContainsKey(datum)) {
			ArborDebug.LogError("[Buff.GetBuffDatum] buff id [" + buff_id + "] does not have datum [" + datum + "].");
			return null;
		}
		return buff_config_data[buff_id][datum];
	}

	// ------------------------------
	// -------- OBJECT --------------
	// ------------------------------

	string mod_id = "";
	CSharpBuff csharp_buff;
	Dictionary<string, string> buff_data;
	MoonSharp.Interpreter.Script mod_script;
	EntityInfo target;
	GameObject buff_view;

	/// <summary>
	/// Registration happens in Awake, before any Init, and is undone in OnDestroy.
	/// </summary>
	void Awake() {
		ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
	}

	/// <summary>
	/// The buff joins the target's list before the id is checked, so after a false return only
	/// OnDestroy takes it out again.
	/// </summary>
	public bool Init(string m_id, EntityInfo data) {
		InitializeConfig();

		mod_id = m_id;
		target = data;

		if (!_target_buffs.ContainsKey(target)) _target_buffs[target] = new List<Buff>();
		_target_buffs[target].Add(this);

		if (!buff_config_data.ContainsKey(m_id)) {
			ArborDebug.LogError("[DataMod.Init] Buff config does not contain buff with ID [" + m_id + "]");
			return false;
		}

		buff_data = buff_config_data[m_id];

		mod_script = ArborLuaManager.GenerateLuaScript();

		// The chunk runs first so it can define the Start, Update and Exit globals; target is set
		// afterwards, so only those functions, not top-level chunk code, can see it.
		string lua_string = buff_data["lua"];
		mod_script.DoString(lua_string);
		mod_script.Globals["target"] = new HasDataLuaProxy(target);

		if (mod_script != null && mod_script != null && mod_script.Globals["Start"] != null) mod_script.Call(mod_script.Globals["Start"]);

		return true;
	}

	/// <summary>
	/// A second call on the same component returns false because csharp_buff is already set; target
	/// is assigned before OnStart so OnStart can check it.
	/// </summary>
	public bool Init(CSharpBuff buff, EntityInfo entity) {
		if (buff == null) return false;
		if (csharp_buff != null) return false; // already initialized!

		InitializeConfig();

		buff.target = entity;
		mod_id = buff.GetName();
		target = entity;
		csharp_buff = buff;
		csharp_buff.Reset();
		csharp_buff.OnStart();

		if (!_target_buffs.ContainsKey(target)) _target_buffs[target] = new List<Buff>();
		_target_buffs[target].Add(this);

		return true;
	}

	private void GameplayUpdate() {
		if (mod_script != null && mod_script.Globals["Update"] != null) mod_script.Call(mod_script.Globals["Update"]);
		if (csharp_buff != null){
			// If the view object carries HasData, its entity replaces the target before each
			// update.
			if(GetComponent<HasData>() != null) {
				csharp_buff.target = GetComponent<HasData>().GetEntity();
			}
			csharp_buff.OnUpdate();
		}

		// Animate still runs on this tick, because Unity only removes the component at the end of
		// the frame.
		if (csharp_buff != null && csharp_buff.IsFinished()) {
			Destroy(this);
		}

		Animate();
	}

	void Animate() {
		if(target.GetView() == null) return;

		if(buff_view == null) InitBuffView();

		// orbit the buff around whoever we are attached to
		float angle = ArborTimeManager.GetTime() * 3.0f;
		// Spaces the icons evenly: with 3 buffs, the one at index 1 is offset by 2π/3 ≈ 2.09 rad.
		// The orbit has radius 1 in X and 0.5 in Z.
		float angle_offset = _target_buffs[target].IndexOf(this) * ((Mathf.PI * 2.0f) / _target_buffs[target].Count);
		buff_view.transform.position = target.GetView().transform.position + new Vector3(Mathf.Cos(angle + angle_offset), 0, Mathf.Sin(angle + angle_offset) * 0.5f);
	}

	void InitBuffView() {
		buff_view = new GameObject();
		buff_view.name = "buff_view_" + target.GetView().gameObject.name;
		SpriteRenderer sr = buff_view.AddComponent<SpriteRenderer>();
		buff_view.AddComponent<SpriteDepthSorting>();
		buff_view.AddComponent<ShouldBillboard>();
		Sprite sprite = SpriteBank.GetSprite("default_error_image");
		// C# buffs never set buff_data, so they always show the error image at half alpha.
		if(buff_data != null && buff_data.ContainsKey("icon_url")) sprite = ArborConfig.GetSprite(buff_data["icon_url"], "buffs");
		sr.sprite = sprite;
		sr.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	}

	/// <summary>
	/// Exit and OnEnd run however the component is destroyed: finished, timed out or failed Init.
	/// </summary>
	void OnDestroy() {
		if (mod_script != null && mod_script.Globals["Exit"] != null) mod_script.Call(mod_script.Globals["Exit"]);
		if (csharp_buff != null) csharp_buff.OnEnd();
		ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
		_target_buffs[target].Remove(this);

		if(buff_view != null) {
			GameObject.Destroy(buff_view);
		}
	}

	static Dictionary<EntityInfo, List<Buff>> _target_buffs = new Dictionary<EntityInfo, List<Buff>>();

	public static Buff Create(EntityInfo data, string mod_id) {
		bool is_stackable = false;

		string stackable_string = GetBuffDatum(mod_id, "stackable");
		// Only a datum that reads "true" after trimming and lowercasing, such as " True ", makes
		// the buff stackable.
		if(stackable_string != null && stackable_string.Trim().ToLowerInvariant() == "true") is_stackable = true;

		if(!is_stackable) {
			foreach(Buff b in new HashSet<Buff>(data.GetView().GetComponents<Buff>())) {
				if(b.mod_id == mod_id) {
					return null; // cannot replicate this buff
				}
			}
		}

		Buff m = data.GetView().gameObject.AddComponent<Buff>();
		if (!m.Init(mod_id, data)) {
			Destroy(m);
		}

		float duration_sec = 0.0f;
		// A missing or unparsable duration leaves 0, so no countdown starts; "2.5" reads as 2.5 in
		// any locale.
		float.TryParse(GetBuffDatum(mod_id, "duration_sec"), NumberStyles.Any, CultureInfo.InvariantCulture, out duration_sec);

		if (duration_sec > 0.0f) {
			ArborCoroutine.ArborStartCoroutine(CountdownBuffLife(m, duration_sec));
		}

		return m;
	}

	/// <summary>
	/// Returns null for an empty list; otherwise it makes a new object with its own entity, scaled
	/// by radius in X and Z, and attaches an applier for the given buffs.
	/// </summary>
	public static Buff CreateAreaBuff(Vector3 position, List<CSharpBuff> buffs, float radius) {
		if(buffs == null || buffs.Count <= 0) return null;

		GameObject area_maker = new GameObject();
		area_maker.name = "buff_area";
		area_maker.transform.position = position;
		area_maker.transform.localScale = new Vector3(radius, 1.0f, radius);

		area_maker.AddComponent<HasData>();

		area_maker.GetComponent<HasData>().InitializeIfNecessary();

		// create an entity on it, and whenever entities enter my area, apply the buffs in question
		BuffApplyBuffsInRadius buff_children_applier = new BuffApplyBuffsInRadius(buffs, radius);
		return CreateBuffOnEntity(area_maker.GetComponent<HasData>().GetEntity(), buff_children_applier);
	}

	public static Buff CreateBuffOnEntity<T>(EntityInfo entity, T csharp_buff) where T:CSharpBuff {
		if(csharp_buff == null) return null;
		Buff m = entity.GetView().gameObject.AddComponent<Buff>();
		if (!m.Init(csharp_buff, entity)) {
			Destroy(m);
		}
		return m;
	}

	/// <summary>
	/// Waits in gameplay time; the null check skips a buff that Unity has already destroyed.
	/// </summary>
	static IEnumerator CountdownBuffLife(Buff time_limited_buff, float duration_sec) {
		yield return ArborCoroutine.ArborStartCoroutine(ArborCoroutine.WaitForArborSeconds(duration_sec));
		if(time_limited_buff != null) Destroy(time_limited_buff);
	}


}
