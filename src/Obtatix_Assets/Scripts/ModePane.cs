/*
 * Each frame pins the pane's vertical anchored position to 0 and sets its height to
 * desired_height_ratio of the mode_canvas height, leaving width unchanged; a 1080-tall canvas at
 * 0.35 gives 378.
 */
using UnityEngine;

public class ModePane : MonoBehaviour {
    public float desired_height_ratio = 0.35f;
    
    RectTransform canvas_rt;
    RectTransform rt;

    void Start() {
        canvas_rt = transform.FindAncestorWithName("mode_canvas").GetComponent<RectTransform>();
        rt = GetComponent<RectTransform>();
    }

    void Update() {
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0f);
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, canvas_rt.sizeDelta.y * desired_height_ratio);
    }
}
