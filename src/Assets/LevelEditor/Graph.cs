/*
 * UI graph that places point prefab instances as children of its own RectTransform at anchored
 * positions and counts them. AddNode needs Start to have cached the RectTransform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Graph : MonoBehaviour
{
    public GameObject point_prefab;

    List<Vector3> points = new List<Vector3>();

    RectTransform rt;
    int point_count;

    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    void AddNode(Vector2 pos)
    {
        GameObject point = GameObject.Instantiate(point_prefab, rt, false);
        RectTransform r = point.GetComponent<RectTransform>();
        r.anchoredPosition = pos;

        point_count++;
    }
    
}
