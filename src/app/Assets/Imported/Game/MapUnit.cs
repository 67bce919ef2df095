/*
 * Sets up a map character's looks once the config data is refreshed, then keeps every copy not
 * named map_unit facing the object that is.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapUnit : MonoBehaviour {

    public int unit_id = -1;

    // Use this for initialization
    void Start () {
        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    void _OnConfigRefreshed()
    {
        // Unregistering first makes this handler run only once per registration.
        ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefreshed);
        // -1 means no id was set through SetUnitID or the inspector, so the unit of the selected
        // character is used.
        if (unit_id == -1)
        {
            int n = Character.GetSelectedCharacterID();

            // Any character id below zero falls back to 5.
            if(n <= -1)
            {
                n = 5; //allow us to test the main sequence main menu animations; would normally be num_cpus...
            }

            unit_id = Character.GetUnitIDForCharacter(n);
        }


        Dictionary<string, string> datpack = Unit.GetAestheticPackForUnit(unit_id);
        transform.FindDescendentWithName("character").GetComponent<UnitCharacterVisuals>().SetNewAesthetics(datpack);
    }

    public void SetUnitID(int _unit_id)
    {
        unit_id = _unit_id;

    }

    // Update is called once per frame
    void Update () {

        // The object named map_unit is the one the others turn toward; when the x positions are
        // equal, the facing is left as it is.
        if(gameObject.name == "map_unit")
        {
            return;
        }

        Vector3 target_pos = GameObject.Find("map_unit").transform.position;
        if(target_pos.x < transform.position.x)
        {
            transform.FindDescendentWithName("character").GetComponent<UnitCharacterVisuals>().BumpFacingDirection(Vector3.left);
        }
        else if(target_pos.x > transform.position.x)
        {
            transform.FindDescendentWithName("character").GetComponent<UnitCharacterVisuals>().BumpFacingDirection(Vector3.right);
        }
	}
}
