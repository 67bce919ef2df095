/*
 * Defines the base for effects written in C#, which a Buff component drives: OnStart once in Init,
 * OnUpdate on each gameplay tick, OnEnd when it is destroyed, with the component removed once
 * Finish has set the flag. The three kinds here apply child buffs to entities near an area, add a
 * fixed amount to a stat at a set interval, or multiply a stat's read value for a set time. Clone
 * lets one template be attached to many entities.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;

public abstract class CSharpBuff{
	public EntityInfo target;

	bool is_finished;

	public abstract void OnStart();
	public abstract void OnUpdate();
	public abstract void OnEnd();
	public abstract string GetName();
	public abstract string GetDescription();

	public bool IsFinished() { return is_finished; }
	public void Finish() { is_finished = true; }
	public void Reset() { is_finished = false; }
	/// <summary>
	/// MemberwiseClone is shallow: value fields are copied, but lists and sets are shared between
	/// clones.
	/// </summary>
	public CSharpBuff Clone() { return (CSharpBuff)MemberwiseClone(); }
}

public class BuffApplyBuffsInRadius : CSharpBuff {

	List<CSharpBuff> child_buffs_to_run = new List<CSharpBuff>();

	public BuffApplyBuffsInRadius(List<CSharpBuff> _child_buffs, float _radius) {
		child_buffs_to_run = _child_buffs;
		radius = _radius;
	}

	public override string GetDescription() {
		return "Applying " + child_buffs_to_run.Count + " buffs in radius of " + radius + ".";
	}

	public override string GetName() {
		return "ApplyBuffInRadius";
	}

	public override void OnStart() {

	}

	float radius = 4.0f;

	/// <summary>
	/// Each entity gets the child buffs once for the area's lifetime; leaving and re-entering does
	/// not apply them again.
	/// </summary>
	HashSet<EntityInfo> victim_entities = new HashSet<EntityInfo>();

	public override void OnUpdate() {
		if(target == null || target.GetView() == null) {
			Finish();
			return;
		}

		foreach(EntityInfo e in EntityInfo.GetAllEntities()) {
			if(e == target) continue;
			if(victim_entities.Contains(e)) continue;
			if(e == null || e.GetView() == null) continue;

			// Height is ignored: a target at (0,0,0) and an entity at (3,5,4) are 5 apart, so they
			// are inside a radius of 5.
			float d = ArborMath.DistanceXZ(target.GetView().transform.position, e.GetView().transform.position);
			if(d > radius) continue;

			foreach(CSharpBuff csb in child_buffs_to_run) {
				// Each entity gets its own clone, so value fields such as last_tick are not
				// shared.
				Buff.CreateBuffOnEntity(e, csb.Clone());
			}

			victim_entities.Add(e);
		}
	}

	public override void OnEnd() {
		
	}
}

public class BuffChangeStatOverTime : CSharpBuff {

	string stat_name;
	float delta_per_tick;
	float seconds_per_tick;
	float last_tick;

	public BuffChangeStatOverTime(string _stat_name, float _delta_per_tick, float _seconds_per_tick = 1.0f) {
		// A zero delta only logs and marks the buff finished; the stat fields stay unset.
		if(_delta_per_tick == 0.0f) {
			ArborDebug.LogError("[BuffChangeStatOverTime] Specified pointless delta per tick (" + _stat_name + ")");
			Finish();
			return;
		}
		this.stat_name = _stat_name;
		this.delta_per_tick = _delta_per_tick;
		this.seconds_per_tick = _seconds_per_tick;
	}

	public override string GetDescription() {
		string desc = "Decrease";
		if(delta_per_tick > 0.0f) desc = "Increase";

		// Shows the per-second rate: a delta of -2 every 0.5 s reads "Decrease stat by -4/sec.".
		desc = desc + " " + stat_name + " by " + (this.delta_per_tick / this.seconds_per_tick) + "/sec.";

		return desc;
	}

	public override string GetName() {
		string n = this.stat_name;
		if(delta_per_tick > 0.0f) n = n + " Growth";
		else n = n + " Leak";
		return n;
	}

	public override void OnEnd() {
		
	}

	public override void OnStart() {
		if(target == null || !target.HasDatum(this.stat_name)) Finish();
	}
	public override void OnUpdate() {

		// last_tick starts at 0, so the first tick fires as soon as game time reaches
		// seconds_per_tick. Resetting it to the current time, not adding the period, pushes later
		// ticks back by any update lag.
		if(this.last_tick + seconds_per_tick <= ArborTimeManager.GetTime()) {
			float val = this.target.GetDatumFloat(this.stat_name);
			this.target.SetDatum(this.stat_name, val + this.delta_per_tick);
			last_tick = ArborTimeManager.GetTime();
		}
	}
}


public class BuffChangeStatByFactor : CSharpBuff {
	string stat_name;
	float factor = 1.0f;
	float duration_sec = 5.0f;

	public BuffChangeStatByFactor(string _stat_name, float _factor, float _duration_sec) {
		this.stat_name = _stat_name;
		this.factor = _factor;
		this.duration_sec = _duration_sec;

		// A factor of 1 or a zero duration would change nothing, so the buff is logged and
		// finished.
		if(this.factor == 1.0f || this.duration_sec == 0.0f) {
			ArborDebug.LogError("[BuffChangeStatByFactor] Factor of [" + factor + "] for stat [" + _stat_name + "] and duration_sec [" + duration_sec + "] is pointless.");
			Finish();
			return;
		}
	}

	public override string GetDescription() {
		return stat_name + "x" + factor;
	}

	public override string GetName() {
		return stat_name + "x" + factor;
	}

	public override void OnEnd() {
		
	}

	public override void OnStart() {
		if(target == null || !target.HasDatum(this.stat_name)) Finish();

		ArborCoroutine.ArborStartCoroutine(ManageInterrupt());
	}

	/// <summary>
	/// The multiplier lasts duration_sec of gameplay time; after it is unregistered, Finish lets
	/// the Buff component destroy itself on its next tick.
	/// </summary>
	IEnumerator ManageInterrupt() {
		target.RegisterGetValueInterrupt(this.stat_name, new DelegateStringStringParam(interrupt));
		yield return ArborCoroutine.WaitForArborSeconds(this.duration_sec);
		target.UnregisterGetValueInterrupt(this.stat_name, new DelegateStringStringParam(interrupt));
		Finish();
	}

	/// <summary>
	/// Multiplies each read value: "10" with a factor of 1.5 returns "15". float.Parse throws on a
	/// value that is not a number.
	/// </summary>
	string interrupt(string new_val) {
		float f = 0.0f;
		f = float.Parse(new_val, CultureInfo.InvariantCulture);
		return (f * this.factor).ToString(CultureInfo.InvariantCulture);
	}

	public override void OnUpdate() {

	}
}
