/*
 * At start, creates a player-team tower from the stored id string at the object's rounded x and
 * negated z; a blank id spawns nothing.
 */
using UnityEngine;
using System.Globalization;

public class IsTowerSpawn : MonoBehaviour
{
    string id;

    public void SetData(string _id)
    {
        id = _id;
    }

    void Start()
    {
        if (id.Trim() == "")
        {
            return;
        }

        TowerLuaProxy._Create(int.Parse(id, CultureInfo.InvariantCulture), Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(-transform.position.z), false, "player");
    }

}
