/*
 * Orders sprite drawing by height so that sprites lower on screen draw in front. Each enabled
 * SpriteDepthSorting keeps a node in one shared FastPriorityQueue, keyed by its shadow's y
 * position times 10000. Update re-keys the node when that y changes and clears a shared flag. The
 * first LateUpdate of a frame drains the queue, assigns sortingOrders from 2000 downward, then
 * re-enqueues every node. CleanUp empties the shared queue.
 */
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;

public class SpriteDepthPriorityQueueNode : FastPriorityQueueNode
{
	public SpriteDepthSorting entity;
	public SpriteDepthPriorityQueueNode(SpriteDepthSorting _entity)
	{
		this.entity = _entity;
	}
}
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteDepthSorting : MonoBehaviour
{
	const int MAX_UNITS = 1000;
    
    public int calculated_current_sorting_order;
    
    SpriteRenderer sr;
    SpriteDepthPriorityQueueNode node;
    

    float previous_position = 0;
    float multiplication_factor = 10000;
    Transform shadow_t;
    float shadow_position = 0;

    public static void CleanUp()
    {
        queue.Clear();
    }
    void Awake()
    {
        
        // The shadow is a descendant named shadow under the nearest ancestor named visuals; if
        // either is not found, this transform's own y is used.
        Transform visuals = transform.parent.FindAncestorWithName("visuals");
        if(visuals == null)
            shadow_t = this.transform;
        if(visuals != null)
            shadow_t = visuals.FindDescendentWithName("shadow");
        
        
        sr = this.GetComponent<SpriteRenderer>();

        if(this.shadow_t == null)
        {
            this.shadow_t = this.transform;
        }
        previous_position = GetShadowPosition();
    }
    void OnEnable()
    {
        sr = this.GetComponent<SpriteRenderer>();

        // Each enable adds a fresh node and OnDisable removes it, so the queue, sized for 1000
        // entries, holds only enabled sprites.
        node = new SpriteDepthPriorityQueueNode(this);
        // The priority is y times 10000, so y 1.25 becomes 12500, and lower priorities dequeue
        // first.
        queue.Enqueue(node, GetShadowPosition()*multiplication_factor);
    }
    void OnDisable()
    {
        queue.Remove(node);
    }
    
    float GetShadowPosition()
    {
        if(shadow_t != null)
        {
            shadow_position = shadow_t.position.y;
        }
        else
        {
            shadow_position = transform.position.y;
        }
        return shadow_position;
    }
    void Update()
    {
        everyone_updated_this_frame = false;
        // Re-keying only when the y changes avoids queue work for sprites that stay still.
        if(previous_position != GetShadowPosition())
        {
            queue.UpdatePriority(node, GetShadowPosition()*multiplication_factor);
            previous_position = GetShadowPosition();
        }
    }
    static bool everyone_updated_this_frame = false;
    static FastPriorityQueue<SpriteDepthPriorityQueueNode> queue = new FastPriorityQueue<SpriteDepthPriorityQueueNode>(1000);
    void LateUpdate()
    {
        if(everyone_updated_this_frame)
        {
            return;
        }
        // The lowest y dequeues first and gets 2000, the next gets 1999, and so on.
        int i = MAX_UNITS;
        List<SpriteDepthPriorityQueueNode> temp_list = new List<SpriteDepthPriorityQueueNode>();
        while(queue.Count > 0)
        {
            SpriteDepthPriorityQueueNode node = queue.Dequeue();
            node.entity.calculated_current_sorting_order = i + MAX_UNITS - temp_list.Count;
            node.entity.sr.sortingOrder = node.entity.calculated_current_sorting_order;

            temp_list.Add(node);
        }
        // Dequeuing emptied the queue, so every node is put back with its current shadow y, ready
        // for the next frame.
        for(var j = 0; j < temp_list.Count; j++)
        {
            queue.Enqueue(temp_list[j], temp_list[j].entity.GetShadowPosition()*multiplication_factor);
        }
        everyone_updated_this_frame = true;
    }
}
