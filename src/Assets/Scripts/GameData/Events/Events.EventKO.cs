/*
 * Payload published on ArborEventBus when a unit is knocked out. CanTakeDamage fills location with
 * the unit's position and damage_dealt with the final hp loss, which is 0 for a cascaded KO.
 */
using UnityEngine;

public class EventKO
{
    public string entity_name;
    public string team_name;
    public int unit_type_id;
    public EntityInfo entity;
    public Vector3 location;
    public float damage_dealt;

    public EventKO(string _entity_name, string _team_name, int _unit_type_id, EntityInfo _entity, Vector3 _location, float _damage_dealt)
    {
        entity_name = _entity_name;
        team_name = _team_name;
        unit_type_id = _unit_type_id;
        entity = _entity;
        location = _location;
        damage_dealt = _damage_dealt;
    }
}
