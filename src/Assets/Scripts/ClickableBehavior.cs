/*
 * Holds the data of a mouse-down event and defines an abstract base for clickable Unity
 * components. The underscore-prefixed methods are the entry points: each sets the is_clicked or
 * is_hovered flag, calls the per-instance delegate if one is set, then (for hover only) the static
 * delegate shared by every instance, and last the subclass's abstract handler. Subclasses
 * implement only the four abstract methods.
 */
using UnityEngine;

public class EventMouseDown
{
    public EventMouseDown(Vector2 _mouse_pos_screen_coords, ClickableBehavior _clicked_behavior)
    {
        this.mouse_pos_screen_coords = _mouse_pos_screen_coords;
        this.clicked_behavior = _clicked_behavior;
    }

    public Vector2 mouse_pos_screen_coords;
    public ClickableBehavior clicked_behavior;
}

public abstract class ClickableBehavior : MonoBehaviour
{
    public delegate void VoidNoParam();
    public VoidNoParam OnClickDownAction;
    public VoidNoParam OnClickUpAction;
    public VoidNoParam OnHoverInAction;
    public VoidNoParam OnHoverOutAction;

    /// <summary>
    /// These are static, so one subscriber list hears hover changes from every ClickableBehavior;
    /// clicks have no global counterpart.
    /// </summary>
    public static VoidNoParam OnHoverInActionGlobal;
    public static VoidNoParam OnHoverOutActionGlobal;

    public bool is_clicked = false;
    public bool is_hovered = false;


    abstract public void OnClickDown();
    abstract public void OnClickUp();
    abstract public void OnHoverIn();
    abstract public void OnHoverOut();

    
    public void _OnClickDown()
    {
        // The flag is set before any callback runs, so both the delegate and OnClickDown already
        // see is_clicked as true.
        is_clicked = true;
        if(OnClickDownAction != null)
        {
            OnClickDownAction();
        }
        OnClickDown();
    }
    public void _OnClickUp()
    {
        is_clicked = false;
        if(OnClickUpAction != null)
        {
            OnClickUpAction();
        }
        OnClickUp();
    }
    public void _OnHoverIn()
    {
        is_hovered = true;
        if (OnHoverInAction != null)
        {
            OnHoverInAction();
        }
        if(OnHoverInActionGlobal != null)
        {
            OnHoverInActionGlobal();
        }
        OnHoverIn();
    }
    public void _OnHoverOut()
    {
        is_hovered = false;
        if (OnHoverOutAction != null)
        {
            OnHoverOutAction();
        }
        if(OnHoverOutActionGlobal != null)
        {
            OnHoverOutActionGlobal();
        }
        OnHoverOut();
    }

}
