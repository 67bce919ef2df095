/*
 * Lays out stage buttons in a scrolling grid of 128-unit cells and animates the selected button
 * out to a larger slot. Update resets a shared flag, then eases this button toward either the
 * selected spot or its grid cell. All buttons share the static vertical_offset, selected_button
 * and has_someone_done_late_update_yet. In LateUpdate only the first button each frame runs the
 * scroll logic: it turns drag distance into vertical_offset, then eases the offset to a 128-unit
 * step once the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StageButton2 : MonoBehaviour
{
    int stage_no = 0;
    static int row_length = 6; //If we play around with this value, things will get weird.
    
    RectTransform rt;
    RectTransform canvas_rt;

    static float vertical_offset = 0;
    static float vertical_size_of_bottom_panel = 256f;
    static float vertical_gap_at_top = 256f;
    
    static float fade_away_distance = 128f;

    static bool has_someone_done_late_update_yet = false;

    Vector2 initial_drag_position = Vector3.zero;

    bool is_dragging = false;

    static StageButton2 selected_button = null;
    
    /// <summary>
    /// Only one button is selected at a time, and passing null sends every button back to the grid.
    /// </summary>
    public static void SetStageButtonSelected(StageButton2 b)
    {
        selected_button = b;
    }
    public void SetStageNumber(int n)
    {
        stage_no = n;
    }
    void Start()
    {
        rt = GetComponent<RectTransform>();
        canvas_rt = transform.parent.GetComponent<RectTransform>();
    }

    void Update()
    {        
        has_someone_done_late_update_yet = false; //resets for late update
		if(selected_button == this)
		{   
            SelectedUpdate();
            return;
		}
        NormalUpdate();        
    }
    void NormalUpdate()
    {   
        
        //We know it should be in a grid.
        float x = -(stage_no)%row_length;
        // The column x from the line above runs from 0 down to -5, because the remainder of a
        // negated number is never positive. The row comes from integer division. Stage 7 gives x
        // of -1 and row 1, so pos_x is -128 and pos_y is 384 plus the scroll offset.
        float y = Mathf.Floor(stage_no/row_length);
        
        
        float pos_x = x*128;
        float pos_y = y*128 + vertical_size_of_bottom_panel + vertical_offset;

        // Within 128 units of the top gap, the button slides sideways by up to one row width
        // (768). Mathf.Lerp clamps percent, so past that band the slide is complete.
        if(pos_y > canvas_rt.sizeDelta.y - vertical_gap_at_top - fade_away_distance)
        {
            float percent = (pos_y-(canvas_rt.sizeDelta.y - vertical_gap_at_top - fade_away_distance))/fade_away_distance;
            pos_x = Mathf.Lerp(pos_x, (row_length*128 + pos_x), percent);
        }

        // The same slide applies below the bottom panel and is complete 128 units beneath it.
        if(pos_y < vertical_size_of_bottom_panel)
        {
            float percent = (vertical_size_of_bottom_panel - pos_y)/128;
            pos_x = Mathf.Lerp(pos_x, (row_length*128 + pos_x), percent);
        }


        // Moving 10% of the remaining distance each frame eases the button toward its target
        // instead of snapping.
        rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, new Vector2(pos_x, pos_y), 0.1f);
        rt.sizeDelta = Vector2.Lerp(rt.sizeDelta, new Vector2(128, 128), 0.1f);


        // Grid buttons go first in the sibling order, so they are drawn behind the selected
        // button, which SelectedUpdate moves last.
        rt.SetAsFirstSibling();
    }
    void SelectedUpdate()
    {
        Vector2 desired_pos = new Vector2(-512, 0);

        rt.sizeDelta = Vector2.Lerp(rt.sizeDelta, new Vector2(256, 256), 0.1f);
        rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, desired_pos, 0.1f);
        
        rt.SetAsLastSibling();
    }
    void LateUpdate()
    {   
        // Update clears this flag before any LateUpdate runs, so exactly one button per frame
        // handles scrolling.
        if(has_someone_done_late_update_yet)
        {
            return;
        }
        has_someone_done_late_update_yet = true;
        //I can't think of a good "Scroll Panel" style template for UI, so for now we can just do all of the scrolling logic
        //inside of LateUpdate

        if(ClickManager.IsDragging())
        {
            if(!is_dragging)
            {
                // Subtracting the current offset makes a new drag continue from where the last one
                // left off. With offset 100 and a drag starting at y 500, the anchor is 400, and a
                // mouse at 550 gives an offset of 150.
                initial_drag_position = ClickManager.GetInitialDragPosition() - Vector3.up*vertical_offset;
            }
            is_dragging = true;

            float current_drag_position = ArborInput.GetMousePosition().y;
            float screen_dragging_distance = current_drag_position - initial_drag_position.y;
            // Movements smaller than 0.1% of the screen height are ignored.
            if(Mathf.Abs(screen_dragging_distance) > Screen.height*0.001f)
            {
                vertical_offset = screen_dragging_distance;
            }
            return;
        }
        is_dragging = false;

        //Snap to a multiple of fade_away_distance
        float y = Mathf.Round(vertical_offset/fade_away_distance)*fade_away_distance;
        vertical_offset = Mathf.Lerp(vertical_offset, y, 0.1f);

        

    }
}
