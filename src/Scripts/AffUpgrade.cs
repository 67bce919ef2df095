/*
 * Upgrade action that charges the player an exponentially rising amount of an inventory item and
 * multiplies the tower's stats once paid.
 */
using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffUpgrade : Affordance {
    private HasData tower_data;
    private float tower_type_cost = 10;

    public override string GetDisplayName() {
        tower_data = gameObject.GetComponent<HasData>();
        // tower_data is cached here, so the label must be built before OnSelected runs.
        tower_type_cost = Mathf.RoundToInt(tower_data.GetDatumFloat("cst"));

        int grade = tower_data.GetDatumInt("grade");
        return "Upgrade (" + CalculateUpgradeCost(grade + 1) + ")";
    }

    private int CalculateUpgradeCost(int desired_grade) {
        // Base cost plus e^(0.25·grade): with cst 10, grade 0 asks 10+1.28≈11, and grade 3 asks
        // 10+e≈13.
        return Mathf.RoundToInt((float)tower_type_cost + Mathf.Exp(0.25f * desired_grade));
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        int grade = tower_data.GetDatumInt("grade");
        int cost = CalculateUpgradeCost(grade + 1);

        int current_souls = Item.GetItemCount(Unit.GetEntityForPlayer(), 7);
        // With too few items, nothing is charged or changed.
        if (current_souls < cost) {
            return;
        }
        Item.ChangeItemInInventory(Unit.GetEntityForPlayer(), 7, -cost);


        // atk, dst and spd double, while cld halves.
        UpgradeStat("atk", 2f);
        UpgradeStat("cld", 0.5f);
        UpgradeStat("dst", 2f);
        UpgradeStat("spd", 2f);
    }

    private void UpgradeStat(string stat_code, float factor) {
        tower_data.SetDatum(stat_code, tower_data.GetDatumFloat(stat_code) * factor);
    }

    public override bool ShouldCloseAfterSelected() {
        return true;
    }
}
