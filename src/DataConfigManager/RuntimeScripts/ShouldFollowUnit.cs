/*
 * Runs a follow-unit interest on the entity's brain toward a target entity. The interest starts
 * when a target is set or the component is re-enabled, and is marked finished when the component
 * is disabled.
 */
using UnityEngine;

public class ShouldFollowUnit : MonoBehaviour {
    private HasBrain brain;
    private Interest interest;

    private EntityInfo target;

    public void SetTarget(EntityInfo _target) {
        target = _target;
        // While an earlier interest is still running, only the stored target changes and no new
        // interest is started.
        if (interest == null || interest.is_finished) {
            Launch();
        }
    }

    private void Launch() {
        interest = brain.StartInterest<FollowUnitInterest>(new FollowUnitInterest(target));
    }


    private void OnEnable() {
        if (target == null) {
            return;
        }
        Launch();
    }

    private void OnDisable() {
        interest.is_finished = true;
    }

    private void Awake() {
        brain = this.GetComponent<HasBrain>();
    }
}
