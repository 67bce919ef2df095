/*
 * Ranged attack that fires projectiles at its targets on a cooldown driven by the gameplay update
 * tick. RequestAttack replaces the target list when given a target, lets each InterceptCanFire
 * component rewrite the list in turn, fires at every target that has a position, and records the
 * frame. The static Fire spawns a projectile prefab, copies the shooter's team and data onto it,
 * and sends it toward the target. CanFire4Way also uses it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class CanFire : AttackComponent {
	HasData hd;
	HasTeam team;
	SpriteRenderer sr;
	int frame_of_previous_shot;
	string projectile_id;

	void Awake() {
		frame_of_previous_shot = ArborTimeManager.GetFrame();
		team = GetComponent<HasTeam>();
		hd = GetComponent<HasData>();
		sr = transform.FindDescendentWithName("character").GetComponent<SpriteRenderer>();
		projectile_id = hd.GetDatumString("projectile_id");
		ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
	}

	public void RequestAttack(ArborTarget target) {
		if(target != null) {
			targets.Clear();
			targets.Add(target);
		}

		// A null argument reuses the current targets, which is how the cooldown tick repeats the
		// attack.
		if(targets == null || targets.Count <= 0) return;

		foreach (InterceptCanFire comp in GetComponents<InterceptCanFire> ()) {
			targets = comp.InterceptTargets (targets);
		}

		should_stop = false;
		foreach(ArborTarget t in targets) {
			if(t != null && t.GetPosition() != null) this.Fire(t.GetPosition().position);
		}
		frame_of_previous_shot = ArborTimeManager.GetFrame();
	}

	void Fire(Vector3 target_pos) {
		// Projectiles spawn at the top of the character sprite's bounds, not at the object's
		// pivot.
		Fire(sr.transform.position + Vector3.up * sr.bounds.extents.y, target_pos, projectile_id, team.GetTeamName(), this.gameObject.name, hd.GetData());
	}

	public static void Fire(Vector3 spawn_position, Vector3 target_position, string projectile_id, string team_name, string gameobject_name, Dictionary<string, string> sender_data) {
		Sprite spr = ArborConfig.DBSprite(projectile_id, "db_projectile_aesthetics");

		GameObject projectile = MonoBehaviour.Instantiate(PrefabBank.GetPrefab("projectile"));
		projectile.name = "projectile";
		projectile.transform.SetParent(TDUtilities.GetGameplayContainerTransform());
		projectile.transform.position = spawn_position;
		projectile.GetComponent<HasLooseTeamAffiliation>().SetTeam(team_name, gameobject_name);

		projectile.GetComponent<HasData>().SetDataBatch(sender_data, false);

		if(spr != null) {
			projectile.GetComponent<SpriteRenderer>().sprite = spr;
		}

		float speed = 1.0f;
		if(sender_data.ContainsKey("psd")) speed = float.Parse(sender_data["psd"], CultureInfo.InvariantCulture);
			
		// Speed comes from the "psd" datum, or 1 if it is missing, and is divided by 60. For
		// example, psd 3 gives a velocity of length 0.05.
		Vector3 velocity = ((target_position - spawn_position).normalized) * (speed / 60.0f);

		ArborEventBus.Publish<EventBumpDirectionDesired>(new EventBumpDirectionDesired(velocity, gameobject_name));

		projectile.GetComponent<ArborRigidbody>().velocity = velocity;
		projectile.transform.right = (target_position - spawn_position).normalized;
	}

	void GameplayUpdate() {
		if(targets == null || targets.Count <= 0) return;
		if(ShouldStop()) return;

		float cooldown_sec = hd.GetDatumFloat("cld");
		// Cooldown seconds are turned into frames at 60 per second. With cld 0.5, the next shot
		// comes once more than 30 frames have passed.
		if(ArborTimeManager.GetFrame() - frame_of_previous_shot > (cooldown_sec * 60.0f)) {
			RequestAttack(null);
		}

	}

	void OnDestroy() {
		ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
	}
}
