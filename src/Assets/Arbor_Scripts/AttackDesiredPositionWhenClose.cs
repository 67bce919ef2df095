/*
 * Each frame, compares the distance to the desired position: within 1.5 units it stops navigation
 * and requests a punch at that point, otherwise it lets navigation resume; disabling this
 * component also restores navigation.
 */
using UnityEngine;

public class AttackDesiredPositionWhenClose : MonoBehaviour {
	private CanPunch cp;
	private HasDesiredPosition desired_pos;
	private UnitNavigation unit_nav;

	void Awake() {
		cp = GetComponent<CanPunch>();
		desired_pos = GetComponent<HasDesiredPosition>();
		unit_nav = GetComponent<UnitNavigation>();
	}

	// Update is called once per frame
	void Update() {
		Vector3 desired_pos_3d = desired_pos.GetDesiredPosition();
		float dist = Vector3.Distance(transform.position, desired_pos_3d);
		float min_dist = 1.5f;
		// A distance of exactly zero counts as not close, so no attack is requested and navigation
		// stays on.
		if (dist <= min_dist && dist != 0) {
			if (unit_nav != null) {
				unit_nav.enabled = false;
			}
			cp.RequestAttack(new ArborTarget(desired_pos_3d));
		} else {
			if (unit_nav != null) {
				unit_nav.enabled = true;
			}
		}
	}

	private void OnDisable() {
		if (unit_nav != null) {
			unit_nav.enabled = true;
		}
	}
}
