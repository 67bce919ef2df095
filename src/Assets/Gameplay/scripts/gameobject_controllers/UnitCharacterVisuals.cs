/*
 * Drives a unit's sprite presentation on each gameplay tick. It loads named sprites from an
 * aesthetic key/value table, flips the sprite to face its movement, stretches it in an idle
 * breathing loop, and bobs and tilts it while walking. It also swaps between the standard, step,
 * away, blink and victory frames. SetNewAesthetics fills the sprite dictionary and then runs
 * _InitAesthetics once, which finds the visuals and shadow transforms; until that happens
 * _DoAesthetics returns early because visuals_t is null. Ticks arrive through the event bus
 * subscription made in Awake, facing bumps arrive as EventBumpDirectionDesired events matched by
 * sender name, and LateUpdate drops the shadow onto the geometry below.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;
using System.Globalization;

/// <summary>
/// The handler in UnitCharacterVisuals ignores both fields, so every unit subscribed to this event
/// reacts to every instance.
/// </summary>
public class EventEmoteVictory
{
    public string team_name = "";
    public string unit_name = "";
    public EventEmoteVictory(string _team_name, string _unit_name)
    {
        this.team_name = _team_name;
        this.unit_name = _unit_name;
    }
}
/// <summary>
/// Only the sign of direction.x is read by the receiver, and sender_name is compared with the name
/// of the GameObject that holds the unit's HasTeam.
/// </summary>
public class EventBumpDirectionDesired
{
    public Vector3 direction;
    public string sender_name;
    public EventBumpDirectionDesired(Vector3 dir,string _sender_name)
    {
        direction = dir;
        sender_name = _sender_name;
    }
}

[RequireComponent(typeof(SpriteRenderer))]
public class UnitCharacterVisuals : MonoBehaviour, IRequiresAestheticData
{    
    private HasVelocity vel;
    private HasDesiredPosition desired_pos;
    private SpriteRenderer sr;
    /// <summary>
    /// The current_* scales are eased toward their desired values each tick rather than set
    /// directly.
    /// </summary>
    private float desired_vertical_scale = 1f;
    private float current_horizontal_scale = 1f;
    private float current_vertical_scale = 1f;
    /// <summary>
    /// Half the sprite's world height, used so the sprite's bottom edge sits at the parent's
    /// origin.
    /// </summary>
    private float local_vertical_offset;
    /// <summary>
    /// Time.time at Awake, added to local_time so units spawned at different moments bounce out of
    /// phase.
    /// </summary>
    private float time_offset;
    Dictionary<string, string> aesthetic_data = new Dictionary<string, string>();
    Dictionary<string, Sprite> aesthetics = new Dictionary<string, Sprite>();
    HasTeam team;

    Vector3 visuals_initial_local_scale = Vector3.one;
    float scale_factor = 1f;
    string aesthetic_id = "???";
    /// <summary>
    /// Consulted only while the unit is not moving.
    /// </summary>
    Direction bumped_facing_direction = Direction.NEITHER;
    float previous_desired_horizontal_scale = 1f;
    float max_step_timer = 0.5f;
    float step_timer = 0.5f;
    Transform visuals_t;
    Transform shadow_t;
    /// <summary>
    /// Guards _InitAesthetics so that later SetNewAesthetics calls reload sprites without
    /// subscribing to emotes again or resizing the shadow again.
    /// </summary>
    bool aesthetics_initialized = false;
    float local_time = 0f;
    /// <summary>
    /// A null table blanks the sprite and returns before initialisation, so the unit stays
    /// invisible and inert.
    /// </summary>
    public void SetNewAesthetics(Dictionary<string,string> aesthetic_text_data, string starting_sprite = "standard")
    {        
        if (sr == null) { sr = GetComponent<SpriteRenderer>(); }

        if (aesthetic_text_data == null) { sr.sprite = null; return;  }        

        aesthetic_data = aesthetic_text_data;

        aesthetics.Clear();
        foreach(string k in aesthetic_text_data.Keys)
        {
            string val = aesthetic_text_data[k];
            // Only values ending in ".png" with at least one character before the extension are
            // loaded as sprites; other entries such as scale_factor and id stay text-only. Failed
            // loads are left out, so lookups fall back to the error image.
            if(val.Length >= 5 && val.Substring(val.Length-4,4) == ".png")
            {
                Sprite loaded = ArborConfig.GetSprite(val, "unit_gameplay_aesthetics");
                if(loaded != null) { aesthetics[k] = loaded; }
            }
        }

        try
        {
            // Parsing with the invariant culture makes "1.5" read as 1.5 in every locale; on a
            // parse failure the error is logged and the previous scale_factor is kept.
            if (aesthetic_data.ContainsKey("scale_factor") && aesthetic_data["scale_factor"] != "")
            {
                scale_factor = float.Parse(aesthetic_data["scale_factor"], CultureInfo.InvariantCulture);
            }
        }
        catch (Exception e) { ArborDebug.LogError("[UnitCharacterVisuals.SetNewAesthetics] issue parsing scale_factor from unit aesthetic. factor was [" + aesthetic_data["scale_factor"] + "]"); }

        if (aesthetic_text_data.ContainsKey("id")) { aesthetic_id = aesthetic_text_data["id"]; }

        // Target scale that visuals_t grows toward; for example, a localScale of (1,1,1) and a
        // factor of 1.5 give (1.5,1.5,1.5).
        visuals_initial_local_scale = transform.localScale * scale_factor;

        // A missing starting sprite is replaced by the first loaded key in dictionary order; if
        // nothing loaded, the name stays and the error image is shown.
        if (!aesthetics.ContainsKey(starting_sprite))
        {
            foreach (string s in aesthetics.Keys)
            {
                starting_sprite = s;
                break;
            }
        }
        // Must run before _InitAesthetics, which measures sr.bounds of this sprite to size the
        // vertical offset and the shadow.
        sr.sprite = GetSpriteFromDatabase(starting_sprite);
        _InitAesthetics();
    }
    public Dictionary<string, string> GetAestheticData() { return aesthetic_data; }

    /// <summary>
    /// Subscribing here, before any aesthetics exist, is harmless because _DoAesthetics returns
    /// while visuals_t is null.
    /// </summary>
    private void Awake()
    {
        local_time = 0f;
        idle_anim_counter = Time.time;
        time_offset = Time.time;
        sr = GetComponent<SpriteRenderer>();
        team = GetComponent<HasTeam>();
        event_gameplaytick_sub = ArborEventBus.Subscribe<EventGameplayTick>(GameplayUpdate);
        event_OnEventBumpDirectionDesired_sub = ArborEventBus.Subscribe<EventBumpDirectionDesired>(_OnEventBumpDirectionDesired); 
    }

    /// <summary>
    /// Bump events are broadcast to every unit, so each one keeps only those sent by its own team
    /// object.
    /// </summary>
    private void _OnEventBumpDirectionDesired(EventBumpDirectionDesired e)
    {
        if (team == null) { return; }
        if (e.sender_name != team.gameObject.name) { return; }
        BumpFacingDirection(e.direction);
    }

    /// <summary>
    /// Unknown keys return the shared error sprite, never null.
    /// </summary>
    private Sprite GetSpriteFromDatabase(string sprite_key)
    {
        if(aesthetics.ContainsKey(sprite_key)) { return aesthetics[sprite_key];  }               
        return SpriteBank.GetSprite("default_error_image");        
    }
    private void _InitAesthetics()
    {
        if (aesthetics_initialized) { return; }

        event_emote_sub = ArborEventBus.Subscribe<EventEmoteVictory>(_OnEmote);

        if (aesthetics.ContainsKey("victory_pose")) { victory_sprite = GetSpriteFromDatabase("victory_pose"); }
        visuals_t = transform.FindFamilyMemberWithName("visuals","gameplay_gameobjects");
        if (sr == null) { sr = GetComponent<SpriteRenderer>(); }
        local_vertical_offset = sr.bounds.extents.y;
        vel = GetComponentInParent<HasVelocity>();
        desired_pos = GetComponentInParent<HasDesiredPosition>();
        shadow_t = transform.FindFamilyMemberWithName("shadow","gameplay_gameobjects");
        // The shadow width is 75% of the sprite's world width: extents.x of 0.5 gives 0.5 × 2 ×
        // 0.75 = 0.75.
        shadow_t.localScale = new Vector3(sr.bounds.extents.x * 2f * 0.75f, shadow_t.localScale.y, shadow_t.localScale.z);
            
        // Starting at zero scale lets the 10% lerp in _DoAesthetics grow the visuals in over the
        // first ticks.
        if(visuals_t != null) { visuals_t.localScale = Vector3.zero; }

        _DoAesthetics();


        aesthetics_initialized = true;
    }

    Sprite victory_sprite;
    float emote_timer = 0f;
    private Subscription<EventEmoteVictory> event_emote_sub;
    private Subscription<EventGameplayTick> event_gameplaytick_sub;
    private Subscription<EventBumpDirectionDesired> event_OnEventBumpDirectionDesired_sub;
    /// <summary>
    /// Plays the greeting for the selected character's unit id rather than this unit's. The 0.5
    /// timer holds the victory sprite while _DoAesthetics counts it down by Time.deltaTime.
    /// </summary>
    private void _OnEmote(EventEmoteVictory e)
    {
        ArborVocalManager.PlayGameplayVocal(Character.GetSelectedCharacterUnitID(), "greeting");
        emote_timer = 0.5f;
    }

    private void OnDestroy()
    {
        ArborEventBus.Unsubscribe<EventEmoteVictory>(event_emote_sub);
        ArborEventBus.Unsubscribe<EventGameplayTick>(event_gameplaytick_sub);
        ArborEventBus.Unsubscribe<EventBumpDirectionDesired>(event_OnEventBumpDirectionDesired_sub); 
    }

    float idle_anim_counter = 0f;
    /// <summary>
    /// Each tick advances local_time by a fixed 1/60 s, whatever the real frame time is. Exceptions
    /// are logged and swallowed so they do not escape into the event bus dispatch.
    /// </summary>
    private void GameplayUpdate(EventGameplayTick e)
    {
        if(!this.enabled) { return; }

        local_time += 1f / 60f;

        try
        {
            _DoAesthetics();
        }
        catch(Exception exc)
        {
            ArborDebug.Log("[UnitCharacterVisuals.GameplayUpdate] Exception " + exc.Message);
        }
    }


    Vector3 _GetCurrentMovement()
    {
        if(vel != null) { return vel.GetCurrentMovement(); }
        return Vector3.zero;
    }
    /// <summary>
    /// An x of exactly zero resets the bump to NEITHER, which makes an idle unit face right.
    /// </summary>
    public void BumpFacingDirection(Vector3 dir)
    {
        Direction dir_enum = Direction.NEITHER;
        if(dir.x > 0f) { dir_enum = Direction.RIGHT; }
        else if(dir.x < 0f) { dir_enum = Direction.LEFT;}
        bumped_facing_direction = dir_enum;
    }
    /// <summary>
    /// Returns 1 for right, -1 for left and 0 for no preference. A moving unit with x = 0.5 gives
    /// 1. Movement that is mostly along z falls through to the most recent movement. An idle unit
    /// facing NEITHER gives 1 and one facing LEFT gives -1, while RIGHT falls through to the most
    /// recent movement and then to 0.
    /// </summary>
    private float _GetDesiredHorizontalScale()
    {

        if (vel != null && _GetCurrentMovement().magnitude > 0.01f)
        {
            if (vel != null && _GetCurrentMovement().x > 0.01f) { return 1f; }
            else if (vel != null && _GetCurrentMovement().x < -0.01f) { return -1f; }
        }
        else
        {
            if (bumped_facing_direction == Direction.NEITHER) { return 1f; }
            if (bumped_facing_direction == Direction.LEFT) { return -1f; }
        }


        if (vel != null && vel.GetMostRecentMovement().x > 0.05f) { return 1f; }
        if (vel != null && vel.GetMostRecentMovement().x < -0.05f) { return -1f; }

        return 0f;
    }

    /// <summary>
    /// Throttles turning: a new facing is accepted at most once per 0.1 of Arbor time, so jitter
    /// around x = 0 does not flip the sprite every tick.
    /// </summary>
    public float change_desired_horizontal_scale_timer = 0f;
    private void _DoAesthetics()
    {
        if(visuals_t == null) { return; }

        visuals_t.localScale = Vector3.Lerp(visuals_t.localScale, visuals_initial_local_scale, 0.1f);

        emote_timer -= Time.deltaTime;
        if(emote_timer > 0f && victory_sprite != null) { sr.sprite = victory_sprite; }

        // Starts from the last accepted facing and adopts the new one only when it differs and the
        // throttle has expired.
        float desired_horiz = previous_desired_horizontal_scale;
        change_desired_horizontal_scale_timer -= ArborTimeManager.GetDeltaArborTime();
        float new_desired_horizontal_scale = _GetDesiredHorizontalScale();
        if(new_desired_horizontal_scale != previous_desired_horizontal_scale && change_desired_horizontal_scale_timer <= 0f)
        {
            change_desired_horizontal_scale_timer = 0.1f;
            previous_desired_horizontal_scale = new_desired_horizontal_scale;
            desired_horiz = _GetDesiredHorizontalScale();
        }
        // A result of 0 keeps the side the sprite already faces; if the current scale is exactly
        // 0, the target stays 0.
        if(desired_horiz == 0.0f)
        {
            if(current_horizontal_scale > 0f) { desired_horiz = 1f; }
            else if(current_horizontal_scale < 0f) { desired_horiz = -1f; }
        }

        // A factor of 0.2 × delta × 60 covers 20% of the gap per tick at 60 fps. The x scale
        // passes through zero while turning, which gives the flip its squash.
        current_horizontal_scale = Mathf.Lerp(current_horizontal_scale, desired_horiz, 0.2f * ArborTimeManager.GetDeltaArborTime() * 60f);

        //IDLE        
        if (_GetCurrentMovement().magnitude <= 0.001f)
        {
            idle_anim_counter += 1f / 60f;
            // The vertical scale oscillates between 1 and 1.1. The x and y position terms shift
            // the phase, so neighbouring idle units do not breathe in unison.
            desired_vertical_scale = 1f + Mathf.Abs(Mathf.Sin((local_time) * 5f + idle_anim_counter + transform.position.x * 0.25f + transform.position.y * 0.05f)) * 0.1f;
        }
        else
        {
            idle_anim_counter = 0f;
            desired_vertical_scale = 1f;
        }
        current_vertical_scale = Mathf.Lerp(current_vertical_scale, desired_vertical_scale, 0.2f * ArborTimeManager.GetDeltaArborTime() * 60f);
        //END IDLE
        
        float bounce_value = 0f; //bounce on the y axis  
        if (_GetCurrentMovement().magnitude > 0f)
        {
            // Bounce height is up to 0.125 units; |sin(12t)| repeats every π/12 ≈ 0.26 s.
            bounce_value = Mathf.Abs(Mathf.Sin((local_time + time_offset) * 12f)) * 0.125f;
        }

        float rotation_value = 0f; 
        if (_GetCurrentMovement().magnitude > 0f)
        {
            // The tilt stays within ±0.1 rad, and its sign also selects step_right or step_left in
            // DoSprites.
            rotation_value = Mathf.Sin((local_time + time_offset) * 12f) * 0.1f;
        }

        // The horizontal flip goes on this transform and the vertical squash goes on the parent,
        // so the two never overwrite each other; a parent is required.
        transform.localScale = new Vector3(current_horizontal_scale, 1f, transform.localScale.z);
        transform.parent.localScale = new Vector3(1f, current_vertical_scale, 1f);
        transform.localPosition = Vector3.up * bounce_value + (Vector3.up * local_vertical_offset);


        Quaternion desired_rot = new Quaternion();
        // (cos(θ+π/2), sin(θ+π/2)) equals (−sin θ, cos θ), which is the up vector rotated by θ
        // about z. The 0.3 Slerp eases toward it each tick.
        desired_rot.SetLookRotation(Vector3.forward, new Vector3(Mathf.Cos(rotation_value + (float)(Math.PI * 0.5f)), Mathf.Sin(rotation_value + (float)(Math.PI*0.5f)), 0f));
        transform.localRotation = Quaternion.Slerp(transform.localRotation, desired_rot, 0.3f);

        DoSprites(rotation_value);
    }

    /// <summary>
    /// Runs every frame after movement updates, so the shadow tracks the latest position.
    /// </summary>
    private void LateUpdate()
    {
        DoShadow();
    }
    private void DoShadow()
    {
        if(shadow_t == null) { return; }

        Transform orig_t = transform.parent;
        if (orig_t == null) { orig_t = transform; }

        // Casts from 0.15 above the parent, up to 20 units down, against the raised_wall_model
        // layer only and ignoring triggers. On a miss the shadow keeps its last placement.
        if (Physics.Raycast(orig_t.position + Vector3.up * 0.15f , Vector3.down, out RaycastHit hitinfo, 20f, LayerMask.GetMask("raised_wall_model"), QueryTriggerInteraction.Ignore))
        {
            // The 0.01 lift keeps the shadow off the surface, and forward = normal lays it flat on
            // slopes.
            shadow_t.position = hitinfo.point + Vector3.up * 0.01f + (transform.up*0.1f);            
            shadow_t.forward = hitinfo.normal;
        }
    }

    /// <summary>
    /// True while the unit moves toward +z; it selects the "away" sprite.
    /// </summary>
    bool away = false;
    /// <summary>
    /// Sprite priority: the away sprite (unless emoting), then blinking when idle, then step_right
    /// on a positive tilt, then step_left, then standard. step_left also serves a positive tilt
    /// when step_right is missing.
    /// </summary>
    private void DoSprites(float rotation_value)
    {
        float move_mag = _GetCurrentMovement().magnitude;

        if (_GetCurrentMovement().z > 0.015f) { away = true; }
        if (_GetCurrentMovement().z < 0.015f) { away = false; }
        if(away && aesthetics.ContainsKey("away") && emote_timer < 0f)
        {
            sr.sprite = GetSpriteFromDatabase("away");
            StopCoroutine(DoBlink());
            return;
        }

        if (move_mag < 0.001f) {  _do_blinking_animation(); return; }
        if (rotation_value > 0f)
        {
            if (aesthetics.ContainsKey("step_right")) { sr.sprite = GetSpriteFromDatabase("step_right"); return; }
        }
        if (aesthetics.ContainsKey("step_left")) { sr.sprite = GetSpriteFromDatabase("step_left"); return; }

        sr.sprite = GetSpriteFromDatabase("standard");
    }


    float last_blink = 0f;
    bool blinking = false;
    /// <summary>
    /// The next blink waits until local_time exceeds last_blink + 2, with last_blink pushed up to 6
    /// s ahead; a blink at t = 10 with a random 3 sets last_blink to 13, so the next blink comes
    /// after t = 15.
    /// </summary>
    private void _do_blinking_animation()
    {
        if(local_time > last_blink + 2 && !blinking && emote_timer < 0f)
        {
            blinking = true;
            StartCoroutine(DoBlink());
            last_blink = local_time + UnityEngine.Random.Range(0f, 6f);
        }
        else if (!blinking && emote_timer < 0f) { sr.sprite = GetSpriteFromDatabase("standard"); }
    }

    /// <summary>
    /// Shows half, closed, half and then standard over about 0.4 s of scaled time. If either blink
    /// sprite is missing, it clears blinking at once so the idle path resumes showing standard.
    /// </summary>
    private IEnumerator DoBlink()
    {
        blinking = true;
        if(emote_timer < 0f) { sr.sprite = GetSpriteFromDatabase("standard"); }
        if(!aesthetics.ContainsKey("idle_blink_half") ||
           !aesthetics.ContainsKey("idle_blink_closed"))
        {
            blinking = false;
            yield break;
        }
        yield return new WaitForSeconds(0.1f);

        sr.sprite = GetSpriteFromDatabase("idle_blink_half");
        yield return new WaitForSeconds(0.1f);
        sr.sprite = GetSpriteFromDatabase("idle_blink_closed");
        yield return new WaitForSeconds(0.1f);
        sr.sprite = GetSpriteFromDatabase("idle_blink_half");
        yield return new WaitForSeconds(0.1f);
        sr.sprite = GetSpriteFromDatabase("standard");
        blinking = false;
    }
}
