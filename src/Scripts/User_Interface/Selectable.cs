/*
 * Gives a world object a hover tooltip and an outline while it is hovered. Awake picks the sprite
 * renderer to outline and saves its normal material. Update swaps in the outline material whenever
 * TDSelectionManager reports this object as the current hover, and puts the saved one back
 * otherwise. A separate static list tracks which instances the UI pointer is over, and it is kept
 * in step through enter, exit, disable and destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System; // To use Action
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using TMPro;

/// <summary>
/// When the mouse hovers over a selectable in the world, the selectable's tooltip shows up.
/// </summary>
[DisallowMultipleComponent]
public class Selectable : ClickableBehavior, IPointerEnterHandler, IPointerExitHandler
{
    public string hover_tooltip = "";
    public float time_to_tooltip_sec = 0.5f;
    public Vector2 spawn_position_relative_to_selectable_object = Vector2.one * -999;
    public Action on_pointer_enter_callback = null;

    public bool anchored_to_world = false;



    private Material non_hovering_material;
    private SpriteRenderer sprite_renderer;

    /// <summary>
    /// Static list that keeps track of all Selectables being hovered by the mouse.
    /// </summary>
    private static List<Selectable> hovered_ui_selectables = new List<Selectable>();
    /// <summary>
    /// Returns the static list itself, so callers see live changes and any edit they make alters
    /// the shared list.
    /// </summary>
    public static List<Selectable> GetHoveredUISelectables()
    {
        return hovered_ui_selectables;
    }
    /// <summary>
    /// Returns this so setters can be chained, as in SetTooltip("Open").SetAnchoredToWorld(true).
    /// </summary>
    public Selectable SetTooltip(string s, float _time_to_tooltip_sec = 0.5f)
    {
        hover_tooltip = s;
        time_to_tooltip_sec = _time_to_tooltip_sec;
        return this;
    }
    public bool IsAnchoredToWorld() 
    {   
        return anchored_to_world;
    }
    public Selectable SetAnchoredToWorld(bool b)
    {
        anchored_to_world = b;
        return this;
    }
    public string GetTooltip()
    {   
        return hover_tooltip;
    }
    void Awake()
    {
        // A renderer on this object overrides one found on a descendant named "character", since
        // its check runs second.
        Transform t = this.transform.FindDescendentWithName("character");
        if (t != null)
        {
            sprite_renderer = t.GetComponent<SpriteRenderer>();
        }
        if (this.GetComponent<SpriteRenderer>() != null)
        {
            sprite_renderer = this.GetComponent<SpriteRenderer>();
        }
        if (sprite_renderer != null)
        {
            // Saved once here so Update can restore the material after the outline is removed.
            non_hovering_material = sprite_renderer.material;
        }
    }
    public bool AmIHovered()
    {
        return TDSelectionManager.GetCurrentHoveredSelectable() == this;
    }
    void Update()
    {
        if (sprite_renderer == null)
        {
            return;
        }
        if (AmIHovered())
        {
            // The material is set every frame, not only when the hover state changes.
            sprite_renderer.material = ArborMaterialBank.GetMaterial("sprite_outline");
        }
        else
        {
            sprite_renderer.material = non_hovering_material;
        }
    }
    public void HoverEnter()
    {
        if (on_pointer_enter_callback != null)
        {
            on_pointer_enter_callback();
        }
    }
    public override void OnHoverIn()
    {

    }

    public override void OnHoverOut()
    {

    }
    public override void OnClickDown()
    {

    }
    public override void OnClickUp()
    {

    }
    public void OnPointerEnter(PointerEventData e)
    {
        // The Contains check keeps each instance in the list at most once.
        if (!hovered_ui_selectables.Contains(this))
        {
            hovered_ui_selectables.Add(this);
        }
    }
    public void OnPointerExit(PointerEventData e)
    {
        if (hovered_ui_selectables.Contains(this))
        {
            hovered_ui_selectables.Remove(this);
        }
    }
    private void OnDestroy()
    {
        if (hovered_ui_selectables.Contains(this))
        {
            hovered_ui_selectables.Remove(this);
        }
    }
    private void OnDisable()
    {
        // Removal on disable and on destroy stops the list keeping objects that can no longer get
        // a pointer-exit.
        if (hovered_ui_selectables.Contains(this))
        {
            hovered_ui_selectables.Remove(this);
        }
    }
}
