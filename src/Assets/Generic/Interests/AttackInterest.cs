/*
 * Points every AttackComponent on the owning unit at one HasTeam target while the interest is
 * active, holding the "attack" mutex, and stops those components on cleanup. The interest finishes
 * as soon as the target reference reads null, checked both at activation and on every update.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackInterest : Interest
{
    HasTeam target; // gets set to null when the target is gone.
    string target_name;

    HashSet<AttackComponent> attacking_components = new HashSet<AttackComponent>();


    public AttackInterest(HasTeam _target)
    {
        this.target = _target;
        // The name is copied now so GetName still works after the target is destroyed.
        this.target_name = this.target.name;
    }

    // static unique id thing
    public override string GetName()
    {
        return "AttackInterest_" + this.target_name;
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){ "attack" };
    }

    public override void OnBecameActive()
    {
        if(this.target == null)
        {
            this.is_finished = true;
            return;
        }

        // The component set is captured here so OnCleanup stops exactly the components that were
        // given this target.
        this.attacking_components = this.brain.GetComponents<AttackComponent>().ToHashSet();

        if(this.brain.gameObject.name == "unit_2") ArborDebug.Log("HOLY MOLY ONBECAMEACTIVE " + this.target.name);
        foreach(var comp in this.attacking_components)
            comp.SetTarget(new ArborTarget(this.target.transform));
    }

    public override void OnUpdate()
    {
        if(this.target == null)
            this.is_finished = true;
    }

    public override void OnCleanup()
    {
        foreach(var comp in this.attacking_components)
            comp.Stop();
    }
}
