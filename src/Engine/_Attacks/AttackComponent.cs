using System.Collections.Generic;
using UnityEngine;


public abstract class AttackComponent : MonoBehaviour {
    protected bool should_stop = false;

    protected bool ShouldStop(){
        return should_stop || GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY;
    }


    //  When the attack component should stop and dissiapte. 
    public void Stop(){
        should_stop = true;
    }

    // Main entry point into an attack component
    public void SetTarget(ArborTarget _target) {
        targets.Clear();
        targets.Add(_target);
        should_stop = false;
    }
    public void SetTargets(List<ArborTarget> _targets) {
        targets = _targets;
        should_stop = false;
    }

    protected List<ArborTarget> targets = new List<ArborTarget>();
}
