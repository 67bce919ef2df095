/*
 * Keeps a follow-user-direction interest running on the entity's brain exactly while this
 * component is enabled, using the brain that Awake cached first.
 */
using UnityEngine;

public class ShouldFollowUserDirection : MonoBehaviour {
    private HasBrain brain;
    private Interest interest;
    private void OnEnable() {
        interest = brain.StartInterest<FollowUserDirectionInterest>(new FollowUserDirectionInterest());
    }

    private void OnDisable() {
        interest.is_finished = true;
    }

    private void Awake() {
        brain = this.GetComponent<HasBrain>();
    }
}
