/*
 * Spawns a prop when the object starts, reading the prop id from the first '?'-separated field of
 * the stored data string and placing it at the object's rounded x and z.
 */
using UnityEngine;
using System.Globalization;

public class IsPropSpawn : MonoBehaviour
{
    string data;

    public void SetData(string _data)
    {
        data = _data;
    }

    void Start()
    {
        string[] arguments = data.Split('?');
        string id = arguments[0];
        if (id.Trim() == "")
        {
            return;
        }

        // The whole unsplit data string, not just the id, is forwarded to the created prop.
        PropLuaProxy._Create(int.Parse(id, CultureInfo.InvariantCulture), Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z), data);
    }
}
