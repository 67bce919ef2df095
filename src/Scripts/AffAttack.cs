/*
 * Attack menu action that only logs the request with the object's name when picked; it is always
 * offered and runs directly when it is the sole option.
 */
using RSG;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffAttack : Affordance {
    public override string GetDisplayName() {
        return "Attack";
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override void OnSelected() {
        ArborDebug.Log("Request to attack " + gameObject.name);
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return true;
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
