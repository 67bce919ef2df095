/*
 * Defend command that asks the player to pick a walkable cell, then starts a defend-position
 * interest at that cell on this unit's brain.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AffCommandMoveTo : Affordance {


    public override string GetDisplayName() {
        return "Defend at...";
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return true;
    }

    public override void OnSelected() {
        TDSelectionManager.RequestPositionFromPlayer(WaitForPlayerLocationSelection);
    }

    private DefendPositionInterest defend_position_interest;
    private void WaitForPlayerLocationSelection(Vector2Int chosen_walkable_location) {
        // The choice arrives later, so this component may already be destroyed by then; Unity's
        // null check catches that case.
        if (this == null) {
            return;
        }
        HasBrain brain = GetComponent<HasBrain>();
        // Ends the interest from an earlier order, so only the newest defend position stays
        // active.
        if (defend_position_interest != null) {
            defend_position_interest.is_finished = true;
        }
        defend_position_interest = brain.StartInterest<DefendPositionInterest>(new DefendPositionInterest(chosen_walkable_location));
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
