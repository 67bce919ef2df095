/*
 * Pursues and attacks one opponent by starting two child interests under itself: a TravelInterest
 * toward the opponent, only when the unit has UnitNavigation, and an AttackInterest. Each update
 * reweights both children by distance so nearer opponents get higher priority, and the interest
 * finishes once the opponent reference reads null. It takes no mutexes itself; the children hold
 * movement and attack.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class DefeatOpponentInterest : Interest
{

    HasTeam opponent;
    ArborTarget target;

    TravelInterest travel_interest;
    AttackInterest attack_interest;

    // static unique id thing
    public override string GetName()
    {
        return "DefeatOpponent_" + this.target;
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){  };
    }

    public DefeatOpponentInterest(HasTeam _opponent)
    {
        this.opponent = _opponent;
        this.target = new ArborTarget(this.opponent.transform);
    }


    public override void OnBecameActive()
    {
        // travel close to the opponent
        var nav = this.brain.GetComponent<UnitNavigation>();
        if(nav != null)
        {
            var config = new TravelInterestConfig();
            config.spread_out_around_target = true;

            // player always wants to be a bit closer to its target.
            if(this.brain.GetComponent<IsPlayerAvatar>() != null)
            {
                // With a maximum of 1.5, the player's TravelInterest finishes once the opponent is
                // farther away than that.
                config.limit_distance_max = 1.5f;
            }

            this.travel_interest = this.brain.StartInterest(new TravelInterest(this.target, config), this);
        }

        // attack it
        this.attack_interest = this.brain.StartInterest(new AttackInterest(this.opponent), this);
    }

    public override void OnUpdate()
    {
        if(this.opponent == null)
        {
            this.is_finished=true;
        }
        UpdatePriorities();
    }

    void UpdatePriorities()
    {
        // Returns early while either child is missing, so a unit without UnitNavigation never has
        // priorities set here.
        if(this.target == null || this.target.GetPosition() == null || this.brain == null || this.travel_interest == null || this.attack_interest == null)
        {
            return;
        }
        // Priority falls by one per unit of distance: 10 units away gives 40, and 60 units away
        // gives -10.
        int priority = Mathf.RoundToInt(50 - Vector3.Distance(this.brain.transform.position, this.target.GetPosition().position));
        this.travel_interest.priority = priority;
        this.attack_interest.priority = priority;
    }

    public override void OnCleanup()
    {
    }
}
