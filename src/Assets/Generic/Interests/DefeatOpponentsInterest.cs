/*
 * Keeps one DefeatOpponentInterest running for each opponent the unit's team can see. On
 * activation and every update, except outside gameplay or during dialogue, newly visible opponents
 * get a child interest and join the tracked set. When any child finishes, the set is pruned of
 * opponents that are gone or now share this team, so they can be picked up again later.
 * OnBecameActive must fill the team field before the first refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class DefeatOpponentsInterest : Interest
{
    HasTeam team;
    HashSet<HasTeam> opponents = new HashSet<HasTeam>();

    // static unique id thing
    public override string GetName()
    {
        return "DefeatOpponents";
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){  };
    }


    private void RefreshInterests()
    {
        if(GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY || CharacterStatusCanvas.IsRunningDialogue())
        {
            return;
        }
        // Add interests for any new opponents
        foreach(var opponent in team.GetVisibleOpponents())
        {
            // The set keeps a second child from starting for an opponent that already has one.
            if(!this.opponents.Contains(opponent))
            {
                var interest = this.brain.StartInterest(new DefeatOpponentInterest(opponent), this);
                interest.on_finished_callback += OnSubInterestFinished;
                this.opponents.Add(opponent);
            }
        }
    }

    private void OnSubInterestFinished(Interest interest)
    {
        // get rid of any dead opponents
        var opponents_to_remove = new HashSet<HasTeam>();
        // The finished interest itself is not inspected; the whole set is rescanned.
        foreach(var opponent in this.opponents)
        {
            if(opponent == null || opponent.GetTeamHash() == this.team.GetTeamHash())
            {
                opponents_to_remove.Add(opponent);
            }
        }

        foreach(var opponent in opponents_to_remove)
        {
            this.opponents.Remove(opponent);
        }
    }

    // Sets all our fields
    public override void OnBecameActive()
    {
        team = this.brain.GetComponent<HasTeam>();
        RefreshInterests();
    }

    public override void OnUpdate()
    {
        RefreshInterests();
    }

    public override void OnCleanup()
    {
    }
}
