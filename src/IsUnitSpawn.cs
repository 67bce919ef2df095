/*
 * Parses a '?'-separated spawn string and, on start, creates a unit at the object's rounded x and
 * negated z.
 */
using UnityEngine;
using System.Globalization;

public class IsUnitSpawn : MonoBehaviour
{
    string unit_id = "";
    string team_id = "enemy";
    string component_sets;
    string parameters;

    public void SetData(string s)
    {
        // The whole string is trimmed and lowercased before splitting. For example,
        // "12?Player?sets" gives unit_id "12", team_id "player", component_sets "sets" and
        // parameters null; missing fields keep their defaults.
        string[] components = s.Trim().ToLowerInvariant().Split('?');

        if (components.Length > 0)
        {
            unit_id = components[0];
        }

        if (components.Length > 1)
        {
            team_id = components[1];
        }

        if (components.Length > 2)
        {
            component_sets = components[2];
        }

        if (components.Length > 3)
        {
            parameters = components[3];
        }
    }

    void Start()
    {
        // An empty first field, or no SetData call at all, leaves unit_id empty, so no unit is
        // spawned.
        if ((unit_id == null)||(unit_id == ""))
        {
            return;
        }

        UnitLuaProxy._Create(int.Parse(unit_id, CultureInfo.InvariantCulture), Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(-transform.position.z), false, team_id, component_sets, parameters, null);
    }
}
