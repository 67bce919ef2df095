/*
 * Turns the unit's character visuals left or right to face another entity, the player's entity by
 * default. It takes both the movement and attack mutexes at priority -1, and finishes once the
 * target or its view is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class WatchUnitInterest : Interest
{
    UnitCharacterVisuals visuals;

    EntityInfo target;
    string target_name = "";

    // static unique id thing
    public override string GetName()
    {
        // The view's name is cached so the name stays the same after the view disappears.
        if(this.target != null && this.target.GetView() != null)
            this.target_name = this.target.GetView().name;
        return "WatchUnitInterest_" + this.target_name;
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){ "movement", "attack" };
    }

    public WatchUnitInterest(EntityInfo _target = null)
    {
        if(_target == null)
            _target = Unit.GetEntityForPlayer();
        this.target = _target;
    }


    // Sets all our fields
    public override void OnBecameActive()
    {
        var f = brain.transform.FindDescendentWithName("character");
        this.visuals = f.GetComponent<UnitCharacterVisuals>();
        this.priority = -1;
    }

    public override void OnUpdate()
    {
        if(this.target == null || this.target.GetView() == null)
        {
            this.is_finished = true;
            return;
        }


        Vector3 toTarget = target.GetView().transform.position - brain.transform.position;
        // Only the horizontal x gap matters: at -2 the unit faces left, while gaps within 0.5
        // either way leave facing unchanged.
        if(Mathf.Abs(toTarget.x) > 0.5f) // dont bother if its within a small degree
        {
            if(toTarget.x > 0)
            {
                this.visuals.BumpFacingDirection(Vector3.right);
            }
            else
            {
                this.visuals.BumpFacingDirection(Vector3.left);
            }
        }
    }

    public override void OnCleanup()
    {
    }
}
