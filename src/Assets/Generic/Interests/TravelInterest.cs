/*
 * Moves a unit toward an ArborTarget through its UnitNavigation while holding the "movement"
 * mutex. Each update it rereads the target position, stops or resumes navigation using two
 * separate thresholds, and can nudge the goal onto a small ring shared by travellers to the same
 * target. It finishes when the target is gone, when it is reached if so configured, or when the
 * unit is beyond the maximum distance. Cleanup removes the instance from the shared ring lists.
 */
using System.Collections.Generic;
using UnityEngine;
public class TravelInterestConfig
{
    public bool finish_upon_reaching_target = false;
    
    /// <summary>
    /// When true, units close to the same target spread around it instead of converging on one
    /// point.
    /// </summary>
    public bool spread_out_around_target = false;
    public float stop_distance = 1.5f;
    public float limit_distance_max = 1000f;
}

public class TravelInterest : Interest
{
    /// <summary>
    /// Shared across all instances: each target key lists the travellers crowding it, and a
    /// traveller's position in that list picks its slot on the ring.
    /// </summary>
    static Dictionary<ArborTarget, List<TravelInterest>> target_to_crowd = new Dictionary<ArborTarget, List<TravelInterest>>();

    public ArborTarget target;
    private TravelInterestConfig config;
    private UnitNavigation nav;
    Vector3 effective_target = Vector3.zero;


    public TravelInterest(ArborTarget _target, TravelInterestConfig _config)
    {
        this.target = _target;
        this.config = _config;
    }

    // static unique id thing
    public override string GetName()
    {
        return "TravelInterest_" + this.target.GetDescription();
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){ "movement" };
    }

    public override void OnBecameActive()
    {
        this.nav = this.brain.GetComponent<UnitNavigation>();

        if(this.target != null && this.target.GetPosition() != null)
            this.nav.SetDesiredPos(this.target.GetPosition().position);
    }

    public override void OnUpdate()
    {
        if(this.target == null || this.target.GetPosition() == null)
        {
            this.is_finished = true;
            this.nav.Stop();
            return;
        }
        this.effective_target = this.target.GetPosition().position;
        float distance_to_real_target = Vector3.Distance(this.brain.transform.position, this.effective_target);

        if(this.config.spread_out_around_target)
        {
            var offset = GetCrowdOffset(distance_to_real_target);
            this.effective_target += offset;
        }

        // Distances are measured to the real target, not to the offset point. Navigation stops
        // below stop_distance but resumes only at 1.5 times it. With a stop distance of 1.5, the
        // unit stops below 1.5 and restarts at 2.25, and in between navigation is left as it is,
        // so the unit does not toggle every frame near the edge.
        if(distance_to_real_target < this.config.stop_distance)
        {
            this.nav.Stop();
            if(this.config.finish_upon_reaching_target)
                this.is_finished = true;
        }
        else if(distance_to_real_target >= this.config.stop_distance * 1.5f)
        {
            this.nav.SetDesiredPos(this.effective_target);
        }

        // They stuck or something? 
        if(distance_to_real_target > this.config.limit_distance_max)
        {
            this.is_finished=true;
        }
    }

    Vector3 GetCrowdOffset(float distance_to_real_target)
    {
        // Offsets apply only within 3 units, so distant travellers head straight for the target.
        if(distance_to_real_target > 3f)
        {
            return Vector3.zero;
        }
        if(!target_to_crowd.ContainsKey(this.target))
        {
            target_to_crowd[this.target] = new List<TravelInterest>();
        }

        // index and count are "sticky" (unless our target dies)
        if(!target_to_crowd[this.target].Contains(this)) {
            target_to_crowd[this.target].Add(this);
        }

        int index = target_to_crowd[this.target].IndexOf(this);
        int count = target_to_crowd[this.target].Count;
        if(count <= 0) 
            return Vector3.zero;
        // Slots are evenly spaced: with 4 travellers, index 1 gets an angle of π/2 and an offset
        // of (0, 0, 0.25).
        float angle = ((float)index / (float)count) * Mathf.PI * 2;
        return (new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle))) * 0.25f;

    }

    public override void OnCleanup()
    {
        // remove us from all data structures
        foreach(var target in target_to_crowd.Keys)
        {
            target_to_crowd[target].Remove(this);
        }
    }
}
