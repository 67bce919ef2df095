/*
 * Keeps static registries of the units in each team and the units each team can see as opponents,
 * and answers range and visibility queries from them. A unit's team is stored in its entity's
 * "team" datum, and a change-callback on that datum moves the unit between registries. OnEnable
 * and OnDisable also add the unit to the registries and remove it. A team named "npc" (ignoring
 * case and surrounding spaces) gets no opponents, and range queries skip npc units.
 */
using System.Collections.Generic;
using UnityEngine;

public class HasTeam : MonoBehaviour
{
    private HasVision vision;
    private EntityInfo _entity;

    /// <summary>
    /// Hash of the current team name, set only when the team datum changes; it stays -1 before
    /// that.
    /// </summary>
    private int team_hashcode = -1;
    /// <summary>
    /// When false, the unit is never added to other teams' opponent lists, so opponent queries
    /// cannot return it.
    /// </summary>
    public bool visible_to_opponents = true;


    /// <summary>
    /// Maps a team name to its registered members. Keys are exact strings, so "Player" and "player"
    /// are separate entries here even though the npc checks ignore case.
    /// </summary>
    private static Dictionary<string, List<HasTeam>> _teams = new Dictionary<string, List<HasTeam>>();
    /// <summary>
    /// Maps a team name to the visible members of every other team; _RegisterTeamMember and
    /// _UnregisterTeamMember keep it in step.
    /// </summary>
    private static Dictionary<string, List<HasTeam>> _opponents = new Dictionary<string, List<HasTeam>>();


    public static List<HasTeam> GetVisibleOpponentsWithinRange(string my_team, Vector3 pos, float dist, bool high_quality = false, string debug_info = "")
    {
        if (my_team.Trim().ToLowerInvariant() == "npc")
        {
            return new List<HasTeam>();
        }
        // The query point is moved to height 0.4, but opponent positions keep their own height, so
        // any vertical gap counts toward the distance.
        pos = new Vector3(pos.x, 0.4f, pos.z);
        IsSolid.GetSolidAtPoint(pos.x, pos.z);
        var opps = HasTeam.GetOpponents(my_team);
        var lower_opps = new List<HasTeam>();
        foreach(var opp in opps)
        {
            if (opp.GetTeamName().Trim().ToLowerInvariant() == "npc")
            {
                continue;
            }
            // The bound is inclusive: with dist 8, an opponent exactly 8 away is kept.
            if (Vector3.Distance(pos, opp.transform.position) <= dist)
            {
                // Without high_quality, range alone decides; with it, ArborAI.CheckForVisibility
                // must also pass.
                if(!high_quality)
                {
                    lower_opps.Add(opp);
                    continue;
                }
                if (ArborAI.CheckForVisibility(pos, opp.transform.position, 0.15f))
                {
                    lower_opps.Add(opp);
                }
            }
        }
        return lower_opps;
    }

    public static List<HasTeam> GetTeamMembers(string team_name)
    {
        if (!_teams.ContainsKey(team_name))
        {
            return new List<HasTeam>();
        }
        // Returns the registry's own list, not a copy, so changing it changes team membership.
        return _teams[team_name];
    }


    public List<HasTeam> GetTeammatesWithinDistance(float distance)
    {
        // Copied so that the removals below leave the shared registry untouched.
        var team_members = new List<HasTeam>(HasTeam.GetTeamMembers(this.GetTeamName()));
        var to_remove = new HashSet<HasTeam>();
        foreach(var team_member in team_members)
        {
            if(team_member==this)
            {
                // The unit itself is always dropped. Others are dropped at or beyond the distance,
                // so this bound is exclusive, unlike the opponent range check.
                to_remove.Add(team_member);
            }
            if(Vector3.Distance(this.transform.position,team_member.transform.position) >= distance)
            {
                to_remove.Add(team_member);
            }
        }
        foreach(var removal in to_remove)
        {
            team_members.Remove(removal);
        }
        return team_members;
    }

    public static List<HasTeam> GetOpponents(string team_name)
    {
        if (team_name.Trim().ToLowerInvariant() == "npc")
        {
            return new List<HasTeam>();
        }

        if (!_opponents.ContainsKey(team_name))
        {
            return new List<HasTeam>();
        }
        // This is also the live registry list.
        return _opponents[team_name];
    }

    public List<HasTeam> GetVisibleOpponents()
    {
        if (this.GetTeamName().Trim().ToLowerInvariant() == "npc")
        {
            return new List<HasTeam>();
        }

        if (this.vision == null)
        {
            return new List<HasTeam>();
        }
        List<HasTeam> lower;
        // Player-team units run the line-of-sight check; other teams use range only.
        if (this.GetTeamName().Trim().ToLowerInvariant() == "player")
        {
            lower = GetVisibleOpponentsWithinRange(this.GetTeamName(), transform.position, this.vision.GetSightDistance(), true);
        }
        else
        {
            lower = GetVisibleOpponentsWithinRange(this.GetTeamName(), transform.position, this.vision.GetSightDistance());
        }
        return lower;
    }


    /// <summary>
    /// Fetches the entity and subscribes to its "team" datum once, on first use. GetTeamName and
    /// SetTeamName call this too, so they work even before Start.
    /// </summary>
    private void InitEntityIfNecessary()
    {
        if(_entity != null)
        {
            return;
        }
        _entity = GetComponent<HasData>().GetEntity();
        _entity.RegisterForDatumChangeCallback
        (
            "team",
            _OnTeamChanged
        );
    }
    

    private void _OnTeamChanged(string new_value, string old_value, string entity_jey)
    {
        // The old team is left before the new one is joined, so the unit is never counted in both.
        _UnregisterTeamMember(old_value);
        team_hashcode = new_value.GetHashCode();
        _RegisterTeamMember(new_value);
    }

    private void Start()
    {
        vision = GetComponent<HasVision>();
        InitEntityIfNecessary();
    }

    public string GetTeamName()
    {
        InitEntityIfNecessary();
        return _entity.GetDatumString("team");
    }

    public void SetTeamName(string team_name)
    {
        InitEntityIfNecessary();
        _entity.SetDatum(
            "team",
            team_name
        );
    }

    public int GetTeamHash()
    {
        return team_hashcode;

    }

    /// <summary>
    /// The team this unit last registered with, read by OnDisable when the entity is no longer
    /// valid.
    /// </summary>
    string registered_team;

    /// <summary>
    /// Null or blank names are ignored. The first member of a new team builds that team's opponent
    /// list from the visible members of all other teams; then, if visible, this unit is appended to
    /// every other team's list. Example: an enemy unit registers first and gets an empty
    /// _opponents["enemy"]. A player unit then gets _opponents["player"] = [enemy unit] and is
    /// added to _opponents["enemy"].
    /// </summary>
    private void _RegisterTeamMember(string team_name)
    {
        if (team_name == null)
        {
            return;
        }
        if (team_name.Trim() == "")
        {
            return;
        }
        if (!_teams.ContainsKey(team_name))
        {
            _teams[team_name] = new List<HasTeam>();
        }
        _teams[team_name].Add(this);
        registered_team = team_name;
        if (!_opponents.ContainsKey(team_name))
        {
            _opponents[team_name] = new List<HasTeam>();
            foreach (string key in _teams.Keys)
            {
                if (key != team_name)
                {
                    foreach (HasTeam member in _teams[key])
                    {
                        if(member.visible_to_opponents)
                        {
                            _opponents[team_name].AddIfMissing(member);
                        }
                    }
                }
            }
        }

        if (visible_to_opponents)
        {
            foreach (string key in _opponents.Keys)
            {
                if (key != team_name)
                {
                    _opponents[key].Add(this);
                }
            }
        }
    }

    /// <summary>
    /// Expects team_name to be an existing key, because _teams is indexed directly. The unit is
    /// removed from opponent lists only when visible_to_opponents is set, which mirrors the
    /// condition under which it was added.
    /// </summary>
    private void _UnregisterTeamMember(string team_name)
    {
        if (team_name == null)
        {
            return;
        }
        if (team_name.Trim() == "")
        {
            return;
        }
        _teams[team_name].Remove(this);
        if (visible_to_opponents)
        {
            foreach (var key in _opponents.Keys)
            {
                _opponents[key].RemoveIfPresent(this);
            }
        }
    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, while _entity is still null, so the
        // first registration comes from the team-change callback; later re-enables register under
        // the current team.
        if(_entity != null)
        {
            _RegisterTeamMember(GetTeamName());
        }
    }

    private void OnDisable()
    {
        // a knocked-out unit's entity is gone before its view, so its team is the one it registered with
        _UnregisterTeamMember(_entity != null && _entity.IsValid() ? GetTeamName() : registered_team);
    }
}
