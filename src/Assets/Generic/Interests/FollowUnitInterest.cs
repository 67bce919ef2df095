/*
 * Trails another entity by running a TravelInterest toward that entity's view transform, so the
 * goal follows the transform as it moves and the child does not finish on arrival; the child's
 * priority is reset to 1 on each update.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class FollowUnitInterest : Interest
{
    EntityInfo target;
    TravelInterest travel_interest;

    // static unique id thing
    public override string GetName()
    {
        return "FollowUnitInterest_" + this.target.GetEntityKey();
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){  };
    }

    public FollowUnitInterest(EntityInfo _target)
    {
        this.target = _target;
    }


    // Sets all our fields
    public override void OnBecameActive()
    {
        var config = new TravelInterestConfig();
        config.finish_upon_reaching_target = false;
        // The unit halts within 1.5 of the entity and, by TravelInterest's threshold rule, moves
        // again once it is 2.25 or more away.
        config.stop_distance = 1.5f;
        this.travel_interest = this.brain.StartInterest(new TravelInterest(new ArborTarget(this.target.GetView().transform), config), this);
    }

    public override void OnUpdate()
    {
        this.travel_interest.priority = 1;
    }

    public override void OnCleanup()
    {
    }
}
