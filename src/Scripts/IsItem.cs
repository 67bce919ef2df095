/*
 * Drives a collectible pickup. After a short grace period, it can be collected either on trigger
 * contact with a team member that passes the team mask and name filters, or by homing toward a
 * nearby or visible player and being collected half a second later. Collection shows an icon
 * effect, adds the quantity to the collector's inventory under the item's "id" datum, and destroys
 * the object. Each gameplay tick also reapplies scale and sorting order, and fades the visuals
 * while enemies remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IsItem : MonoBehaviour
{
    bool was_collected = false;

    /// <summary>
    /// Counted down once per gameplay tick, not per second. Until it reaches zero, both contact and
    /// homing collection are ignored; for example, 15 ticks.
    /// </summary>
    int early_collection_countdown = 15;

    int base_sorting_order = 1000;
    float base_object_visuals_scale = 0.5f;

    int quantity = 1;

    bool should_fade;

    /// <summary>
    /// Matched as a substring, so a team is refused if its name appears anywhere inside this
    /// string; for example, the mask "enemy,neutral" blocks "enemy".
    /// </summary>
    string dont_collect_team_mask = "";
    /// <summary>
    /// An empty list lets an object with any name collect.
    /// </summary>
    List<string> allowed_collector_gameobject_names = new List<string>();

    /// <summary>
    /// Used directly as the alpha of the visuals, where 1 is fully opaque.
    /// </summary>
    float fade_timer = 1f;

    Rigidbody rb;

    SpriteRenderer object_sr;
    SpriteRenderer shadow_sr;
    SpriteRenderer circle_sr;
    SetSortingOrder quantity_text_sr;

    Color initial_circle_color;
    Color initial_shadow_color;
    Color initial_text_color;

    public void SetData(string s)
    {
        ArborDebug.Log("SETTING DATA =================== ITEM!!");
        string[] components = s.Trim().ToLowerInvariant().Split('?');

        if (components.Length > 1)
        {
            ArborDebug.Log("SETTING TEAM : " + components[1]);
        }
    }

    public void SetBaseSortingOrder(int order)
    {
        base_sorting_order = order;
    }

    /// <summary>
    /// The shadow is scaled here multiplicatively, and only if Awake has already found it. The
    /// object sprite picks up the new value on the next gameplay tick.
    /// </summary>
    public void SetBaseObjectVisualsScale(float s)
    {
        base_object_visuals_scale = s;
        if (shadow_sr != null)
        {
            shadow_sr.transform.localScale *= s;
        }
    }

    public int GetQuantity()
    {
        return quantity;
    }

    public void SetQuantity(int _quantity)
    {
        quantity = _quantity;
        // A quantity above 1 shows the circle and sets the text; 1 or less hides the circle.
        if (quantity > 1)
        {
            transform.FindDescendentWithName("quantity_circle").gameObject.SetActive(true);
            transform.FindDescendentWithName("quantity_text").GetComponent<TextMesh>().text = quantity.ToString();
            return;
        }

        transform.FindDescendentWithName("quantity_circle").gameObject.SetActive(false);
    }

    public void SetDontCollectTeamMask(string mask)
    {
        if (mask == null) { return; }

        dont_collect_team_mask = mask.ToLowerInvariant().Trim();
    }

    public void SetAllowedCollectorGameObjectNames(string gameobject_name)
    {
        allowed_collector_gameobject_names.Add(gameobject_name);
    }

    public void SetShouldFade()
    {
        should_fade = true;
    }

    void BecomeCollected(Transform collecting_t, Sprite s, EntityInfo collecting_data)
    {
        // Both the contact path and the delayed coroutine can reach this method, so the flag
        // prevents a second inventory change.
        if (was_collected) { return; }

        if (s != null)
        {
            ItemCollectionEffectIcon.Create(collecting_t, s);
        }
        else
        {
            ItemCollectionEffectIcon.Create(collecting_t, null);
        }

        Item.ChangeItemInInventory(collecting_data, GetComponent<HasData>().GetDatumInt("id"), quantity);

        was_collected = true;
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider collision)
    {
        if (early_collection_countdown > 0)
        {
            return;
        }

        HasTeam collider_team = collision.GetComponent<HasTeam>();

        if (collider_team == null)
        {
            return;
        }

        if (dont_collect_team_mask.Contains(collider_team.GetTeamName()))
        {
            return;
        }

        if ((allowed_collector_gameobject_names.Count > 0) && (!allowed_collector_gameobject_names.Contains(collision.gameObject.name)))
        {
            return;
        }

        // Items without a Rigidbody are never collected by contact; they can still be collected by
        // homing.
        if (rb == null)
        {
            return;
        }

        // A moving item bounces off: its velocity is reflected about the vector from the closest
        // bounds point to the item, then scaled by 0.75.
        if (rb.velocity.magnitude > 00)
        {
            Vector3 a = collision.ClosestPointOnBounds(transform.position);
            rb.velocity = Vector3.Reflect(rb.velocity,transform.position - a)*0.75f;
        }

        HasData data = collision.GetComponent<HasData>();
        // Only a collider that carries a valid entity collects the item; otherwise the item just
        // bounces.
        if ((data != null) && (data.GetEntity() != null) && (data.GetEntity().IsValid()))
        {
            EntityInfo collecting_data = data.GetEntity();
            BecomeCollected(collecting_data.GetView().transform, object_sr.sprite, collecting_data);

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Requires descendants named object, shadow, quantity_circle and quantity_text. Their initial
    /// colors are saved so that fading changes only alpha.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody>();

        object_sr = transform.FindDescendentWithName("object").GetComponent<SpriteRenderer>();
        shadow_sr = transform.FindDescendentWithName("shadow").GetComponent<SpriteRenderer>();
        circle_sr = transform.FindDescendentWithName("quantity_circle").GetComponent<SpriteRenderer>();
        quantity_text_sr = transform.FindDescendentWithName("quantity_text").GetComponent<SetSortingOrder>();

        initial_circle_color = circle_sr.color;
        initial_shadow_color = shadow_sr.color;
        initial_text_color = quantity_text_sr.GetComponent<TextMesh>().color;

        // The registration is undone in OnDestroy.
        ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
    }

    bool heading_to_player = false;

    void GameplayUpdate()
    {
        // A fixed step per tick, independent of frame time, so fading from 1 down to 0.25 takes 75
        // ticks.
        float delta_time = 0.01f;

        if (early_collection_countdown > 0) { early_collection_countdown--; }

        // The negative x scale mirrors the sprite horizontally.
        object_sr.transform.localScale = new Vector3(-base_object_visuals_scale, base_object_visuals_scale, 1f);
        object_sr.sortingOrder = base_sorting_order;
        circle_sr.sortingOrder = object_sr.sortingOrder;
        quantity_text_sr.desired_sorting_order = circle_sr.sortingOrder;

        // With no player entity or view, homing and fading are skipped for this tick.
        if (Unit.GetEntityForPlayer() == null || Unit.GetEntityForPlayer().GetView() == null) { return; }
        Transform player_unit_transform = Unit.GetEntityForPlayer().GetView().transform;


        int number_of_enemies = HasTeam.GetTeamMembers("enemy").Count;

        if (early_collection_countdown <= 0)
        {
            // Homing starts if the player passes the visibility check (called with 0.15) within 3
            // units, or is within 0.95 units whatever the visibility.
            if ( (ArborAI.CheckForVisibility(transform.position, player_unit_transform.position, 0.15f) && Vector3.Distance(transform.position, player_unit_transform.position) < 3) || Vector3.Distance(transform.position, player_unit_transform.position) < 0.95f)
            {
                // The flag ensures that only one delayed collection coroutine is ever started.
                if (!heading_to_player)
                {
                    StartCoroutine(EmergencyCollectInSec(0.5f, player_unit_transform, Unit.GetEntityForPlayer()));
                    heading_to_player = true;
                }
            }
        }

        if (heading_to_player)
        {
            Vector3 delta_pos = (player_unit_transform.position - transform.position).normalized;
            // Moves 0.1 units per tick toward the player and keeps the item fully opaque while
            // homing.
            transform.position += delta_pos * 0.1f;
            fade_timer = 1f;
        }
        else if (should_fade)
        {
            // Fading stops at an alpha of 0.25 and only proceeds while enemies exist.
            if (fade_timer > 0.25f)
            {
                if (number_of_enemies > 0)
                {
                    fade_timer -= delta_time;
                }
            }
        }

        // Once no enemies remain, alpha climbs back toward 1 at the same rate.
        if (number_of_enemies <= 0)
        {
            if (fade_timer < 1f)
            {
                fade_timer += delta_time;
            }
        }
        object_sr.color = new Color(1f, 1f, 1f, fade_timer);
        // The shadow's alpha is kept at half the item's.
        shadow_sr.color = new Color(initial_shadow_color.r, initial_shadow_color.g, initial_shadow_color.b, fade_timer * 0.5f);
        circle_sr.color = new Color(initial_circle_color.r, initial_circle_color.g, initial_circle_color.b, fade_timer);
        quantity_text_sr.GetComponent<TextMesh>().color = new Color(initial_text_color.r, initial_text_color.g, initial_text_color.b, fade_timer);
    }

    /// <summary>
    /// Collects after the delay even if the item has not reached the player, using the transform
    /// and entity captured when homing began.
    /// </summary>
    IEnumerator EmergencyCollectInSec(float sec, Transform collecting_t, EntityInfo collecting_data)
    {
        yield return new WaitForSeconds(sec);
        BecomeCollected(collecting_t, object_sr.sprite, collecting_data);
    }

    void OnDestroy()
    {
        ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
    }
}
