/*
 * Menu command that makes this unit follow the player by reusing or adding a ShouldFollowUnit
 * component and giving it the player's entity as its target.
 */
using RSG;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffCommandFollowMe : Affordance {
    public override string GetDisplayName() {
        return "Follow me!";
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        ShouldFollowUnit follow_unit = GetComponent<ShouldFollowUnit>();
        if (follow_unit == null) {
            // A freshly added component has no target when it is enabled, so nothing starts until
            // SetTarget launches the follow interest.
            follow_unit = gameObject.AddComponent<ShouldFollowUnit>();
        }
        follow_unit.SetTarget(Unit.GetEntityForPlayer());
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
