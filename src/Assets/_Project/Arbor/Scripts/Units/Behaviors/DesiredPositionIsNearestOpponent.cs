using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On each gameplay tick, this points the desired position at the nearest visible opponent within
/// sight range and turns the attack component on or off.
/// </summary>
[RequireComponent(typeof(HasDesiredPosition))]
[RequireComponent(typeof(HasTeam))]
[DisallowMultipleComponent]
public class DesiredPositionIsNearestOpponent : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    private HasDesiredPosition desired_position;
    private IsTower tower;
    private HasTeam team;
    private HasData data;
    private HasVision vision;

    // These are the attack components who will get turned on and off when units/towers are in range.
    MonoBehaviour attack_component;
    AttackDesiredPositionWhenClose attack_desired_position_when_close;
    CanFire can_fire;

    Subscription<EventGameplayTick> sub_gameplay_tick;

    void Start() {
        desired_position = GetComponent<HasDesiredPosition>();
        team = GetComponent<HasTeam>();
        data = GetComponent<HasData>();
        vision = GetComponent<HasVision>();
        tower = GetComponent<IsTower>();
        attack_desired_position_when_close = GetComponent<AttackDesiredPositionWhenClose>();
        can_fire = GetComponent<CanFire>();

        // Disable the attack units to prevent firing immediately, and the timer preventing firing will either continue or alternatively they will attack melee when they become close to a target.
        if(attack_desired_position_when_close != null) {
            // When both components exist, the melee attack takes precedence and only it is
            // toggled.
            attack_component = attack_desired_position_when_close;
        }else if(can_fire != null) { 
            attack_component = can_fire;
        }
        if(attack_component != null) { 
            attack_component.enabled = false;
        }
        sub_gameplay_tick = ArborEventBus.Subscribe<EventGameplayTick>(GameplayUpdate);
    }

    void GameplayUpdate(EventGameplayTick e) {
        // Tick events still arrive through the bus while this component is disabled, so the check
        // is needed here.
        if(!enabled) { 
            return;
        }
        float sight_distance = vision.GetSightDistance();
        List<HasTeam> visible_opponents = new List<HasTeam>(); 
        // Filter based on team, towers will only attack people with "influence_towers" flag. Units only attack non-player (non-interactable).
        if(tower != null) {
            visible_opponents = HasTeam.GetVisibleOpponentsWithinRange(team.GetTeamName(), transform.position, sight_distance, true, transform.name);
        }else {
            if(team.GetTeamName() != "player") {
                visible_opponents = HasTeam.GetVisibleOpponentsWithinRange(team.GetTeamName(), transform.position, sight_distance, false, transform.name);
            } else {
                visible_opponents = HasTeam.GetVisibleOpponentsWithinRange(team.GetTeamName(), transform.position, sight_distance, true, transform.name);
            }
        }
        if(visible_opponents.Count == 0) {
            if(attack_component != null) { 
                attack_component.enabled = false; // Turn off the attack if nothing is visible.
            }
            // With no opponent in sight, the previous desired position is left unchanged.
            return;
        } else {
            if(attack_component != null) {
                attack_component.enabled = true; // Turn on the attack if there's a visible, living target in range.
            }
        }
        // The list is non-empty here, so index 0 exists. On equal distances the earlier entry
        // wins, because the comparison is strict.
        HasTeam nearest_opponent = visible_opponents[0];
        float nearest_distance = Vector3.Distance(transform.position, nearest_opponent.transform.position);
        foreach(HasTeam possible_opponent in visible_opponents) {
            float dist = Vector3.Distance(transform.position, possible_opponent.transform.position);
            if(dist < nearest_distance) {
                nearest_opponent = possible_opponent;
                nearest_distance = dist;
            }
        }

        // The living-target flag is set on every successful pick and is never cleared by this
        // class.
        desired_position.is_living_target = true;
        desired_position.SetDesiredPosition(nearest_opponent.transform.position);
    }

    // ----------[ SHUTDOWN ]----------
    void OnDestroy() {
        // Without this, the bus would keep calling GameplayUpdate on a destroyed component.
        ArborEventBus.Unsubscribe(sub_gameplay_tick);
    }

}
