/*
 * Handles how a unit receives hits, shows them and dies. OnTriggerEnter is the entry point: a
 * collider with IsDamaging from another team deals atk plus a random bonus minus def, writes the
 * new hp, and starts hit pause, brief invincibility and a damage flash. The hp callback registered
 * in Start, _ReactToDamage, creates an hp view on the first loss and calls KO once hp reaches zero
 * or below. KO spawns the knockout effect, publishes EventKO, drops items and destroys the object.
 * Every gameplay tick, GameplayUpdate recomputes end_color from the hp fraction and runs
 * DoAnimation, a spring that eases the knocked-back visuals back to rest.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CanTakeDamage : MonoBehaviour, IRequiresAestheticData
{
    /// <summary>
    /// False during the short invincibility after a hit; OnTriggerEnter ignores every collider
    /// while it is false.
    /// </summary>
    private bool is_vulnerable = true;
    private SpriteRenderer sr;
    private int unit_id = -1;
    private UnitCharacterVisuals unit_visual_controller;
    private UnitNavigation nav;
    private Rigidbody rb;
    private CanPunch punch;
    private bool show_damage;
    private Sprite damage_sprite;
    private Sprite ko_sprite;
    private Sprite preko_sprite;
    private MaterialPropertyBlock mpb;
    private Color end_color = Color.grey;
    private EntityInfo my_data;
    private Transform visuals;
    private Vector3 most_recent_normal_of_collision = Vector3.zero;
    private Subscription<EventGameplayTick> sub_gameplay_update;
    /// <summary>
    /// Static, so it is shared by all units. It counts the hits each damaging component has landed,
    /// and a component stops hurting once its count reaches the attacker's ccc.
    /// </summary>
    private static Dictionary<IsDamaging, int> crowd_control_counters = new Dictionary<IsDamaging, int>();
    /// <summary>
    /// Set while DamagePause runs, including its trailing 0.15 s wait, so overlapping hit pauses
    /// are skipped.
    /// </summary>
    private bool damage_pausing = false;
    /// <summary>
    /// Velocity of the visual knockback offset; _Knockback adds to it and DoAnimation decays it.
    /// </summary>
    private Vector3 _knockback_velocity = Vector3.zero;

    private OrbStatView my_hp_view;

    public void SetNewAesthetics(Dictionary<string, string> aesthetic_text_data, string a = "")
    {
        EmbedSprite(aesthetic_text_data, "ko", ref ko_sprite);
        EmbedSprite(aesthetic_text_data, "preko", ref preko_sprite);
        EmbedSprite(aesthetic_text_data, "damage", ref damage_sprite);
    }

    /// <summary>
    /// A missing, null or blank key leaves the previously embedded sprite in place.
    /// </summary>
    private void EmbedSprite(Dictionary<string, string> text_data, string key, ref Sprite desired_sprite)
    {
        string sprite_id = "";
        if (text_data.ContainsKey(key))
        {
            sprite_id = text_data[key];
        }

        if (sprite_id != null && sprite_id.Trim().Length > 0)
        {
            desired_sprite = ArborConfig.GetSprite(sprite_id, "unit_gameplay_aesthetics");
        }
    }

    // Use this for initialization
    void Start()
    {
        mpb = new MaterialPropertyBlock();
        punch = GetComponent<CanPunch>();
        rb = GetComponent<Rigidbody>();
        nav = GetComponent<UnitNavigation>();
        visuals = transform.FindDescendentWithName("visuals");
        sr = transform.Find("visuals").Find("char_anchor").Find("character").GetComponent<SpriteRenderer>();
        unit_visual_controller = transform.Find("visuals").Find("char_anchor").Find("character").GetComponent<UnitCharacterVisuals>() as UnitCharacterVisuals;
        my_data = GetComponent<HasData>().GetEntity();
        unit_id = GetComponent<HasData>().GetDatumInt("id");
        sub_gameplay_update = ArborEventBus.Subscribe<EventGameplayTick>(GameplayUpdate);

        // Any change to hp, from hits or elsewhere, reaches _ReactToDamage, which is where KO is
        // triggered.
        my_data.RegisterForDatumChangeCallback("hp", _ReactToDamage);
    }

    private void GameplayUpdate(EventGameplayTick e)
    {
        if (!this.enabled) return;

        if (my_data == null || !my_data.IsValid())
        {
            return;
        }

        float hp = my_data.GetDatumFloat("hp");
        float max_hp = my_data.GetDatumFloat("max_hp");
        // Example: hp 30 of max 40 gives 0.75, so end_color is a quarter of the way from grey to
        // red. The clamp keeps negative hp or overheal inside 0..1.
        float percent_health = Mathf.Min(Mathf.Max(hp / max_hp, 0f), 1f);
        end_color = Color.Lerp(Color.grey, Color.red, 1f - percent_health);

        DoAnimation();
    }

    private void DoAnimation()
    {
        if (show_damage)
        {
            sr.GetPropertyBlock(mpb);
            // While a damage flash runs, the tint oscillates between white and pale red; sin of
            // time×60 is mapped into 0..1.
            mpb.SetColor("_Color", Color.Lerp(Color.white, new Color(1f, 0.5f, 0.5f, 1f), Mathf.Sin(ArborTimeManager.GetTime() * 60f) * 0.5f + 0.5f));
            sr.SetPropertyBlock(mpb);
        }

        // A damped spring. Each tick pulls the velocity back by 5% of the current offset, keeps
        // 90% of it, and moves the offset by that velocity scaled to a 60 fps frame. Example: an
        // offset of 0.1 adds -0.005 before damping.
        float return_to_rest_speed_per_frame = 0.05f;
        Vector3 returning_knockback = (-return_to_rest_speed_per_frame * visuals.localPosition);
        _knockback_velocity += returning_knockback;
        _knockback_velocity *= 0.9f; // dampen
        visuals.localPosition += _knockback_velocity * Time.deltaTime * 60f;
    }

    private void _Knockback(Vector3 knockback_direction)
    {
        // Knockback is horizontal only: y is dropped, and the push is a fixed 0.05 regardless of
        // how strong the hit was.
        knockback_direction = new Vector3(knockback_direction.x, 0f, knockback_direction.z);
        knockback_direction = knockback_direction.normalized * 0.05f;
        _knockback_velocity += knockback_direction;
    }

    private IEnumerator BecomeInvincible(float duration_sec)
    {
        is_vulnerable = false;
        float end_time = ArborTimeManager.GetTime() + duration_sec;
        while (ArborTimeManager.GetTime() < end_time)
        {
            yield return null;
        }
        is_vulnerable = true;
    }

    /// <summary>
    /// Hit Frame Flash, if damage_sprite is provided, swap out the character sprite temporarily.
    /// </summary>
    /// <param name="duration_sec"></param>
    /// <returns></returns>
    private IEnumerator ShowDamage(float duration_sec, Vector3 normal_of_collision)
    {
        // A flash already running wins; a second hit during it does not extend it.
        if (show_damage) yield break;
        show_damage = true;

        float end_time = ArborTimeManager.GetTime() + duration_sec;
        while (ArborTimeManager.GetTime() < end_time)
        {
            if (damage_sprite != null)
            {
                if (punch == null || !punch.IsPunchingAnimation())  // Only swap out the character sprite if the unit isn't actively punching for real.
                {
                    sr.sprite = damage_sprite;
                }
            }
            yield return null;
        }

        // RESET
        unit_visual_controller.enabled = true;
        sr.GetPropertyBlock(mpb);
        mpb.SetColor("_Color", Color.white);
        sr.SetPropertyBlock(mpb);
        show_damage = false;
    }

    /// <summary>
    /// Triggers a hit-freeze, too quick to be noticeable but enough to time-slow a series of quick attacks.
    /// </summary>
    /// <param name="colliding_object"></param>
    /// <param name="pause_duration_sec"></param>
    /// <returns></returns>
    private IEnumerator DamagePause(GameObject colliding_object, float pause_duration_sec, Vector3 normal_of_collision)
    {
        if (damage_pausing) yield break;
        damage_pausing = true;

        // Both sides freeze: navigation is turned off and velocities are zeroed. The attacker's
        // ArborRigidbody velocity is kept so it can be restored, which resumes a projectile on its
        // path.
        if (nav != null) nav.enabled = false;

        if (colliding_object.GetComponent<UnitNavigation>() != null)
        {
            colliding_object.GetComponent<UnitNavigation>().enabled = false;
        }
        rb.velocity = Vector3.zero;
        if (colliding_object.GetComponent<Rigidbody>() != null)
        {
            colliding_object.GetComponent<Rigidbody>().velocity = Vector3.zero;
        }
        Vector3 other_velocity = Vector3.zero;
        if (colliding_object.GetComponent<ArborRigidbody>() != null)
        {
            other_velocity = colliding_object.GetComponent<ArborRigidbody>().velocity;
            colliding_object.GetComponent<ArborRigidbody>().velocity = Vector3.zero;
        }

        if (visuals.GetComponent<UnitCharacterVisuals>() != null)
        {
            visuals.GetComponent<UnitCharacterVisuals>().enabled = false;
        }

        // The pause uses Unity's Time.time, not ArborTimeManager time.
        float initial_time = Time.time;
        while (Time.time < pause_duration_sec + initial_time)
        {
            yield return null;
        }
        visuals.localPosition = Vector3.zero;

        if (nav != null) nav.enabled = true;

        if (colliding_object != null)
        {
            if (colliding_object.GetComponent<UnitNavigation>() != null)
            {
                colliding_object.GetComponent<UnitNavigation>().enabled = true;
            }
            if (colliding_object.GetComponent<ArborRigidbody>() != null)
            {
                colliding_object.GetComponent<ArborRigidbody>().velocity = other_velocity;
            }
        }

        // Knockback runs after the pause, opposite the stored normal, so the visuals move away
        // from the hit.
        _Knockback(-most_recent_normal_of_collision);

        if (visuals.GetComponent<UnitCharacterVisuals>() != null)
        {
            visuals.GetComponent<UnitCharacterVisuals>().enabled = true;
        }

        // The extra 0.15 s keeps damage_pausing set, so rapid hits right after a pause don't start
        // another.
        yield return new WaitForSeconds(0.15f);

        damage_pausing = false;
    }

    // Damage is taken here.
    private void OnTriggerEnter(Collider collision)
    {
        if (!is_vulnerable) return;

        IsDamaging dam_component = collision.GetComponent<IsDamaging>();
        if (dam_component == null) return;

        var their_affil = collision.GetComponent<HasLooseTeamAffiliation>();
        int collision_hash = their_affil.GetTeamHash();
        string collision_name = their_affil.GetEntityName();

        HasData their_data = collision.GetComponent<HasData>();
        if (their_data == null) return;

        HasTeam my_team = GetComponent<HasTeam>();
        // Hits from this unit's own team are ignored by comparing team hashes.
        if (collision_hash == my_team.GetTeamHash())
            return;

        if (my_data == null || !my_data.IsValid())
        {
            return;
        }

        // ccc defaults to 3 when the attacker's datum can't be read as an int.
        int their_ccc = 3;
        try
        {
            their_ccc = their_data.GetDatumInt("ccc");
        }
        catch (System.Exception)
        {
            ArborDebug.LogError("[CanTakeDamage.OnTriggerEnter] Failed to parse ccc value of attacking opponent.");
        }

        // Once a damaging component has landed ccc hits in total across all units, its later
        // contacts are ignored.
        if (crowd_control_counters.ContainsKey(dam_component) && crowd_control_counters[dam_component] >= their_ccc)
        {
            return;
        }

        float their_atk = their_data.GetDatumFloat("atk");

        bool is_supportive = false;
        if (their_atk <= 0)
        {
            is_supportive = true;
        }

        // Apply extra damage randomness.
        float additional_damage_percent = Random.Range(0f, ArborConfig.DBFloat("base_extra_damage_percentage_random_max", "db_stats"));
        their_atk = their_atk + (their_atk * additional_damage_percent);
        their_atk = Mathf.Round(their_atk);

        if (is_supportive) // No hp damage
        {
            their_atk = 0;
        }

        float my_def = my_data.GetDatumFloat("def");
        // Damage never goes below 0. If def is at or above atk, no hp is lost, but the hit still
        // triggers the pause and knockback.
        float damage_amount = Mathf.Max( (their_atk - my_def), 0);

        if (damage_amount > 0)
        {
            // Only hits that deal damage show a popup and apply the hobbled buff; the popup is red
            // for player team units and white otherwise.
            Color color = Color.white;
            if (my_team.GetTeamName() == "player")
            {
                color = Color.red;
            }
            // Create damage popup
            if (GameplayManager.GetCurrentGameplayConfig().should_show_ui_damage_indicators)
            {
                DebugMiniText.Create(this.transform.position + this.transform.up * (sr.bounds.extents.y) * 2f, Mathf.Abs(damage_amount).ToString(), color, color);
            }

            Buff.Create(my_data, "hobbled");
        }

        // Apply Damage to Self
        float my_hp = my_data.GetDatumFloat("hp");

        // The first estimate of the hit normal points from this unit to the nearest point of the
        // attacker's collider.
        Vector3 closest_point_to_me = collision.ClosestPoint(this.transform.position);
        most_recent_normal_of_collision = closest_point_to_me - this.transform.position;

        if (!is_supportive)
        {
            my_hp = my_hp - damage_amount;

            // Writing hp runs the registered _ReactToDamage callback, which may already call KO
            // from inside this method.
            my_data.SetDatum("hp", my_hp);

            ArborEventBus.Publish(new EventDamageTaken(this.gameObject.name, my_data.GetEntityKey(), my_team.GetTeamName(), unit_id, damage_amount, collision_name, closest_point_to_me));

            if(my_data != null && my_data.HasDatum("id"))
            {
                ArborVocalManager.PlayGameplayVocal(my_data.GetDatumInt("id"), "damage");
            }
        }

        // Damage boxes from CanPunch carry impact_dir_*. When present, the normal becomes the
        // reverse of the attack direction, so knockback follows the punch.
        if (their_data.HasDatum("impact_dir_x"))
        {
            most_recent_normal_of_collision = -new Vector3(their_data.GetDatumFloat("impact_dir_x"),
                                                           their_data.GetDatumFloat("impact_dir_y"),
                                                           their_data.GetDatumFloat("impact_dir_z"));
        }

        dam_component.NotifyDidDamage(most_recent_normal_of_collision);
        if (!crowd_control_counters.ContainsKey(dam_component))
            crowd_control_counters[dam_component] = 0;
        // The count rises after NotifyDidDamage, so the limit check above sees this hit on the
        // next contact.
        crowd_control_counters[dam_component] += 1;

        // Needed to ensure that the projectile's deletion is queued before the game freeze
        GameObject.Destroy(dam_component); 
        
        // A surviving hit gets the pause, 0.05 s of invincibility and a 0.25 s flash; a killing
        // hit only gets the pause. is_vulnerable is cleared here too, so vulnerability is off
        // without relying on when the coroutine starts.
        if(my_hp > 0)
        {
            base.StartCoroutine(DamagePause(collision.gameObject, 0.15f, most_recent_normal_of_collision));
            is_vulnerable = false;
            ArborCoroutine.ArborStartCoroutine2(BecomeInvincible(0.05f), this);
            ArborCoroutine.ArborStartCoroutine2(ShowDamage(0.25f, most_recent_normal_of_collision), this);
        }
        else
        {
            base.StartCoroutine(DamagePause(collision.gameObject, 0.15f, most_recent_normal_of_collision));
        }
    }

    private void _ReactToDamage(string new_value, string old_value, string entity_key)
    {
        // Values arrive as invariant-culture strings. Example: a drop from 30 to 23 gives -7, a
        // loss, while any gain or no change returns early.
        float new_hp_amount = float.Parse(new_value, CultureInfo.InvariantCulture);
        float prev_hp_amount = float.Parse(old_value, CultureInfo.InvariantCulture);
        float damage_amount = new_hp_amount - prev_hp_amount;

        if (damage_amount >= 0) return; // is supportive

        if (my_hp_view == null)
        {
            // The hp view is created on the first loss only and then kept.
            my_hp_view = OrbStatView.Create(my_data, "hp", true);
        }

        if (new_hp_amount <= 0)
        {
            // KO receives the positive size of the final drop, for example 7 for a drop from 7 to
            // 0.
            KO(most_recent_normal_of_collision, Mathf.Abs(damage_amount));
        }
    }

    /// <summary>
    /// Public so other code can knock the unit out directly; a cascade from the player calls it
    /// with zero impact and damage.
    /// </summary>
    public void KO(Vector3 impact_direction, float damage_dealt)
    {
        ArborDebug.Log("Destroying Entity 0 [" + this.gameObject.name + "]");

        HasTeam my_team = GetComponent<HasTeam>();

        var new_KO_particle_effect = GameObject.Instantiate(PrefabBank.GetPrefab("unit_ko"));
        new_KO_particle_effect.transform.position = sr.transform.position;

        bool am_player = GetComponent<IsPlayerAvatar>() != null;
        if (damage_sprite == null)
        {
            damage_sprite = sr.sprite;
        }
        Transform character_t = transform.FindDescendentWithName("character");
        var character_visuals = character_t.GetComponent<UnitCharacterVisuals>() as UnitCharacterVisuals;
        new_KO_particle_effect.GetComponent<UnitKO>().Launch(unit_id, character_visuals.GetAestheticData(), impact_direction, am_player, my_team.GetTeamName());

        // destroy friends if is player
        if (this.gameObject.name == "player")
        {
            List<HasTeam> player_team = HasTeam.GetTeamMembers("player");
            for(int i = 0; i < player_team.Count; ++i)
            {
                var member = player_team[i];
                if (member.name != "player" && member.GetComponent<CanTakeDamage>() != null)
                {
                    member.GetComponent<CanTakeDamage>().KO(Vector3.zero, 0f);
                }
            }
        }

        int unit_type_id = GetComponent<HasData>().GetDatumInt("id");
        ArborEventBus.Publish(new EventKO(this.gameObject.name, my_team.GetTeamName(), unit_type_id, my_data, this.transform.position, damage_dealt));

        // Non-player units drop their whole inventory; the player drops 75% of item 7 through
        // SpillSomeCurrency and keeps its entity.
        if (this.gameObject.name != "player")
        {
            SpillItems();
        }
        else
        {
            SpillSomeCurrency();
        }
        // GameObject.Destroy is deferred to the end of the frame, so the name check and
        // DestroyEntity below still run.
        GameObject.Destroy(this.gameObject);

        if (this.gameObject.name != "player")
        {
            ArborDebug.Log("Destroying Entity [" + this.gameObject.name + "]");
            my_data.DestroyEntity();
        }
    }

    /// <summary>
    /// With no map, every item drops at its full quantity. With a map, only ids listed as string
    /// keys drop, at the mapped quantity, and all others count as zero and are skipped.
    /// </summary>
    private void SpillItems(Dictionary<string, int> item_ids_and_quantities_to_spill=null)
    {
        var hd = GetComponent<HasData>();

        if (hd == null) return;

        string inventory = hd.GetDatumString("inventory");
        if (inventory == "" || inventory == null) return;

        var current_inventory = JsonUtility.FromJson<Item.InventorySerializer>(inventory);
        foreach (var item in current_inventory.items)
        {
            int current_quantity = item.quantity;
            if (item_ids_and_quantities_to_spill != null)
            {
                current_quantity = 0;
                if (item_ids_and_quantities_to_spill.ContainsKey("" + item.item_id))
                {
                    current_quantity = item_ids_and_quantities_to_spill["" + item.item_id];
                }
            }

            if (current_quantity == 0) continue;

            // Each stack becomes one pickup launched at speed 4 in a random direction in the x–y
            // plane, with no gravity and drag 0.5, and that quantity is removed from the
            // inventory.
            var new_pickup = ItemLuaProxy._Create(item.item_id, transform.position.x, transform.position.y, current_quantity, "");
            new_pickup.transform.position = this.transform.position;

            var rb = new_pickup.GetComponent<Rigidbody>();
            rb.useGravity = false;
            rb.velocity = Random.insideUnitCircle.normalized * 4;
            rb.drag = 0.5f;

            Item.ChangeItemInInventory(hd.GetEntity(), item.item_id, -current_quantity);
        }
    }

    private void SpillSomeCurrency()
    {
        var hd = GetComponent<HasData>();
        if (hd == null) return;

        // Example: holding 9 of item 7 gives 6.75, which rounds to 7 dropped.
        var percent_to_spill = 0.75f;
        var currency_total = Mathf.RoundToInt(Item.GetItemCount(hd.GetEntity(), 7) * percent_to_spill);
        SpillItems(new Dictionary<string, int>() { { "7", currency_total } });
    }

    private void OnDestroy()
    {
        // Removes both the hp callback and the tick subscription, so neither reaches a destroyed
        // component.
        my_data.UnregisterForDatumChangeCallback("hp", _ReactToDamage);
        ArborEventBus.Unsubscribe(sub_gameplay_update);
    }
}
