/*
 * Stores a team name and an entity name together through SetTeam and caches the team name's string
 * hash; until SetTeam runs, the hash is -1 and both names are null.
 */
using UnityEngine;

public class HasLooseTeamAffiliation : MonoBehaviour
{
    private string team_name;
    private string entity_name;

    private int team_hashcode = -1;

    public void SetTeam(string t, string _entity_name)
    {
        team_name = t;
        entity_name = _entity_name;
        team_hashcode = team_name.GetHashCode();
    }

    public string GetTeamName()
    {
        return team_name;
    }

    public int GetTeamHash()
    {
        return team_hashcode;
    }

    public string GetEntityName()
    {
        return entity_name;
    }
}
