/*
 * Moves the player's map icon along a breadth-first path of stage nodes toward whichever node is
 * currently selected. It publishes an arrival event at each node it passes. HasDesiredPosition
 * does the actual movement; this script only sets targets and polls the distance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Attached to the map icon of the player. travels where it needs to go on its own.
public class GoToSelectedMapIcon : MonoBehaviour
{
    List<StageNodeView> path = new List<StageNodeView>();
    private HasDesiredPosition desired_pos;
    int current_node = -1;
    int desired_node = -1;
    private bool initialized = false;
    private bool travelling = false;
    // Start is called before the first frame update
    void Start()
    {
        this.desired_pos = GetComponent<HasDesiredPosition>();
        StartCoroutine(_DelayedInitialize());
    }

    IEnumerator _DelayedInitialize()
    {
        // to give time for ArborStageLoader to build the graph that this uses.
        yield return null;
        yield return null;

        this.current_node = StageNodeView.selected_stage_node_info_id;
        this.desired_node = StageNodeView.selected_stage_node_info_id;
        // Places the icon at the starting node, which must be present in id_to_info.
        this.desired_pos.SetDesiredPosition(StageNodeInfo.id_to_info[current_node].view.transform.position);

        this.initialized = true;
       
    }

    // Update is called once per frame
    void Update()
    {
        if(!this.initialized)
            return;

        if(StageNodeView.selected_stage_node_info_id == -1)
            return;

        this.desired_node = StageNodeView.selected_stage_node_info_id;


        if(this.current_node == -1)
            return;
        // The travelling flag keeps at most one trip coroutine running.
        if(this.current_node != this.desired_node && !this.travelling)
        {
            StartCoroutine(TravelToDesiredNode());
        }
    }

    IEnumerator TravelToDesiredNode()
    {
        if(this.travelling)
            yield break;

        this.travelling = true;

        // The target is captured once, so a new selection made mid-trip is handled only after
        // arrival, by a fresh trip from that node.
        int target_node = this.desired_node;
        this.path = ArborPath.FindPathBFS2(StageNodeInfo.id_to_info[this.current_node].view, StageNodeInfo.id_to_info[target_node].view)?.Cast<StageNodeView>().ToList();
        // With no path the trip is abandoned and current_node is unchanged, so Update starts a new
        // attempt on the next frame.
        if(this.path==null || this.path.Count <= 0)
        {
            this.travelling = false;
            yield break;
        }

        // Starts at index 1, so the icon is never sent to the first entry of the path.
        int path_index = 1;
        while(path_index < this.path.Count)
        {
            StageNodeView next_node = this.path[path_index];

            this.desired_pos.SetDesiredPosition(next_node.transform.position);

            float dist_from_next_node = Vector3.Distance(this.transform.position, next_node.transform.position);
            // Waits frame by frame until the icon is within 0.1 units of the node.
            while(dist_from_next_node > 0.1f)
            {
                dist_from_next_node = Vector3.Distance(this.transform.position, next_node.transform.position);
                yield return null;
            }

            ArborEventBus.Publish<EventMapUnitArrivedAtNode>(new EventMapUnitArrivedAtNode(){node=next_node, map_unit=this.gameObject});

            path_index++;
        }


        // current_node changes only after the whole path is walked.
        this.current_node = target_node;
        this.travelling = false;
    }
}

/// <summary>
/// Published once per node reached, carrying that node and the icon's GameObject.
/// </summary>
public class EventMapUnitArrivedAtNode
{
    public StageNodeView node;
    public GameObject map_unit;
}
