/*
 * Drives a projectile from spawn to removal. It grows in from zero scale and flies until its
 * damage component reports a hit or it passes its distance limit. It then reflects at quarter
 * speed, fades out and destroys itself. The damage callback, the trigger events and the per-tick
 * gameplay update registered with ArborTimeManager share the hit flag, sprite alpha and start
 * position. Collision listeners registered from outside run before the disposal step.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void ProjectileCallback(IsProjectile proj);

public class IsProjectile : MonoBehaviour
{
    SpriteRenderer sr;
    Rigidbody rb;
    IsDamaging dam;

    /// <summary>
    /// Holds the solid colliders touched since spawn. Once it empties, outside_solid_objects turns
    /// true and later solid contacts are no longer recorded.
    /// </summary>
    HashSet<Collider> colliding_solid_objects = new HashSet<Collider>();
    bool hit_something;

    bool outside_solid_objects;

    float limit_distance = float.MaxValue;
    HasData data;

    Vector3 initial_position;

    ProjectileCallback on_collision;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody>();
        dam = GetComponent<IsDamaging>();

        data = GetComponent<HasData>();

        // Starts invisible; GameplayUpdate lerps the scale 20% toward one each tick, giving 0,
        // 0.2, 0.36, 0.488 and so on.
        transform.localScale = Vector3.zero;

        if (dam != null)
        {
            dam.RegisterDidDamageCallback(_HitSomething);
        }

        ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
    }

    void Start()
    {
        initial_position = transform.position;

        // Uses a default range of 10 XZ units unless the data entry holds a non-empty value.
        limit_distance = 10;
        if (data.GetDatumString("limit_distance") != "")
        {
            limit_distance = data.GetDatumFloat("limit_distance");
        }
    }

    public void RegisterOnCollisionCallback(ProjectileCallback callback)
    {
        on_collision += callback;
    }

    void _HitSomething(Vector3 normal_of_collision)
    {
        if (on_collision !=  null)
        {
            on_collision(this);
        }
        _Dispose(normal_of_collision);
    }

    void _Dispose(Vector3 normal_of_collision)
    {
        hit_something = true;
        // Unregistering keeps later damage events from rerunning the listeners and the disposal.
        if (dam != null) dam.UnregisterDidDamageCallback(_HitSomething);

        sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, sr.color.a * 0.5f);
        GetComponent<Collider>().enabled = false;

        if (rb != null)
        {
            if (normal_of_collision != Vector3.zero)
            {
                // Bounces off the surface: velocity (4,0,0) against normal (-1,0,0) becomes
                // (-4,0,0), then (-1,0,0) after the 0.25 factor. A zero normal, as passed by the
                // range check, skips this.
                Vector3 reflected_speed = Vector3.Reflect(rb.velocity, normal_of_collision.normalized);
                rb.velocity = reflected_speed * 0.25f;
            }

            rb.useGravity = false;
        }
    }

    void GameplayUpdate()
    {
        if (ArborMath.DistanceXZ(initial_position, transform.position) > limit_distance)
        {
            _Dispose(Vector3.zero);
        }

        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 0.2f);

        if (hit_something)
        {
            // Alpha is halved at disposal and then drops by the tick's delta time. From 0.5 at 0.1
            // per tick it reaches zero in five ticks.
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, sr.color.a - ArborTimeManager.GetDeltaArborTime());

            if (sr.color.a <= 0)
            {
                Destroy(gameObject);
                return;
            }
        }

        if (ArborMath.DistanceXZ(transform.position,initial_position) > 100)
        {
            Destroy(gameObject);
            return;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<IsSolid>())
        {
            if (!outside_solid_objects)
            {
                colliding_solid_objects.Add(other);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (colliding_solid_objects.Contains(other))
        {
            colliding_solid_objects.Remove(other);

            if (colliding_solid_objects.Count <= 0)
            {
                outside_solid_objects = true;
            }
        }
    }

    void OnDestroy()
    {
        ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
    }
}
