/*
 * Holds the unit at a grid cell by running a TravelInterest child toward it that does not finish
 * on arrival, and pins that child's priority to 1 on every update.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class DefendPositionInterest : Interest
{
    Vector2Int target;
    TravelInterest travel_interest;

    // static unique id thing
    public override string GetName()
    {
        return "DefendPositionInterest_" + this.target.ToString();
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){  };
    }

    public DefendPositionInterest(Vector2Int _target)
    {
        this.target = _target;
    }


    // Sets all our fields
    public override void OnBecameActive()
    {
        var config = new TravelInterestConfig();
        config.finish_upon_reaching_target = false;
        config.stop_distance = 0.25f;
        // The cell maps to the ground plane with its y as world z: cell (3, 5) becomes (3, 0, 5).
        this.travel_interest = this.brain.StartInterest(new TravelInterest(new ArborTarget(new Vector3(target.x, 0, target.y)), config), this);
    }

    public override void OnUpdate()
    {
        // Relies on OnBecameActive having created the child first.
        this.travel_interest.priority = 1;
    }

    public override void OnCleanup()
    {
    }
}
