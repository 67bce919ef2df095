/*
 * Walks the unit to wherever the user clicks on walkable ground. Activation subscribes to the
 * click event once, and cleanup unsubscribes. Each click, ignored outside gameplay or during
 * dialogue, either retargets the current TravelInterest child or starts a new one.
 */
using System.Collections.Generic;
using UnityEngine;
using ArborJSON;

public class FollowUserDirectionInterest : Interest
{
    TravelInterest travel_interest;

    Subscription<EventWalkablePositionClicked> world_clicked_sub;

    // static unique id thing
    public override string GetName()
    {
        return "FollowUserDirection";
    }

    public override List<string> GetRequiredMutexesList()
    {
        return new List<string>(){  };
    }

    public FollowUserDirectionInterest()
    {
    }

    private void OnUserClicked(EventWalkablePositionClicked e)
    {
        if(GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY || CharacterStatusCanvas.IsRunningDialogue())
        {
            return;
        }
        // The 2D click position maps x to world x and y to world z, at a fixed height of 0.4.
        var pos = new Vector3(e.pos.x, 0.4f, e.pos.y);

        // make a new one if we don't have one or the goal has changed.
        if(this.travel_interest==null || this.travel_interest.is_finished)
        {
            var config = new TravelInterestConfig();
            config.finish_upon_reaching_target = true;
            config.stop_distance = 0.1f;
            this.travel_interest = this.brain.StartInterest(new TravelInterest(new ArborTarget(pos), config), this);
        }
        else
        {
            // Retargeting the unfinished child keeps a single travel child instead of stacking a
            // new one per click.
            this.travel_interest.target = new ArborTarget(pos);
        }
        // Set on both paths, so a clicked move carries a far higher priority than the 1 or
        // distance-based values the other interests here use.
        this.travel_interest.priority = 1000;
    }


    // Sets all our fields
    public override void OnBecameActive()
    {
        if(this.world_clicked_sub == null) {
            this.world_clicked_sub = ArborEventBus.Subscribe<EventWalkablePositionClicked>(this.OnUserClicked);

        }
    }

    public override void OnUpdate()
    {
        
    }

    public override void OnCleanup()
    {
        ArborEventBus.Unsubscribe(this.world_clicked_sub);
    }
}
