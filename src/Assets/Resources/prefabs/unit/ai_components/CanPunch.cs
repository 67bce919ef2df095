/*
 * Gives a unit a short melee punch against its first target. Start caches the visuals transform,
 * sprite renderer and visuals controller, and hooks GameplayUpdate into the gameplay tick;
 * OnDestroy removes that hook. Each tick, GameplayUpdate checks that the first target exists and
 * is within 1.5 units, then calls RequestAttack, which starts the _DoPunch coroutine. The
 * coroutine lunges the visuals toward the target and spawns a damage box carrying this unit's data
 * and the hit direction. It then removes the box, slides back, and lingers for cld seconds. The
 * punching flag stays true throughout, so no new punch starts until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CanPunch : AttackComponent, IRequiresAestheticData
{
    private Transform visuals_t;
    private HasData hd;
    private HasTeam team;
    private Sprite attack_sprite;
    private SpriteRenderer sr;
    private UnitCharacterVisuals unit_visual_controller;
    /// <summary>
    /// True from RequestAttack until the linger after a punch ends; it blocks overlapping punches.
    /// </summary>
    private bool punching;
    /// <summary>
    /// True only during the lunge; CanTakeDamage reads it through IsPunchingAnimation so it does
    /// not replace the attack sprite.
    /// </summary>
    private bool punching_animation;
    private int frame_of_previous_shot;

    public bool IsPunchingAnimation()
    {
        return punching_animation;
    }

    public void SetNewAesthetics(Dictionary<string, string> aesthetic_text_data, string a = "")
    {
        EmbedSprite(aesthetic_text_data, "attack", ref attack_sprite);
    }

    /// <summary>
    /// Leaves desired_sprite unchanged when the key is missing, null or blank, so an earlier sprite
    /// survives a partial aesthetic update.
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
	void Start ()
    {
        team = GetComponent<HasTeam>();
        hd = GetComponent<HasData>();
        visuals_t = transform.Find("visuals");
        sr = transform.Find("visuals").Find("char_anchor").Find("character").GetComponent<SpriteRenderer>();
        unit_visual_controller = transform.Find("visuals").Find("char_anchor").Find("character").GetComponent<UnitCharacterVisuals>() as UnitCharacterVisuals;
        ArborTimeManager.RegisterOnGameplayUpdate(GameplayUpdate);
    }

    private void OnDestroy()
    {
        ArborTimeManager.UnregisterOnGameplayUpdate(GameplayUpdate);
    }

    public void RequestAttack(ArborTarget target)
    {
        if (punching) return;

        if (target == null || target.GetPosition() == null)
        {
            return;
        }
        should_stop = false;

        punching = true;
        // The target position is sampled once here; the punch goes to that point even if the
        // target moves.
        Vector3 target_position = target.GetPosition().position;
        ArborCoroutine.ArborStartCoroutine2(_DoPunch(target_position), this);
    }

    private IEnumerator _DoPunch(Vector3 desired_location)
    {
        punching = true;
        punching_animation = true;

        Vector3 initial_visuals_pos = visuals_t.localPosition;
        Vector3 local_desired_location = visuals_t.InverseTransformPoint(desired_location);
        // The lunge end point lies 15% of the way from the rest position toward the target point
        // converted with InverseTransformPoint, so the visuals nudge toward the target rather than
        // travel to it.
        local_desired_location = Vector3.Lerp(initial_visuals_pos, local_desired_location, 0.15f);

        // CREATE MELEE DAMAGE BOX
        GameObject new_damagebox = GameObject.Instantiate(PrefabBank.GetPrefab("damage_box"));
        // The damage box takes this unit's team and name through its affiliation, this unit's data
        // through SetData, and the direction from this unit to the target. CanTakeDamage reads
        // impact_dir_* as the knockback direction.
        new_damagebox.GetComponent<HasLooseTeamAffiliation>().SetTeam(team.GetTeamName(), this.gameObject.name);
        new_damagebox.AddComponent<HasData>().SetData(hd);
        Vector3 impact_direction = desired_location - this.transform.position;
        new_damagebox.GetComponent<HasData>().SetDatum("impact_dir_x", impact_direction.x);
        new_damagebox.GetComponent<HasData>().SetDatum("impact_dir_y", impact_direction.y);
        new_damagebox.GetComponent<HasData>().SetDatum("impact_dir_z", impact_direction.z);
        new_damagebox.name = "damagebox";
        new_damagebox.transform.SetParent(TDUtilities.GetGameplayContainerTransform());
        // The box sits at the target point itself, not at the lunge end.
        new_damagebox.transform.position = desired_location;

        // FACE THE UNIT TOWARD THE TARGET
        if (unit_visual_controller != null)
        {
            unit_visual_controller.BumpFacingDirection(desired_location - this.transform.position);
        }

        // PREP FOR PUNCH-SPRITE (OPTIONAL)
        if (attack_sprite != null)
        {
            unit_visual_controller.enabled = false; // Allow punch to take overriede control over character sprite renderer.
            sr.sprite = attack_sprite;       // Set punching sprite.
        }

        // Progress runs from 0 to 1 over 0.35 s of ArborTimeManager time. The loop exits once
        // progress passes 1, and the position is then snapped to the exact end, since the last
        // frame may stop short.
        float duration_sec = 0.35f;
        float timestamp = ArborTimeManager.GetTime();
        float progress = (ArborTimeManager.GetTime() - timestamp) / duration_sec;

        // ENTERING PUNCH
        ArborVocalManager.PlayGameplayVocal(hd.GetDatumInt("id"), "attack");
        while (progress <= 1)
        {
            if (attack_sprite != null)
            {
                sr.sprite = attack_sprite;       // Reactivate punching sprite because that's sometimes wiped out by AnimationPerformer.
            }

            progress = (ArborTimeManager.GetTime() - timestamp) / duration_sec;
            visuals_t.localPosition = Vector3.Lerp(initial_visuals_pos, local_desired_location, progress);
            yield return null;
        }
        visuals_t.localPosition = local_desired_location;

        // The damage box exists only for the lunge; it is removed through its HasData entity.
        if (new_damagebox != null) 
        { 
            new_damagebox.GetComponent<HasData>().DestroyEntity(); 
        }
        if (attack_sprite != null)
        {
            unit_visual_controller.enabled = true;
        }
        // Clears the lunge flag before the return slide, so a damage sprite may show again.
        punching_animation = false;

        // EXITING PUNCH
        timestamp = ArborTimeManager.GetTime();
        progress = (ArborTimeManager.GetTime() - timestamp) / duration_sec;
        while (progress <= 1)
        {
            progress = (ArborTimeManager.GetTime() - timestamp) / duration_sec;
            visuals_t.localPosition = Vector3.Lerp(local_desired_location, initial_visuals_pos, progress);
            yield return null;
        }
        visuals_t.localPosition = initial_visuals_pos;

        // LINGER IN PLACE
        float end_time = ArborTimeManager.GetTime() + hd.GetDatumFloat("cld");
        while (ArborTimeManager.GetTime() < end_time)
        {
            yield return null;
        }
        punching = false;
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

        if(targets[0] == null || targets[0].GetPosition() == null)
        {
            return;
        }

        // Punches only when the first target is within 1.5 world units.
        if (Vector3.Distance(this.transform.position, targets[0].GetPosition().position) > 1.5f)
        {
            return;
        }

        if (hd == null || !hd.IsValid())
        {
            return;
        }

        float fire_rate_sec = hd.GetDatumFloat("cld");
        // Compares frames since frame_of_previous_shot against cld seconds at 60 frames per
        // second; the punching check in RequestAttack also refuses a punch while one is running.
        if (ArborTimeManager.GetFrame() - frame_of_previous_shot > fire_rate_sec * 60f)
        {
            RequestAttack(targets[0]);
        }
    }
}
