/*
 * Gives a unit a ranged attack whose projectiles leave a damaging area buff where they land. Awake
 * caches the team, data and character sprite, reads projectile_id, and hooks GameplayUpdate into
 * the gameplay tick; OnDestroy removes that hook. Each tick, GameplayUpdate checks the inherited
 * target list and stop flag. When more frames than cld seconds at 60 frames per second have passed
 * since the last volley, it calls RequestAttack(null), which refires at the stored targets. The
 * static Fire builds and launches each projectile, and the instance Fire supplies the spawn point,
 * the sender data and the collision callback that creates the buff.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CanFireBuffArea : AttackComponent
{
    private HasData hd;
    private HasTeam team;
    private SpriteRenderer sr;
    /// <summary>
    /// Frame of the last volley. Awake sets it to the current frame, so the first automatic shot
    /// waits a full cooldown.
    /// </summary>
    private int frame_of_previous_shot;
    private string projectile_id;
    
    private void Awake()
    {
        frame_of_previous_shot = ArborTimeManager.GetFrame();

        team = GetComponent<HasTeam>();
        hd = GetComponent<HasData>();
        sr = transform.FindDescendentWithName("character").GetComponent<SpriteRenderer>();
        projectile_id = hd.GetDatumString("projectile_id");

        Transform character_t = transform.FindDescendentWithName("character");
        int unit_type_id = GetComponent<HasData>().GetDatumInt("id");

        ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
    }

    public void RequestAttack(ArborTarget target)
    {
        // A non-null target replaces the whole target list; null keeps the current list so the
        // tick loop can refire at it.
        if (target != null)
        {
            targets.Clear();
            targets.Add(target);
        }

        if (this.targets == null || this.targets.Count <= 0)
        {
            return;
        }

        foreach (var intercept_component in GetComponents<InterceptCanFire>())
        {
            // Each InterceptCanFire component may swap the list, in GetComponents order, and each
            // one sees the previous component's result.
            this.targets = intercept_component.InterceptTargets(this.targets);
        }

        should_stop = false;

        foreach (var target_ in this.targets)
        {
            if (target_ != null && target_.GetPosition() != null)
            {
                Fire(target_.GetPosition().position);
            }
        }

        // The cooldown restarts here even when every target lacked a position and nothing was
        // fired.
        frame_of_previous_shot = ArborTimeManager.GetFrame();
    }

    private void Fire(Vector3 target_pos)
    {
        // Spawns at the sprite's centre raised by its half height, which is the top edge of its
        // bounds.
        Fire(sr.transform.position + Vector3.up * (sr.bounds.extents.y),
                    target_pos,
                    projectile_id,
                    team.GetTeamName(),
                    this.gameObject.name,
                    hd.GetData(),
                    _OnProjectileCollision);
    }

    private void _OnProjectileCollision(IsProjectile projectile)
    {
        // Each impact creates an area buff at the projectile's position carrying one hp change
        // over time of -10; the other arguments (1 and 2f) are passed as given.
        Buff.CreateAreaBuff(projectile.transform.position, new List<CSharpBuff>() { new BuffChangeStatOverTime("hp", -10, 1) }, 2f);
    }

    public static void Fire(Vector3 spawn_position, Vector3 target_position,
                                            string projectile_id, string team_name,
                                            string gameobject_name, Dictionary<string, string> sender_data,
                                            ProjectileCallback projectile_collision_callback = null)
    {
        Sprite projectile_sprite = ArborConfig.DBSprite(projectile_id, "db_projectile_aesthetics");

        GameObject new_projectile = GameObject.Instantiate(PrefabBank.GetPrefab("projectile"));
        new_projectile.name = "projectile";
        new_projectile.transform.SetParent(TDUtilities.GetGameplayContainerTransform());
        new_projectile.transform.position = spawn_position;
        new_projectile.GetComponent<HasLooseTeamAffiliation>().SetTeam(team_name, gameobject_name);
        new_projectile.GetComponent<HasData>().SetDataBatch(sender_data);
        if (projectile_sprite != null)
        {
            new_projectile.GetComponent<SpriteRenderer>().sprite = projectile_sprite;
        }

        if (projectile_collision_callback != null)
        {
            new_projectile.GetComponent<IsProjectile>().RegisterOnCollisionCallback(projectile_collision_callback);
        }



        // Speed is psd distance per second spread over 60 ticks. With no psd it is 1, giving 1/60
        // per tick, and psd 6 gives 0.1 per tick. A psd that isn't a number makes float.Parse
        // throw.
        float projectile_speed_distance_per_second = 1;
        if (sender_data.ContainsKey("psd"))
        {
            projectile_speed_distance_per_second = float.Parse(sender_data["psd"], CultureInfo.InvariantCulture);
        }
        Vector3 new_velocity = (target_position - spawn_position).normalized * (projectile_speed_distance_per_second / 60f);

        // Publishes the launch velocity under the shooter's name before the projectile receives
        // it.
        ArborEventBus.Publish(new EventBumpDirectionDesired(new_velocity, gameobject_name));
        new_projectile.GetComponent<ArborRigidbody>().velocity = new_velocity;
        // Points the projectile's local x axis along the flight direction so the sprite faces its
        // target.
        new_projectile.transform.right = (target_position - spawn_position).normalized;
    }

    private void GameplayUpdate()
    {
        if (this.targets == null || this.targets.Count <= 0)
        {
            return;
        }

        if (ShouldStop())
        {
            return;
        }

        float fire_rate_sec = hd.GetDatumFloat("cld");
        // Example: cld 0.5 gives 30 frames, so the next volley fires once 31 frames have passed.
        if (ArborTimeManager.GetFrame() - frame_of_previous_shot > fire_rate_sec * 60f)
        {            
            RequestAttack(null);  // Attack a nearby ArborTarget if found.
        }
    }

    private void OnDestroy()
    {
        ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
    }
}
