/*
 * Event payload that carries the id of the character chosen on the select screen.
 */
using UnityEngine;

public class EventCharacterWasSelected
{

    public int character_id;

    public EventCharacterWasSelected( int _char_id )
    {
        character_id = _char_id;
    }
}
