/*
 * Shows one entity's portrait and its upgradeable stats in a Unity UI panel. Create instantiates
 * the "unit_stat_view" prefab and calls SetEntity, which stores the entity, picks a unit or tower
 * sprite and then calls RefreshStats. RefreshStats reads the associated_entity that SetEntity
 * stored, so it must not run before SetEntity. The presence of the "is_tower" datum decides both
 * the sprite source and the spreadsheet tab.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using System.Globalization;
using System.Diagnostics;

public class UnitStatView : MonoBehaviour
{
    /// <summary>
    /// Filled in list order, one stat per slot. Slots left over are deactivated, and stats beyond
    /// the slot count are not shown.
    /// </summary>
    public List<RectTransform> stat_slots = new List<RectTransform>();
    public Image character_sprite;
    public RectTransform spotlight;
    EntityInfo associated_entity;

    void Start() { }

    void Update()
    {
    }

    public void SetEntity(EntityInfo data)
    {
        associated_entity = data;

        Sprite sprite_to_use = null;

        // Only the presence of "is_tower" matters, not its value. A unit looks up its idle sprite
        // by the string id. A tower parses the id as an invariant-culture int and uses the
        // "standard" aesthetic entry.
        if (!associated_entity.HasDatum("is_tower"))
        {
            // This is a static unit.

            sprite_to_use = Unit.GetIdleSpriteForUnit(associated_entity.GetDatumString("id"));
        }
        else if (associated_entity.HasDatum("is_tower"))
        {
            // This is a tower.

            sprite_to_use = ArborConfig.GetSprite(Tower.GetTowerAestheticData(int.Parse(associated_entity.GetDatumString("id"), CultureInfo.InvariantCulture))["standard"], "tower_aesthetics");
        }

        // The image's RectTransform gets the size computed from the chosen sprite with 256 as the
        // argument.
        Vector2 normalized_size = TDUtilities.GetNormalizedSizeForSprite(sprite_to_use, 256);

        character_sprite.GetComponent<RectTransform>().sizeDelta = normalized_size;
        character_sprite.sprite = sprite_to_use;

        RefreshStats();
    }

    void RefreshStats()
    {
        // This is a hack-y means to grab the amount of stat columns, since I need it prior to grabbing the datum itself.
        HashSet<string> stat_names = new HashSet<string>();

        string tab_to_query = "units";
        // Same tower check as SetEntity, so the stat headers come from the sheet matching the
        // entity kind.
        if (associated_entity.HasDatum("is_tower"))
        {
            tab_to_query = "towers";
        }

        // Reads header row 4 across columns A to AV, which is 48 cells. The HashSet collapses
        // duplicate header names.
        ArborSpreadsheetQuery temp_query = ArborConfig.Query("A4:AV4", tab_to_query);
        for (int i = 0; i < temp_query.GetWidth(); i++)
        {
            stat_names.Add(temp_query.GetString(i, 0));
        }

        List<string> applicable_stats = new List<string>();

        // Look for columns that are stats that have progression data.
        foreach (string stat_name in stat_names)
        {
            if (Stat.Exists(stat_name))
            {
                string datum = Stat.GetDatumForStat(stat_name, "progression_equation_lua");

                // A stat counts only if its progression equation exists and contains "return".
                // Columns that are not stats, or have no equation, are skipped.
                if (datum != null && datum.Contains("return"))
                {
                    applicable_stats.Add(stat_name);
                }
            }
        }

        int i2 = 0;
        foreach (RectTransform stat_slot in stat_slots)
        {
            if (i2 >= applicable_stats.Count)
            {
                stat_slot.gameObject.SetActive(false);
            }
            else
            {
                string stat_name = applicable_stats[i2];
                string friendly_name = Stat.GetDatumForStat(stat_name, "display_name");
                string description = Stat.GetDatumForStat(stat_name, "description");
                string value = associated_entity.GetDatumString(stat_name);
                // The red line is the value after a rank up: the stat's progression equation at the next rank, from the sheet's base.
                string base_value = associated_entity.HasDatum("is_tower") ? Tower.GetTowerData(associated_entity.GetDatumInt("id"))[stat_name] : Unit.GetDatumForUnitType(associated_entity.GetDatumInt("id"), stat_name);
                string next_value = value;
                // With a null or empty base, the red line just repeats the current value.
                // Otherwise the Lua gets n = rank + 1, so rank 2 gives n = 3. It also gets base
                // parsed with invariant culture.
                if (base_value != null && base_value != "")
                {
                    next_value = ArborLuaManager.ExecuteLuaScript(Stat.GetDatumForStat(stat_name, "progression_equation_lua"), "stat_progression_" + stat_name, (script) =>
                    {
                        script.Globals["n"] = (object)(associated_entity.GetDatumFloat("rank") + 1);
                        script.Globals["base"] = (object)float.Parse(base_value, CultureInfo.InvariantCulture);
                    }).CastToString();
                }

                UnityEngine.Debug.Log("ORB LIVES ERROR 1");
                Sprite orb_sprite = ArborConfig.GetSprite(Stat.GetDatumForStat(stat_name, "orb_center"), "stats");
                UnityEngine.Debug.Log("ORB LIVES ERROR 2");

                stat_slot.GetComponent<Image>().sprite = orb_sprite;
                // Rich text shows the current value on the first line and the next-rank value in
                // red below it.
                stat_slot.FindDescendentWithName("Text").GetComponent<Text>().text = value + "\n<color=red>" + next_value + "</color>";

                stat_slot.GetComponent<Selectable>().SetTooltip(friendly_name + "\n<size=16>" + description + "</size>", 0.5f);

                // Advances only for filled slots, so applicable stats map onto slots in order.
                i2++;
            }
        }
    }

    public static GameObject Create(EntityInfo target_entity)
    {
        GameObject asset = Instantiate(PrefabBank.GetPrefab("unit_stat_view"));
        asset.GetComponent<UnitStatView>().SetEntity(target_entity);

        return asset;
    }
}
