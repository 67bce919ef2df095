/*
 * Sell action that shows the payout in its label and removes the tower at this object's rounded
 * grid cell, passing sell_fraction on to Tower.Remove.
 */
using System.Collections.Generic;

using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffSell : Affordance {
    private int original_cost;
    private float sell_fraction = 1f;

    public override string GetDisplayName() {
        HasData data = gameObject.GetComponent<HasData>();
        original_cost = Mathf.RoundToInt(data.GetDatumInt("original_cost"));
        // With sell_fraction at 1 the label shows the full original_cost, e.g. "Sell (+40)" for a
        // cost of 40.
        return "Sell (+" + Mathf.RoundToInt(original_cost * sell_fraction) + ")";
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        int x = Mathf.RoundToInt(transform.position.x);
        int z = Mathf.RoundToInt(transform.position.z);

        Tower.Remove(x, z, player_selling: true, player_sell_fraction: sell_fraction);
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
