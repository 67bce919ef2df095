/*
 * Runs a set of prioritised behaviours ("interests") for one game object and arbitrates named
 * mutexes between them. StartInterest only queues an interest. The next Update moves it into the
 * running set, tries to claim its mutexes, activates it on success and calls OnUpdate every frame
 * while it stays active. A higher-priority claim deactivates the current owner and its children,
 * which keep retrying the claim on later turns. Finished or throwing interests are collected and
 * torn down after the update loop by EndInterest, which ends children first, fires the callback
 * and releases mutexes. The two mutex maps, plus JSON and text debug summaries, describe the same
 * ownership state.
 */
using System;
using System.Collections.Generic;
using ArborJSON;
using UnityEngine;

public class HasBrain : MonoBehaviour
{
    HashSet<Interest> new_interests = new HashSet<Interest>();
    HashSet<Interest> running_interests = new HashSet<Interest>();
    HashSet<Interest> ending_interests = new HashSet<Interest>();
    /// <summary>
    /// Current owner of each mutex name; holding an entry here is what makes a mutex taken.
    /// </summary>
    Dictionary<string, Interest> mutex_to_interest = new Dictionary<string, Interest>();
    /// <summary>
    /// Mutexes each interest claimed; after a steal this list can still name mutexes now owned by
    /// someone else.
    /// </summary>
    Dictionary<Interest, List<string>> interest_to_mutex = new Dictionary<Interest, List<string>>();

    public string debug_interests_summary = "";
    public string debug_mutex_summary = "";

    /// <summary>
    /// Two passes: first reject if any required mutex is held by an owner of equal or higher
    /// priority, then take every mutex. For example, a holder at priority 5 loses to a requester at
    /// 7, but a requester at 5 is refused because ties favour the holder.
    /// </summary>
    public bool ClaimInterestMutexes(Interest interest)
    {
        // first, check if we need to steal from a lower priority interest.
        List<string> mutexes_list = interest.GetRequiredMutexesList();
        foreach(string mutex in mutexes_list)
        {
            var owner = mutex_to_interest.ContainsKey(mutex) ? mutex_to_interest[mutex] : null;
            if(owner != null)
            {
                if(owner.GetPriority() >= interest.GetPriority())
                    return false;
            }
        }

        // Replaces any earlier list for this interest rather than appending to it.
        this.interest_to_mutex[interest] = new List<string>();

        foreach(string mutex in interest.GetRequiredMutexesList())
        {
            var owner = mutex_to_interest.ContainsKey(mutex) ? mutex_to_interest[mutex] : null;
            // A stolen-from interest and its whole subtree become inactive but stay running, so
            // they try to reclaim on their next turn.
            if(owner != null && owner != interest)
            {
                ArborDebug.Log("[brain] " + this.gameObject.name + " INTERRUPT");
                var existing_interest = mutex_to_interest[mutex];
                DeactivateInterest(existing_interest);
            }

            mutex_to_interest[mutex] = interest;
            this.interest_to_mutex[interest].Add(mutex);
        }

        return true;
    }

    /// <summary>
    /// Only clears is_active recursively; mutexes and running membership are left alone.
    /// </summary>
    private void DeactivateInterest(Interest interest)
    {
        interest.is_active = false;
        foreach(var child_interest in interest.child_interests)
        {
            DeactivateInterest(child_interest);
        }
    }

    public void UnclaimInterestMutexes(Interest interest)
    {

        if(!this.interest_to_mutex.ContainsKey(interest))
            return;
        if(this.gameObject.name == "unit_2") ArborDebug.Log("HOLY MOLY Unclaiming all mutexes");
        HashSet<string> mutexes_to_unclaim = new HashSet<string>();
        foreach(var mutex in this.interest_to_mutex[interest])
        {
            mutexes_to_unclaim.Add(mutex);
        }

        foreach(var mutex in mutexes_to_unclaim)
        {
            // The ownership check stops an interest whose mutex was stolen from releasing the new
            // owner's claim.
            if(this.mutex_to_interest.ContainsKey(mutex) && this.mutex_to_interest[mutex] == interest)
                this.mutex_to_interest.Remove(mutex);
            this.interest_to_mutex[interest].Remove(mutex);
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        // A root interest with no parent; it enters the running set on the first Update.
        var defeat_opponents = StartInterest<DefeatOpponentsInterest>(new DefeatOpponentsInterest(), null);
    }

    // Update is called once per frame
    void Update()
    {
        // start new ones
        foreach(var interest in new_interests)
        {
            this.running_interests.Add(interest);
        }
        new_interests.Clear();

        // update running ones.
        foreach(var interest in this.running_interests)
        {
            if(interest == null)
            {
                ending_interests.Add(interest);
                continue;
            }
            try
            {
                // Finished interests are only collected here and are ended after the loop, which
                // again avoids editing the set during enumeration.
                if(interest.is_finished)
                {
                    this.ending_interests.Add(interest);
                }
                if(this.ending_interests.Contains(interest))
                    continue;

                // An inactive interest retries its claim every frame until it succeeds or
                // finishes.
                if(!interest.is_active)
                {
                    // first, did we claim the mutexes? It could have failed!
                    bool claim_success = ClaimInterestMutexes(interest);
                    if(claim_success)
                    {
                        interest.is_active = true;
                        interest.OnBecameActive();
                    }
                }

                if(interest.is_active)
                {
                    interest.OnUpdate();
                }
            }
            catch(Exception e)
            {
                ArborDebug.LogWarning("[HasBrain.Update] Encountered issue while updating or launching interest [" + interest.GetName() + "] "
                    + e.Message + " " + e.StackTrace);
                // Marking it finished defers its teardown to the next frame's check.
                interest.is_finished = true;
            }
        }

        // Anything to end?
        foreach(var interest in ending_interests)
        {
            this.running_interests.Remove(interest);
            this.EndInterest(interest);
        }
        // stop ending em
        ending_interests.Clear();
    }

    private void _DoDebugSummaries()
    {
        _DoDebugMutexSummary();
        _DoDebugInterestHierarchySummary();
    }
    private void _DoDebugMutexSummary()
    {
        string mutex_info = "";
        mutex_info += "==Mutexes and owners==\n";
        foreach(var mutex in this.mutex_to_interest.Keys)
        {
            mutex_info += mutex + " : " + this.mutex_to_interest[mutex].GetName() + "\n";
        }
        this.debug_mutex_summary = mutex_info;
    }

    private void _DoDebugInterestHierarchySummary()
    {
        var interest_nodes = new JSONObject();
        // Who are all the owners?
        var owners = new List<Interest>();
        foreach(var interest in this.running_interests)
        {
            if(interest.parent_interest == null)
                owners.Add(interest);
        }
        // now digest them, all children are nested in their parents.
        var owner_nodes = new JSONArray();
        foreach(var owner in owners)
        {
            var owner_node = NodifyInterest(owner);
            owner_nodes.Add(owner_node);
        }
        interest_nodes["interests"] = owner_nodes;

        this.debug_interests_summary = interest_nodes.ToString();
    }

    /// <summary>
    /// Builds a nested node per interest. mutex_owned is a comma-terminated list such as
    /// "move,attack," and may include mutexes already taken over by others.
    /// </summary>
    JSONObject NodifyInterest(Interest interest)
    {
        var node = new JSONObject();

        node["name"] = interest.GetName();
        node["is_active"] = interest.is_active;
        node["is_finished"] = interest.is_finished;
        node["priority"] = interest.GetPriority();
        string mutex_owned = "";
        if(this.interest_to_mutex.ContainsKey(interest))
        {
            foreach(string mutex in this.interest_to_mutex[interest])
            {
                mutex_owned += mutex + ",";
            }
        }
        node["mutex_owned"] = mutex_owned;

        var child_nodes = new JSONArray();
        foreach(Interest child in interest.child_interests)
        {
            var child_node = NodifyInterest(child);
            child_nodes.Add(child_node);
        }
        node["child_interests"] = child_nodes;

        return node;
    }


    private string DebugSnapshotRunningInterests()
    {
        string snap = "Running interests : " + this.running_interests.Count + "\n";
        foreach(var interest in this.running_interests)
        {
            snap += interest.GetName() + "\n";
            snap += "children : " + interest.child_interests.Count + "\n"; 
        }
        return snap;
    }

    private void EndInterest(Interest interest)
    {
        this.running_interests.Remove(interest);
        // OnCleanup runs before the children are ended, the callback fires and the mutexes are
        // released.
        interest.OnCleanup();


        interest.is_finished = true;

        // Copied because each recursive EndInterest removes the child from this same
        // child_interests collection, which would otherwise change during enumeration.
        HashSet<Interest> subs = new HashSet<Interest>();
        foreach(Interest sub in interest.child_interests)
        {
            subs.Add(sub);
        }
        foreach(Interest sub in subs)
        {
            this.EndInterest(sub);
        }

        if(interest.on_finished_callback != null)
        {
            interest.on_finished_callback(interest);
        }

        UnclaimInterestMutexes(interest);
        interest.is_active = false;

        // Detaching from the parent last keeps the parent's list intact while it is iterated in an
        // outer EndInterest.
        if(interest.parent_interest!=null)
            interest.parent_interest.child_interests.Remove(interest);
    }

    public T StartInterest<T>(T interest, Interest parent_interest = null) where T : Interest
    {
        interest.brain = this;
        this.new_interests.Add(interest);
        // The parent link is set only once, so starting the same interest twice under a parent
        // does not duplicate the child entry.
        if(parent_interest!=null && !parent_interest.child_interests.Contains(interest))
        {
            parent_interest.child_interests.Add(interest);
            interest.parent_interest = parent_interest;
        }
        return interest;
    }
}
