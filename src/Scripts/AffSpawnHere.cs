/*
 * Two-level spawn menu. The first level lists config sheets tagged gameplay_physical, and the
 * second lists each row of the chosen sheet by display_name. Picking a row creates that entity at
 * the currently selected grid cell. Menus stay open after a pick, so several entities can be
 * spawned one after another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using RSG;
using MoonSharp.Interpreter;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class AffSpawnHere : Affordance {
    public override string GetDisplayName() {
        return "Spawn Here...";
    }

    public override bool ShouldBeAvailable() {
        return true;
    }

    public override bool ShouldExecuteWithoutMenuIfOnlyAffordance() {
        return false;
    }

    public override void OnSelected() {
        List<string> sheet_names = ArborConfig.GetAllSheetNames();
        List<string> names = new List<string>();
        List<Action> callbacks = new List<Action>();

        foreach (string sheet_name in sheet_names) {
            HashSet<string> tags = ArborConfig.GetSheetTags(sheet_name);
            if (tags.Contains("gameplay_physical")) {
                names.Add(sheet_name);
                // sheet_name is a fresh variable on each iteration, so each callback opens its own
                // sheet.
                callbacks.Add(() => {
                    _OnClickSheet(sheet_name);
                });
            }
        }

        ArborUIManager.SimpleMenu(null, names, callbacks, "spawn_here", false, true, 200f, 0f, false, false);
    }

    private static string previous_selection = null;
    private static Action previous_selection_callback = null;
    private void _OnClickSheet(string sheet_name) {
        List<string> names = new List<string>();
        List<Action> callbacks = new List<Action>();

        // Reads at most 100 header columns and 500 rows of the sheet; rows are keyed by id.
        Dictionary<string, Dictionary<string, string>> table = ArborConfig.ParseLargeDatabaseSTR(sheet_name, headers_to_scan: 100, rows_to_scan: 500);
        foreach (string id in table.Keys) {
            names.Add(table[id]["display_name"]);
            callbacks.Add(() => {
                _SpawnEntity(table[id], sheet_name);
            });
        }

        ArborUIManager.SimpleMenu(null, names, callbacks, "spawn_here", false, true, 200f, 0f, false, false);
    }

    private void _SpawnEntity(Dictionary<string, string> entity, string sheet_name) {
        Vector2 target = TDSelectionManager.GetSeletedGridCell();

        if (sheet_name == "units") {
            // Units and towers get the negated y of the selected cell, while items get it
            // unchanged; a sheet other than these three spawns nothing. The id is parsed with the
            // invariant culture.
            UnitLuaProxy._Create(int.Parse(entity["id"], CultureInfo.InvariantCulture), (int)target.x, -(int)target.y, false, entity["id"], null, null, null);
        } else if (sheet_name == "towers") {
            TowerLuaProxy._Create(int.Parse(entity["id"], CultureInfo.InvariantCulture), (int)target.x, -(int)target.y, false, entity["id"]);
        } else if (sheet_name == "items") {
            ItemLuaProxy._Create(int.Parse(entity["id"], CultureInfo.InvariantCulture), (int)target.x, (int)target.y, 1, "");
        }
    }

    public override bool ShouldCloseAfterSelected() {
        return false;
    }
}
