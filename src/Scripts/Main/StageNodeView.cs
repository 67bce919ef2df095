/*
 * Draws one node of a stage map and reveals the map outward from cleared nodes. Init binds the
 * view to its StageNodeInfo, and back through info.view, places it at its map coordinates, and
 * hides every node except the first one in the map. Each frame Update calls RenderNode for the
 * first node or any cleared node. The first such call starts one RenderChild coroutine per child,
 * which grows a line to that child and then shows it. GetNeighbors exposes the same graph to
 * IGridItem2 users, reaching other nodes through the shared StageNodeInfo.id_to_info table.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
/// <summary>
/// The class that renders our Stage Nodes.
/// </summary>
 public class StageNodeView : MonoBehaviour, IGridItem2
 {   
    public StageNodeInfo info;

    public Material line_renderer_material;

    SpriteRenderer outline_sr;

    public static int selected_stage_node_info_id = -1;
    public static int previous_stage_node_info_id = -1;

    bool rendered = false;
    public void Init(StageNodeInfo node_info)
    {   
        // The prefab needs a descendant named outline with a SpriteRenderer, and Init must run
        // before Update, RenderNode or RenderChild use outline_sr.
        outline_sr = transform.FindDescendentWithName("outline").GetComponent<SpriteRenderer>();
        this.info = node_info;
        info.view = this;

        this.gameObject.name = "StageNodeView_"+node_info.stage_node_id;
        if(info.first_node_in_map)
        {
            outline_sr.color = new Color(0,0,0,1);
            GetComponent<SpriteRenderer>().color = info.GetNodeColor();
            

        }
        else
        {
            // Hidden nodes get fully transparent colours and stay unselectable until a parent's
            // RenderChild finishes drawing its line to them.
            outline_sr.color = new Color(0,0,0,0);
            GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
            
            GetComponent<Selectable>().enabled = false;

            transform.localScale = Vector3.one*info.GetNodeScale();
            GetComponent<BouncyButton>().SetInitialScale(info.GetNodeScale());
        }

        // The tooltip has two lines: the stage name, then either Clear! or Not Clear.
        string text = Stage.GetMetadata("stage_name", info.stage_id)+"\n";
        if(node_info.cleared)
            text += "Clear!";
        else
            text += "Not Clear";

        GetComponent<Selectable>().SetTooltip(text, 0.5f);
        transform.position = new Vector3(info.map_x_pos, info.map_y_pos, 0);
    }
    public void RenderNode()
    {   
        GetComponent<SpriteRenderer>().color = info.GetNodeColor();
        outline_sr.color = new Color(0,0,0,1);
        // Colour and outline are reapplied on every call, but the child coroutines start only
        // once; without the rendered flag, each frame would spawn new lines.
        if(!rendered)
        {
            //Even if I've cleared it or not, render the nodes of my children
            if(info.children != null)
            {
                foreach(int child_id in info.children)
                {
                    // Each child id must be present in id_to_info with its view already set by
                    // Init.
                    StageNodeInfo child_info = StageNodeInfo.id_to_info[child_id];
                    StartCoroutine(RenderChild(child_info.view));
                }
            }
            rendered = true;
        }
    }
    public List<IGridItem2> GetNeighbors()
    {
        // A HashSet drops duplicates, for example when a node is both a child and a cleared
        // parent.
        HashSet<IGridItem2> neighbors = new HashSet<IGridItem2>();

        if(info == null)
        {
            return new List<IGridItem2>(neighbors);
        }
        
        // Children count as neighbors only from a cleared node, and a parent counts only if that
        // parent is cleared. Here info.children and info.parents must not be null.
        if(info.cleared) 
        {
            foreach(int child in info.children)
            {
                neighbors.Add(StageNodeInfo.id_to_info[child].view);
            }
        }
        foreach(int parent in info.parents)
        {   
            StageNodeInfo neighbor = StageNodeInfo.id_to_info[parent];
            
            if(neighbor.cleared)
            {     
                neighbors.Add(neighbor.view);
            }
        }
        return new List<IGridItem2>(neighbors);
    } 
 
    public void Visit()
    {
    }

    /// <summary>
    /// Creates and draws the line renderer between our children and us. Also highlights our children when the child
    /// animation is done.
    /// </summary>
    IEnumerator RenderChild(StageNodeView child)
    {
        GameObject line_renderer_gameobject = new GameObject();
        line_renderer_gameobject.name = "line_renderer_gameobject";
        line_renderer_gameobject.transform.SetParent(this.transform);
        line_renderer_gameobject.transform.localPosition = Vector3.zero;
        LineRenderer l = line_renderer_gameobject.AddComponent<LineRenderer>();
        l.startWidth = 0.5f;
        l.endWidth = 0f;
        l.material = line_renderer_material;
        l.SetPosition(0, this.transform.position);
        l.sortingOrder = 999;
        l.startColor = Color.black;
        l.endColor = Color.black;
        l.SetPosition(1, this.transform.position);

        // Progress is elapsed time divided by 0.25 s, so the line reaches the child after about a
        // quarter second. LerpUnclamped lets the last frame overshoot slightly, and the final
        // SetPosition corrects this.
        float duration_sec = 0.25f; //Some kind of animation speed.
        float initial_time = Time.time;
        float progress = (Time.time-initial_time)/duration_sec;
        while(progress < 1f){
            progress = (Time.time-initial_time)/duration_sec;
            l.SetPosition(1, Vector3.LerpUnclamped(this.transform.position, child.transform.position, progress));
            yield return null;
        }
        // The child takes this parent's node colour, gets an opaque outline and becomes
        // selectable.
        child.GetComponent<SpriteRenderer>().color = this.info.GetNodeColor();
        child.outline_sr.color = new Color(0,0,0,1f);
        child.GetComponent<Selectable>().enabled = true;
        l.SetPosition(1, child.transform.position);
    }
    void Update()
    {   
        // Runs every frame for visible nodes, so a node cleared later starts revealing its
        // children on the next frame.
        if(info != null && (info.first_node_in_map || info.cleared))
            RenderNode();
    }
}
