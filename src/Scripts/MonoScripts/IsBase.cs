/*
 * A clickable base with a trigger collider that publishes EventBaseClicked on mouse release,
 * unless ClickManager reports a drag.
 */
using UnityEngine;

public class IsBase : ClickableBehavior
{
    public void SetData(string s)
    {
    }

    private void Start()
    {
        var col = GetComponent<BoxCollider>();
        if(col == null)
        {
            col = this.gameObject.AddComponent<BoxCollider>();
        }
        if(col != null)
        {
            // A trigger collider does not block other colliders physically.
            col.isTrigger = true;
        }
    }

    public override void OnClickDown()
    {

    }

    public override void OnClickUp()
    {
        _OnClick();
    }

    public override void OnHoverIn()
    {

    }

    public override void OnHoverOut()
    {

    }

    private void _OnClick()
    {
        var skip_check_to_detect_if_mouses_up = ClickManager.IsDragging();
        // A release at the end of a drag does not count as a click.
        if (!skip_check_to_detect_if_mouses_up)
        {
            ArborEventBus.Publish(new EventBaseClicked(this));
        }
    }
}

public class EventBaseClicked
{
    public IsBase clicked_base;

    public EventBaseClicked(IsBase _base)
    {
        clicked_base = _base;
    }
}
