// The prefabs of units in combat: towers, projectiles, melee damage boxes and knocked-out units.
using UnityEngine;

namespace Host
{
	public static partial class Game
	{
		static void BuildCombatPrefabs()
		{
			// PB:tower: data, team, brain and tower marker; `visuals/char_anchor/character` drawn by UnitCharacterVisuals; a `shadow`.
			GameObject tower = NewPrefab("tower", typeof(HasData), typeof(HasTeam), typeof(HasBrain), typeof(IsTower));
			Child(Child(Child(tower, "visuals"), "char_anchor"), "character", typeof(SpriteRenderer), typeof(UnitCharacterVisuals));
			Child(tower, "shadow", typeof(SpriteRenderer));
			bank_prefabs.Add(("tower", tower));

			// PB:projectile: a damaging trigger that flies by its ArborRigidbody's velocity.
			GameObject projectile = NewPrefab("projectile", typeof(HasLooseTeamAffiliation), typeof(HasData), typeof(SpriteRenderer), typeof(Rigidbody), typeof(BoxCollider));
			projectile.GetComponent<Rigidbody>().useGravity = false;
			projectile.GetComponent<BoxCollider>().isTrigger = true;
			projectile.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
			projectile.AddComponent<ArborRigidbody>();
			projectile.AddComponent<IsDamaging>();
			projectile.AddComponent<IsProjectile>();
			bank_prefabs.Add(("projectile", projectile));

			// PB:damage_box: a melee hit, a short-lived damaging trigger.
			GameObject damage_box = NewPrefab("damage_box", typeof(HasLooseTeamAffiliation), typeof(BoxCollider), typeof(IsDamaging));
			damage_box.GetComponent<BoxCollider>().isTrigger = true;
			damage_box.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
			bank_prefabs.Add(("damage_box", damage_box));

			// PB:unit_ko: the flung sprite of a knocked-out unit.
			GameObject unit_ko = NewPrefab("unit_ko", typeof(UnitKO));
			Child(unit_ko, "visuals", typeof(SpriteRenderer), typeof(ShouldBillboard));
			bank_prefabs.Add(("unit_ko", unit_ko));
		}
	}
}
