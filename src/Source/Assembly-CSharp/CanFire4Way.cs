/*
 * Attack that fires four projectiles per shot through CanFire.Fire, aimed one unit away along +X,
 * −Z, −X and +Z from its own position. The target only gates firing and does not set the
 * direction. The gameplay tick repeats the shot once the "cld" cooldown in seconds, counted at 60
 * frames per second, has passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanFire4Way : AttackComponent {
	int frame_of_previous_shot;
	HasData hd;
	HasTeam team;
	string projectile_id;

	void Awake() {
		frame_of_previous_shot = ArborTimeManager.GetFrame();
		hd = GetComponent<HasData>();
		ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
		team = GetComponent<HasTeam>();
		projectile_id = hd.GetDatumString("projectile_id");
	}


	public void RequestAttack(ArborTarget _target) {
		// The list is rebuilt around the given target on each call, so it holds exactly one entry
		// here, even when that entry is null.
		targets = new List<ArborTarget>() { _target };

		if(targets == null || targets.Count <= 0) return;
		should_stop = false;
		List<Vector3> directions = new List<Vector3>();
		directions.Add(transform.position + Vector3.right);
		directions.Add(transform.position + Vector3.back);
		directions.Add(transform.position + Vector3.left);
		directions.Add(transform.position + Vector3.forward);
		foreach(Vector3 vec3 in directions) {
			CanFire.Fire(transform.position, vec3, projectile_id, team.GetTeamName(), this.gameObject.name, hd.GetData());
		}
	}

	void GameplayUpdate() {
		if(this.ShouldStop()) return;
		if(targets == null || targets.Count <= 0 || targets[0] == null) return;

		float cooldown_sec = hd.GetDatumFloat("cld");
		if(ArborTimeManager.GetFrame() - frame_of_previous_shot > (cooldown_sec * 60.0f)) {
			RequestAttack(targets[0]);
			frame_of_previous_shot = ArborTimeManager.GetFrame();
		}

	}

	void OnDestroy() {
		ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
	}
}
