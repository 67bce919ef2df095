/*
 * Hidden action that registers an hp set-value interrupt on the object's entity, so that writes to
 * hp pass through _hp_intercept.
 */
using System.Globalization;

using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffMakeInvincible : Affordance {
    public override string GetDisplayName() {
        return "Make Invincible";
    }

    public override bool ShouldBeAvailable() {
        return false;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        HasData data = GetComponent<HasData>();
        // An object without HasData, or without an entity, is left unchanged.
        if (data == null || data.GetEntity() == null) {
            return;
        }

        data.GetEntity().RegisterSetValueInterrupt("hp", _hp_intercept);
    }

    public object _hp_intercept(params object[] args) {
        // Both arguments arrive as strings and are parsed with the invariant culture, so '.'
        // decimals read the same on every locale; the parsed second value is returned.
        float.Parse((string)args[0], CultureInfo.InvariantCulture);
        float new_value = float.Parse((string)args[1], CultureInfo.InvariantCulture);

        return new_value;
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
