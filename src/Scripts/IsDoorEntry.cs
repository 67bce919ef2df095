/*
 * Registers door entry points in a static map keyed first by stage id, then by entry id, so other
 * code can look up an entry's world position. SetData must run before Start, because Start files
 * the entry under whatever id it holds at that point (0 if never set).
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class IsDoorEntry : MonoBehaviour
{
    public static Dictionary<string, Dictionary<int, IsDoorEntry>> _door_entries = new Dictionary<string, Dictionary<int, IsDoorEntry>>();

    int entry_point_id;

    new string stage = "-1";

    public static Vector3 GetPositionOfDoorEntry(string stage_id, int door_entry_id)
    {
        // Missing keys are only logged; the indexing that follows still throws
        // KeyNotFoundException.
        if (!_door_entries.ContainsKey(stage_id))
        {
            ArborDebug.LogError($"[IsDoorEntry] We have no door entry in stage {stage_id}");
        }

        if (!_door_entries[stage_id].ContainsKey(door_entry_id))
        {
            ArborDebug.LogError($"[IsDoorEntry] We have no door entry with id {door_entry_id} in stage {stage_id}");
        }

        return _door_entries[stage_id][door_entry_id].transform.position;
    }

    public void SetData(string s)
    {
        if (s != null && s != "")
        {
            entry_point_id = int.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        stage = Stage.GetCurrentStageID();

        if (!_door_entries.ContainsKey(stage))
        {
            _door_entries[stage] = new Dictionary<int, IsDoorEntry>();
        }

        // A later entry with the same stage and id replaces the earlier one.
        _door_entries[stage][entry_point_id] = this;
    }
}
