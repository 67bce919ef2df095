/*
 * Payload published on ArborEventBus when a unit loses hp to a hit. In CanTakeDamage, position is
 * the nearest point of the attacker's collider and damage_source is the attacker's entity name.
 */
using UnityEngine;

public class EventDamageTaken
{
    public string entity_name;
    public string entity_key;
    public string team_name;
    public int unit_type_id;
    public float damage_amount_taken;
    public string damage_source;
    public Vector3 position;

    public EventDamageTaken(string _entity_name, string _entity_key, string _team_name, int _unit_type, float _damage_amount, string _damage_source, Vector3 _position)
    {
        entity_name = _entity_name;
        entity_key = _entity_key;
        team_name = _team_name;
        unit_type_id = _unit_type;
        damage_amount_taken = _damage_amount;
        damage_source = _damage_source;
        position = _position;
    }
}
