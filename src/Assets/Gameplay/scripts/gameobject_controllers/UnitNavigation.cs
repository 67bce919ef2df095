/*
 * Moves a unit over the block grid toward desired_pos on each gameplay update. It writes its
 * position into HasData, picks an intermediate target effective_desired_pos, and steps toward it
 * at the unit's spd. The target is the goal itself when the goal is visible; otherwise it is the
 * next node of an A* path over IsSolid's block grid, skipping ahead to nodes already in sight.
 * While stepping, nearby teammates push the unit away with inverse-distance separation, and a
 * sidestep is blended in when that push turns it too far from its heading. SetDesiredPos starts
 * movement, and Stop freezes the unit in place and drops its path.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(HasData))]
public class UnitNavigation : MonoBehaviour
{
    /// <summary>
    /// Counts enabled navigators, kept up to date by OnEnable and OnDisable.
    /// </summary>
    public static int number_of_navigators = 0;
    /// <summary>
    /// The −999 placeholder is overwritten in Start with the spawn position.
    /// </summary>
    public Vector3 desired_pos = Vector3.one * -999f;
    public string debug_message = "";
    HasData data;
    HasTeam team;
    public Vector3 effective_desired_pos;
    public bool should_move = false;
    Collider coll;
    /// <summary>
    /// "random", read case-insensitively from the pathing datum, selects the randomised A* variant
    /// for units without IsPlayerAvatar.
    /// </summary>
    public string pathing_mode = "optimal";
    /// <summary>
    /// Drawn once in the range 0–2 and reused, so a unit keeps the same random variant on every
    /// replan.
    /// </summary>
    int random_num = -1;
    List<Transform> debug_path_visualization_dots = new List<Transform>();
    int spawn_frame;
    const int CHECK_FRAME = 15;
    bool first_expensive_check_done = false;
    bool debug_visualization_enabled = false;
    Transform debug_dot_desired_position;
    Transform debug_dot_effective_desired_pos;
    public void SetDesiredPos(Vector3 desired_p) { desired_pos = desired_p; should_move = true; }
    /// <summary>
    /// Resetting both targets to the current position as well as clearing the flag leaves nothing
    /// to resume toward.
    /// </summary>
    public void Stop() { desired_pos = transform.position; effective_desired_pos = transform.position; current_path = null; should_move = false; }

    public ArborPathResult current_path = null;
    public int path_index = 0;

    /// <summary>
    /// Registers with ArborTimeManager rather than using Update, so movement advances only on
    /// gameplay ticks.
    /// </summary>
    private void Start()
    {
        spawn_frame = Time.frameCount % CHECK_FRAME;
        data = GetComponent<HasData>();
        coll = GetComponent<Collider>();
        team = GetComponent<HasTeam>();
        desired_pos = transform.position;

        string pathing_mode_from_data = data.GetDatumString("pathing");
        if(pathing_mode_from_data != null && pathing_mode_from_data.Length > 0) { pathing_mode = pathing_mode_from_data.ToLowerInvariant().Trim(); }

        ArborTimeManager.RegisterOnGameplayUpdate(ArborGameplayUpdate);
    }



    /// <summary>
    /// Writes the coordinates before routing, so xpos, ypos and zpos hold the position at the start
    /// of this tick.
    /// </summary>
    void ArborGameplayUpdate()
    {
        if (data == null || !data.IsValid() || !this.enabled) { return; }

        data.SetDatum("xpos", transform.position.x);
        data.SetDatum("ypos", transform.position.y);
        data.SetDatum("zpos", transform.position.z);
        DoRouting();

        DoDebugVisualization();
    }

    

    private void OnEnable() { number_of_navigators++; }
    private void OnDisable() { number_of_navigators--; }
    private void OnDestroy()
    {
        ArborTimeManager.UnregisterOnGameplayUpdate(ArborGameplayUpdate);
    }


    private bool ShouldDoExpensiveOperation()
    {
        return true;    
    }

    public float DistanceFromNextNode()
    {
        return Vector3.Distance(transform.position, effective_desired_pos);
    }
    private void GenerateDesiredPositionBeeline()
    {
        // A beeline target keeps a fixed height of 0.4 regardless of the goal's y.
        effective_desired_pos = new Vector3(desired_pos.x, 0.4f, desired_pos.z);
    }
    private void GenerateDesiredPositionAStar()
    {        
        // The grid cell is the rounded x and z of the position.
        Vector2Int current_grid_pos = new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z));

        if(random_num == -1) { random_num = UnityEngine.Random.Range(0, 3); }

        // Replans when there is no path, when the last path failed, or when its final node is no
        // longer the goal's grid cell. A failed replan keeps the previous path.
        if (current_path == null || !current_path.success || current_path.path[current_path.path.Count-1] != HasDesiredPosition.GetDesiredGridPosition(desired_pos) || current_path.path.Count < 1)
        {
            path_index = 0;
            Vector2Int desired_grid_pos = new Vector2Int(Mathf.RoundToInt(desired_pos.x), Mathf.RoundToInt(desired_pos.z));

            ArborPathResult res = null;
            if(pathing_mode == "random" && GetComponent<IsPlayerAvatar>() == null) { res = ArborPath.FindPathASTAR2<IsSolid>(random_num, current_grid_pos, desired_grid_pos, IsSolid.GetBlockGrid()); }
            else { res = ArborPath.FindPathASTAR<IsSolid>(current_grid_pos, desired_grid_pos, IsSolid.GetBlockGrid()); }

            if (res != null && res.success)
            {
                current_path = res;
            }
        }

        // The target is the node after path_index, at the unit's current height.
        if(current_path != null && current_path.success && current_path.path.Count > 1 && current_path.path.Count > path_index + 1)
        {
            Vector2 v = current_path.path[path_index + 1];
            effective_desired_pos = new Vector3(v.x, transform.position.y, v.y);            
        }

        // Within the threshold (default 0.02) the unit snaps onto the node and advances. It then
        // scans ahead, setting path_index to i − 1 for each visible node i and stopping at the
        // first hidden one. At index 2, with nodes 4 and 5 visible but 6 hidden, the index becomes
        // 4, so node 5 is the next target.
        if(Vector3.Distance(transform.position, effective_desired_pos) <= ArborGlobals.GetFloat("unitnavigation_path_node_closeness_threshold",0.02f) && current_path != null && current_path.path != null)
        {
            transform.position = effective_desired_pos;
            if (path_index < current_path.path.Count - 1) { path_index++; }

            for (int i = path_index+1;i<current_path.path.Count;i++)
            {
                Vector2 v = current_path.path[i];
                Vector3 maybe_desired_pos = new Vector3(v.x, transform.position.y, v.y);
                if (ArborAI.CheckForVisibility(transform.position, HasDesiredPosition.GetDesiredGridPosition3D(maybe_desired_pos), 0.48f, true, gameObject.name)) { path_index = i - 1; }
                else { return; }
            }
        }
    }

    private void GenerateDesiredPosition()
    {
        // A clear line to the goal's grid cell skips A* entirely.
        if (ArborAI.CheckForVisibility(transform.position, HasDesiredPosition.GetDesiredGridPosition3D(desired_pos), 0.48f, true, gameObject.name))
        {
            debug_message = "beeline";
            GenerateDesiredPositionBeeline();
            return;
        }
        debug_message = "astar";
        GenerateDesiredPositionAStar();
    }
    private void GenerateDesiredPosition2()
    {
    }

    private void DoDebugVisualization()
    {
    }
    /// <summary>
    /// Speed is spd / 60 / 100 per tick: spd 300 gives 0.05 units. Up to 10 sub-steps let distance
    /// left over after reaching a target carry on toward the next target in the same tick.
    /// </summary>
    private void DoRouting()
    {
        if(!should_move) { return; }
        GenerateDesiredPosition();

        float meters_to_move = data.GetDatumFloat("spd") / 60 / 100;

        int i = 0;
        for (;i < 10 && meters_to_move > 0f;i++)
        {
            float distance = Vector3.Distance(effective_desired_pos, transform.position);
            Vector3 horizontal_direction = (effective_desired_pos - transform.position).normalized;

            if (distance <= meters_to_move)
            {
                // Snaps onto the target only when its cell is not solid, but the distance is
                // counted either way.
                if(!IsSolid.GetSolidAtPoint(Mathf.RoundToInt(effective_desired_pos.x), Mathf.RoundToInt(effective_desired_pos.z))) { transform.position = effective_desired_pos; }
                meters_to_move -= distance;
                GenerateDesiredPosition();
            }
            else
            {
                Vector3 result_direction = horizontal_direction.normalized;            

                float separation_distance = ArborGlobals.GetFloat("unitnavigation_boids_separation_distance",0.9f);
                Vector3 orthagonal_avoidance_direction = Vector3.zero;
                 if (team != null)
                 {
                     List<HasTeam> teammates_living_nearby = team.GetTeammatesWithinDistance(separation_distance);
                    foreach (HasTeam hv in teammates_living_nearby)
                    {
                        float distance_to_teammate = Vector3.Distance(transform.position, hv.transform.position);

                        // Nudges coincident units 0.01 along z so the division below never uses
                        // zero.
                        if (transform.position == hv.transform.position) { transform.position += (Vector3.forward * 0.01f); distance_to_teammate = Vector3.Distance(transform.position, hv.transform.position); }

                        // The offset divided by d² has magnitude 1/d: a teammate 0.5 away pushes
                        // with length 2, which becomes 0.5 after the 0.25 weight.
                        Vector3 resulting_push = (transform.position - hv.transform.position) / Mathf.Pow(distance_to_teammate, 2f);

                        orthagonal_avoidance_direction = orthagonal_avoidance_direction + resulting_push;
                    }
                    result_direction = result_direction + (orthagonal_avoidance_direction * 0.25f);
                }

                //Sidestepping opinion
                if(Mathf.Abs(Vector3.Angle(horizontal_direction.normalized, result_direction.normalized)) > ArborGlobals.GetFloat("unitnavigation_sidestepangle_threshold_degrees",110f))
                {
                    result_direction = ((horizontal_direction.normalized * 0.5f) + (0.5f * (Vector3.Cross(result_direction.normalized, Vector3.up).normalized)));
                }

                 // A non-arrival step always spends the whole remaining distance, and zeroing it
                 // ends the loop.
                 Vector3 desired_increment = (result_direction.normalized * meters_to_move);

                transform.position = transform.position + desired_increment;

                meters_to_move = 0f;                
            }
        }
        if(i >= 100 && gameObject.name == "unit_0") { ArborDebug.LogError("DISTANCE : UNIT NAV EMERGENCY "); }
    }   
}
