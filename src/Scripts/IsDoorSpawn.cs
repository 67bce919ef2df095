/*
 * On start, instantiates the "door" prefab at this object's position and hands it the stored
 * argument string; a blank string spawns nothing.
 */
using UnityEngine;

public class IsDoorSpawn : MonoBehaviour
{
    string args;

    public void SetData(string _args)
    {
        args = _args;
    }

    void Start()
    {
        if (args.Trim() == "")
        {
            return;
        }

        GameObject door_instance = GameObject.Instantiate(PrefabBank.GetPrefab("door"));
        door_instance.GetComponent<Door>().SetData(args);
        door_instance.transform.position = transform.position;

    }
}
