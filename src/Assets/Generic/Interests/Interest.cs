/*
 * Base type for a unit's goals: subclasses supply a name, the mutexes they need, and hooks for
 * activation, per-update work and cleanup. They signal completion by setting is_finished, while
 * the brain, parent and priority fields are filled in from outside.
 */
using ArborJSON;
using System.Collections.Generic;
using UnityEngine;

public abstract class Interest
{
    public List<Interest> child_interests = new List<Interest>();
    public bool is_finished = false;
    public bool is_active = false;
    public DelegateVoidReturnInterestParam on_finished_callback = null;
    public Interest parent_interest = null;
    public HasBrain brain;
    public int priority;

    public abstract string GetName();
    public abstract List<string> GetRequiredMutexesList();
    public abstract void OnBecameActive();
    public abstract void OnUpdate();
    public abstract void OnCleanup();

    public int GetPriority()
    {
        return priority;
    }

    
}

public delegate void DelegateVoidReturnInterestParam(Interest interest);
