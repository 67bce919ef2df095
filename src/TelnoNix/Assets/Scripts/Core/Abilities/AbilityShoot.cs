/*
 * Ability that asks the player to pick a grid cell, then fires a projectile from the player toward
 * it at height 0.5 and flashes a small yellow circle at the player. The projectile carries the
 * player's data with speed and damage replaced.
 */
using UnityEngine;

public class AbilityShoot : Ability
{
	float dmg;
	float projectile_speed;
	float hit_radius = 1.0f;

	public AbilityShoot(float _dmg, float _projectile_speed, float _hit_radius)
	{
		dmg = _dmg;
		projectile_speed = _projectile_speed;
		hit_radius = _hit_radius;

		// A zero damage, speed or radius marks the ability finished at construction.
		if (dmg == 0 || projectile_speed == 0 || hit_radius == 0)
		{
			finished = true;
			return;
		}
	}

	public override void OnStart()
	{
		TDSelectionManager.RequestPositionFromPlayer((p) => { OnPositionDecided(p); });
	}

	void OnPositionDecided(Vector2Int pos)
	{
		// Copying the dictionary lets the speed and damage keys be set for the projectile without
		// changing the player's own data.
		System.Collections.Generic.Dictionary<string, string> metadata = new System.Collections.Generic.Dictionary<string, string>(Unit.GetEntityForPlayer().GetData());
		Vector3 player_pos = Unit.GetPlayerUnitPosition();
		metadata["psd"] = projectile_speed.ToString();
		metadata["atk"] = dmg.ToString();
		// The picked cell's y becomes world z, because the grid position lies on the ground plane.
		CanFire.Fire(new Vector3(player_pos.x, 0.5f, player_pos.z), new Vector3(pos.x, 0.5f, pos.y), "2", "player", "", metadata);
		Color c = Color.yellow;
		c = new Color(c.r, c.g, c.b, 0.7f);
		VisibilityCircleManager.Create(new VisibilityScanRequest(new Vector3(player_pos.x, 0.4f, player_pos.z), 1.0f, c, 0.25f, 0.1f), "");
	}

	public override void OnEnd()
	{

	}

	public override void OnUpdate()
	{

	}

	public override string GetName()
	{
		return "Fire";
	}

	public override string GetDescription()
	{
		return "Fire a projectile";
	}

	public override Sprite GetIcon()
	{
		return ArborConfig.DBSprite("img_default_ability_icon", "db_img");
	}
}
