/*
 * Turns mouse input into grid-cell hover and selection, per-object action menus and hover
 * tooltips, kept by one persistent instance. FixedUpdate casts the mouse ray, rounds where it
 * meets a horizontal plane into hovered_grid_cell and rebuilds hovered_selectables with UI entries
 * first. Update then reads that state each frame to publish click events, place the two tile
 * markers, open affordance menus for the first hovered selectable, and time and place its tooltip.
 * Other code can queue a one-shot callback through RequestPositionFromPlayer, which the next click
 * on a non-solid cell, or a scene change, fires and clears. The static getters read _instance,
 * which Start sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Manages deep-level selection logic for TD games, including grid position and different 'radios' of selection
/// </summary>
public class TDSelectionManager : MonoBehaviour
{
    /// <summary>
    /// Shown as the mouse cursor, with its hotspot at the centre, while a position request is
    /// pending.
    /// </summary>
    public Sprite cursor_crosshair_sprite;
    /// <summary>
    /// Last clicked grid cell. Any click that is not over UI and not during dialogue overwrites it,
    /// whether the cell is solid or not.
    /// </summary>
    Vector2Int selected_location;
    /// <summary>
    /// Behavior that was selected when the player last selected.
    /// </summary>
    ClickableBehavior selected_behavior;
    /// <summary>
    /// Translucent hover marker, created lazily by _DoTileMarker.
    /// </summary>
    Transform tile_cursor;
    /// <summary>
    /// Height of the hover marker. It is kept between frames, so when a downward raycast misses,
    /// the marker stays at the last height that was hit.
    /// </summary>
    float tile_cursor_vertical_height = 0.4f;
    /// <summary>
    /// Marker for selected_location, placed each frame without smoothing.
    /// </summary>
    Transform selected_tile_cursor;
    public static bool hover_nonexistant_tiles = false;
    /// <summary>
    /// Rebuilt on every FixedUpdate, with UI selectables first and then scene hits. Only index 0
    /// drives tooltips and menus.
    /// </summary>
    List<Selectable> hovered_selectables = new List<Selectable>();
    public static Selectable GetCurrentHoveredSelectable()
    {
        // Reports nothing while dialogue runs, and nothing before a manager has started.
        if (CharacterStatusCanvas.IsRunningDialogue())
            return null;

        if ( _instance == null )
            return null;

        return _instance.current_hovered_selectable;
    }
    /// <summary>
    /// Copy of hovered_selectables[0] taken in _DoHoverTooltip, or null when nothing is hovered.
    /// </summary>
    Selectable current_hovered_selectable;


    /// <summary>
    /// Pending one-shot request. It may hold several combined callbacks, and each one receives the
    /// same cell. While it is non-null, Update shows the crosshair cursor.
    /// </summary>
    DelegateVoidVector2IntParam request_position_from_player_mode_callback;
    /// <summary>
    /// Effectively, only do one thing sometime in the at most near future.
    /// Either don't argue against this API or make sure to test multiple use cases
    /// </summary>
    public static bool RequestPositionFromPlayer( DelegateVoidVector2IntParam callback )
    {
        // Outside the GAMEPLAY state the callback is not stored and the caller gets false.
        if ( GameplayManager.GetCurrentState() != GameplayState.GAMEPLAY )
            return false;

        // += combines this callback with any earlier pending one instead of replacing it.
        _instance.request_position_from_player_mode_callback += callback;
        return true;
    }



    RectTransform debug_canvas_rt;
    UnityEngine.UI.Text debug_text;
    private Dictionary<string, string> debug_values = new Dictionary<string, string>();


    /// <summary>
    /// The single surviving manager, dereferenced by the static accessors.
    /// </summary>
    static TDSelectionManager _instance;

    Selectable previous_hovered_selectable;
    float hover_time = 0f;
    float tooltip_width = 300f;
    float tooltip_height = 150f;
    RectTransform tooltip_ui_rt;

    Transform debug_cursor_t;
    Transform debug_cursor_item_t;

    void Start ()
    {
        // A second manager, such as one from a reloaded scene, destroys itself so that the
        // instance kept by DontDestroyOnLoad remains the only one.
        if ( _instance != null && _instance != this )
        {
            Destroy( gameObject );
            return;
        }
        DontDestroyOnLoad( gameObject );
        _instance = this;

        // Pull UI from the existing level
        debug_canvas_rt = gameObject.transform.FindDescendentWithName( "Canvas" ).GetComponent<RectTransform>();
        debug_text = gameObject.transform.FindDescendentWithName( "debug_text" ).GetComponent<UnityEngine.UI.Text>();

        // Starts at (10000, 10000), so the selected marker sits at that cell until the first
        // click.
        selected_location = Vector2Int.one * 10000;
        selected_behavior = null;

        // Preallocated buffers for RaycastNonAlloc. The scene query keeps at most 30 hits per
        // physics step, and any further hits are dropped.
        scene_gameobject_raycast_hits = new RaycastHit[30];
        single_gameobject_raycast_hit = new RaycastHit[1];

        // Lets a pending request be answered when the active scene changes.
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged+=_OnSceneChanged;
   }

    private void _OnSceneChanged(UnityEngine.SceneManagement.Scene a, UnityEngine.SceneManagement.Scene __)
    {
        if ( request_position_from_player_mode_callback != null )
        {
            // Pending callers are answered with (0, 0) rather than left waiting, and the request
            // is then dropped.
            request_position_from_player_mode_callback( Vector2Int.zero );
        }
        request_position_from_player_mode_callback = null;
    }

    void Update()
    {
        //Handles the 'default' approach to selection, point-and-click

        if ( ArborInput.GetMouseButtonDown( 0 ) || ArborInput.GetMouseButtonDown( 1 ) ) 
        {
            // Clicks over UI or during dialogue skip the world handling below. A click over UI can
            // still reach _DoSelectables, because UI selectables come first in
            // hovered_selectables.
            if ((ArborInput.GetMouseButtonDown( 0 ) || ArborInput.GetMouseButtonDown(1)) 
                && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
                && !CharacterStatusCanvas.IsRunningDialogue()) 
            {
                // Left click selects a world position
                selected_location = hovered_grid_cell;
                // Published for every accepted click, solid cell or not. The events below only
                // follow when the cell has no solid.
                ArborEventBus.Publish( new EventWorldPositionClicked( selected_location ) );
                // On a cell with a solid, the click stops here: the cell is selected, but neither
                // the pending callback nor the walkable events fire.
                if ( IsSolid.GetSolidAtPoint( selected_location.x, selected_location.y ) == null )
                {
                    if ( request_position_from_player_mode_callback != null )
                    {
                        // The request receives the walkable cell and is cleared, so each request
                        // answers exactly one click. For that click the legacy and walkable events
                        // are not published.
                        request_position_from_player_mode_callback( selected_location );
                        request_position_from_player_mode_callback = null;
                    }
                    else
                    {
                        // Send this event as a vector2 for legacy compatability - fast core refactor esque
                        ArborEventBus.Publish( new EventPositionClicked( hovered_grid_cell ) );
                        // Reached only when no position request consumed the click.
                        ArborEventBus.Publish( new EventWalkablePositionClicked( selected_location ) );
                    }
                    
                }
            }
            else
            {
                // Debug why we're failing to receive a click
                ArborDebug.Log("CLICK Fail!  " + (EventSystem.current == null) + " " + (EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject()) + " " + !CharacterStatusCanvas.IsRunningDialogue());
            }
        }
        // Holding the left button draws a white ring at the hovered cell. Holding the right
        // button, alone or together with the left, makes it red. A ring is drawn every frame while
        // a button is held.
        if ( Input.GetMouseButton(0) || Input.GetMouseButton( 1 ) )
        {
            Color c = new Color( Color.white.r, Color.white.g, Color.white.b, 1f );
            if ( Input.GetMouseButton( 1 ) )
                c = new Color( Color.red.r, Color.red.g, Color.red.b, 1f );
            Vector2Int visual_cell = GetHoveredGridCell();
            // The ring is centred 0.5 above the cell, with the cell's x and y mapped to world x
            // and z.
            VisibilityCircleManager.Create( new VisibilityScanRequest( new Vector3( visual_cell.x, 0.5f, visual_cell.y ), 0.5f, c, 0.1f, 0.2f ), "click_effect" );
        }

        // Order matters here. _DoHoverTooltip may open the tooltip that _DoTooltipUI positions in
        // the same frame, and the request maintenance runs before the cursor is chosen below.
        _DoTileMarker();
        _DoSelectables();
        _DoHoverTooltip();
        _DoTooltipUI();

        _DoDebugVisualization();
        PerformMaintenanceOnRequestPositionCallbackMode();

        if ( request_position_from_player_mode_callback != null )
        {
            // The hotspot is half the sprite rect, so the crosshair's centre marks the clicked
            // point.
            Cursor.SetCursor( cursor_crosshair_sprite.texture, new Vector2( cursor_crosshair_sprite.rect.width * 0.5f, cursor_crosshair_sprite.rect.height * 0.5f ), CursorMode.Auto );
        }
        else
        {
            // A null texture restores the default cursor.
            Cursor.SetCursor( null, Vector3.zero, CursorMode.Auto );
        }
    }

    /// <summary>
    /// Runs every frame from Update. It clears the pending request only when no entry in its
    /// invocation list passes the activity test below.
    /// </summary>
    private void PerformMaintenanceOnRequestPositionCallbackMode()
    {
        if ( request_position_from_player_mode_callback == null )
            return;

        // Tricky;
        // Check all delegates for their entire delegate stack to see if any of them are active
        bool dirty = false;
        foreach ( System.Delegate d in request_position_from_player_mode_callback.GetInvocationList() )
        {
            if ( d != null || d.Target != null )
            {
                dirty = true; //at least one is still active
                break;
            }
        }
        if ( !dirty )
        {
            // remove it
            request_position_from_player_mode_callback = null;
        }
    }

    // A selectable must be hovered for its tooltip delay before a tooltip is shown
    void _DoHoverTooltip()
    {
        // Determine if any tooltips are available on the hovered gameobject(s)
        current_hovered_selectable = null;
        if ( hovered_selectables.Count > 0 )
        {
            // This is the first UI selectable if there is one, otherwise the first scene hit kept
            // by FixedUpdate.
            current_hovered_selectable = hovered_selectables[0];
        }

        if ( current_hovered_selectable != previous_hovered_selectable ) // you did something!
        {
            previous_hovered_selectable = current_hovered_selectable;

            // A new target restarts the delay, so a tooltip needs time_to_tooltip_sec of unbroken
            // hover on one selectable. For example, a 0.5 s delay at 60 fps takes about 30 frames.
            hover_time = 0;
            // Hovered selectable changed -> close any open tooltip
            if ( tooltip_ui_rt != null )
            {
                ArborUIManager.CloseMenuStack( "tooltip" );
            }
        }
        else // same as last frame
        {
            if ( tooltip_ui_rt != null && current_hovered_selectable == null )
            {
                // No tooltip desired? Yoink it anyway
                ArborUIManager.CloseMenuStack( "tooltip" );
            }
            // The timer grows only on frames where the target stayed the same.
            hover_time += Time.deltaTime;
        }

        // Request new tooltip
        if ( current_hovered_selectable != null && hover_time >= current_hovered_selectable.time_to_tooltip_sec && !CharacterStatusCanvas.IsRunningDialogue() )
        {
            // Blank or whitespace-only text skips the launch. LaunchTooltipUI computes the text
            // again itself.
            string tooltip = ComputeTooltipString();
            if ( tooltip != null && tooltip.Trim() != "" )
            {
                // LaunchTooltipUI declines while tooltip_ui_rt is set, so calling it every frame
                // after the delay opens at most one tooltip.
                LaunchTooltipUI();
            }
            // else no tooltip available, ignore
        }
    }

    /// <summary>
    /// Returns an empty string when nothing is hovered, otherwise the selectable's own text.
    /// </summary>
    string ComputeTooltipString()
    {
        if ( current_hovered_selectable == null )
            return "";

        return current_hovered_selectable.GetTooltip();
    }

    void LaunchTooltipUI()
    {
        if ( tooltip_ui_rt != null )
            return;

        ArborDebug.Log( "TOOLTIP Launch" );
        string message = ComputeTooltipString();

        // Compute size of string
        Font active_font = ArborUIManager.GetDefaultFont();

        // Rough text area: the summed glyph advances at size 24 multiplied by the font's line
        // height.
        int single_line_width = ( CalculateTooltipSize( message ) * active_font.lineHeight );


        int TARGET_AREA = 0;
        float width = 300f;
        float height = 150f;
        TARGET_AREA = ( int ) ( width * height );
        // Both sides grow by 25% until the area covers the estimate. For an estimate of 60000:
        // 300x150 = 45000 is too small, 375x187.5 = 70312 passes, so the box is 375x187.5.
        while ( TARGET_AREA < single_line_width )
        {
            width *= 1.25f;
            height *= 1.25f;
            TARGET_AREA = ( int ) ( width * height );
        }

        ArborMenuConfig config = new ArborMenuConfig();
        config.name = "tooltip";
        config.stack_name = "tooltip";
        config.interactible = false;
        config.top_bar = false;
        config.intro_animate_position = false;
        config.width = width;
        config.height = height;
        config.text_color = Color.black;
        config.background_color = new Color( 1f, 1f, 1f, 1f );
        // The mouse position is shifted so the screen centre is (0, 0). A mouse at (960, 540) on a
        // 1920x1080 screen gives (0, 0).
        var tooltip_pos = ArborInput.GetMousePosition() - new Vector2( Screen.width * 0.5f, Screen.height * 0.5f );
        config.position = tooltip_pos;
        // The method itself is passed, not a string, so the view holds a way to fetch the current
        // text.
        ArborMenuSimpleStringViewInfo info = new ArborMenuSimpleStringViewInfo( ComputeTooltipString );
        config.content_view = info;

        // Once stored, this RectTransform blocks further launches, and it is what _DoTooltipUI
        // moves.
        tooltip_ui_rt = ArborUIManager.RequestMenu( config );
    }

    /// <summary>
    /// Sums the per-character advance widths at font size 24. The characters are requested in the
    /// font texture first so that GetCharacterInfo has data for them. An empty message returns 0.
    /// </summary>
    int CalculateTooltipSize(string message)
    {
        int sum = 0;
        Font active_font = ArborUIManager.GetDefaultFont();
        CharacterInfo info = new CharacterInfo();
        foreach ( char v in message.ToCharArray() )
        {
            active_font.RequestCharactersInTexture( message, 24, FontStyle.Normal );
            active_font.GetCharacterInfo( v, out info, 24 );
            sum += info.advance;
        }
        return sum;
    }

    void _DoTooltipUI()
    {
        // Move towards current tooltip position
        if ( tooltip_ui_rt == null )
            return;

        // A null camera is the overlay-canvas form of ScreenPointToLocalPointInRectangle. The
        // result is the mouse position in the root's local space.
        var stack_rt = ArborUIManager.GetRootRT();
        Vector2 mouse_local = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle( stack_rt, ArborInput.GetMousePosition(), null, out mouse_local );

        // The target sits tooltip_height (150) below the cursor.
        Vector2 tooltip_target_pos = (mouse_local) + Vector2.down * tooltip_height;
        // A mouse in the bottom fifth of the root height flips the tooltip above the cursor. For a
        // root 1080 tall, the threshold is 216.
        if ( ArborInput.GetMousePosition().y < stack_rt.sizeDelta.y * 0.2f )
        {
            // After this, the lerp moves 40% of the remaining gap each frame, so the tooltip
            // trails the mouse.
            tooltip_target_pos = (mouse_local) + Vector2.up * tooltip_height;
        }
        // Lerp
        tooltip_ui_rt.anchoredPosition = Vector2.Lerp( tooltip_ui_rt.anchoredPosition, tooltip_target_pos, 0.4f );
    }

    /// <summary>
    /// Acts on a click. It takes the first hovered selectable and keeps the affordances usable for
    /// this mouse button. It then opens a list menu, runs a sole affordance directly, or does
    /// nothing.
    /// </summary>
    void _DoSelectables()
    {
        if ( ArborInput.GetMouseButtonDown( 0 ) || ArborInput.GetMouseButtonDown( 1 ) )
        {
            if ( CharacterStatusCanvas.IsRunningDialogue() )
                return;

            if ( hovered_selectables.Count <= 0 )
                return;

            Selectable s = hovered_selectables[0];
            if ( s == null )
                return;

            // Collects all Affordance components on the same GameObject as the selectable.
            Affordance[] available_affordances = s.GetComponents<Affordance>();

            if ( available_affordances == null || available_affordances.Length <= 0 )
            {
                // No affordances to choose from, fail
                return;
            }

            ArborMenuConfig config = new ArborMenuConfig();
            if ( s.IsAnchoredToWorld() )
            {
                config.anchored_to_world = true;
                config.transform_anchor = s.transform;
            }
            config.name = s.gameObject.name;
            var HasData = s.GetComponent<HasData>();
            // A display_name datum overrides the GameObject name as the menu title. The stack name
            // still uses the GameObject name, so each object gets its own menu stack.
            if ( HasData != null && HasData.HasDatum("display_name") )
            {
                config.name = HasData.GetDatumString("display_name");
            }
            config.stack_name = "affordances_" + (s.gameObject.name);



            List<ArborMenuViewInfo> info = new List<ArborMenuViewInfo>();
            Affordance only_affordance = null;
            foreach ( Affordance a in available_affordances )
            {
                // Right-click-only affordances are skipped on left clicks.
                if ( a.force_right_click_only && !ArborInput.GetMouseButtonDown( 1 ) )
                    continue;

                if ( !a.ShouldBeAvailable() )
                    continue;

                // Ends up holding the last kept affordance, which is only meaningful when exactly
                // one is kept.
                only_affordance = a;

                // Each entry runs OnSelected and may close this object's stack. The lambda
                // captures this iteration's a and the shared config.
                info.Add( new ArborMenuSimpleStringViewInfo( a.GetDisplayName(), () => {
                    a.OnSelected();
                    if ( a.ShouldCloseAfterSelected() )
                    {
                        ArborUIManager.CloseMenuStack( config.stack_name );
                    }
                } ) );
            }

            if ( info.Count <= 0 )
            {
                // No options available for this gameobject
                return;
            }

            // Position
            // Map it to screen pos
            config.width = 400f;
            config.height = 300f;
            config.content_view = new ArborVerticalListViewInfo( info );
            config.force_stay_in_lerp = true; // this will look odd, but we're just going to pop it into place and animate the screen quickly
            // Converts the world position to the screen, moves it to a centre origin and adds half
            // the menu size. An object at screen (960, 540) on a 1920x1080 screen gives (200,
            // 150).
            Vector2 default_pos = (Vector2)Camera.main.WorldToScreenPoint( s.transform.position ) - new Vector2( Screen.width * 0.5f, Screen.height * 0.5f ) + new Vector2( config.width * 0.5f, config.height * 0.5f );

            // (-999, -999) means no offset. With an offset and a RectTransform, the menu goes to
            // the object's anchoredPosition plus that offset.
            if ( s.spawn_position_relative_to_selectable_object != Vector2.one * -999f && s.GetComponent<RectTransform>() != null )
            {
                default_pos = s.GetComponent<RectTransform>().anchoredPosition + s.spawn_position_relative_to_selectable_object;
            }
            config.position = default_pos;
            
            // Two or more choices always open the menu.
            if ( info.Count > 1 )
            {
                ArborUIManager.RequestMenu( config );
            }
            else if ( info.Count == 1 && only_affordance.ShouldBeAvailable() )
            {
                // A sole choice runs immediately only when it asks to. ShouldBeAvailable has
                // already been checked a second time before this point.
                if ( only_affordance.ShouldExecuteWithoutMenuIfOnlyAffordance() )
                {
                    only_affordance.OnSelected();
                }
                else
                {
                    // Open a menu with one option
                    ArborUIManager.RequestMenu( config );
                }
            }
        }
    }

    bool IsDebugging()
    {
        return debug_cursor_t != null;
    }

    void _DoDebugVisualization()
    {
    }


    /// <summary>
    /// Written in FixedUpdate and read every frame. While the pointer is over UI it keeps the last
    /// computed cell, because FixedUpdate returns before recomputing it.
    /// </summary>
    static Vector2Int hovered_grid_cell = Vector2Int.zero;
    public static Vector2Int GetHoveredGridCell()
    {
        return hovered_grid_cell;
    }
    /// <summary>
    /// PUBLIC API
    /// Returns highlighted scene grid cell.
    /// </summary>
    /// <returns></returns>
    public static Vector2Int GetSeletedGridCell()
    {
        // Returns the cell from the last accepted click, or (10000, 10000) before any click.
        return _instance.selected_location;
    }

    /// <summary>
    /// PUBLIC API
    /// Returns hovered gameobjects.
    /// </summary>
    /// <returns></returns>
    public static List<ClickableBehavior> GetHoveredGameobjects()
    {
        return ClickManager.GetHoveredClickables();
    }

    public static void Select()
    {
    }

    /// <summary>
    /// PUBLIC API
    /// Returns selected gameobject.
    /// </summary>
    /// <returns></returns>
    public static ClickableBehavior GetSelectedGameobject()
    {
        return _instance.selected_behavior;
    }

    /// <summary>
    /// Builds a flat marker: the GameObject is rotated 90° about X so the sprite faces up. The
    /// SpriteRenderer is added only when img_cursor exists, and sortingOrder -1 draws it behind
    /// others in its sorting layer.
    /// </summary>
    private GameObject CreateTileCursor()
    {
        GameObject game_object = new GameObject();
        Sprite tile_marker_sprite = ArborConfig.DBSprite( "img_cursor" );
        if ( tile_marker_sprite != null )
        {
            SpriteRenderer sr = game_object.AddComponent<SpriteRenderer>();
            sr.sprite = tile_marker_sprite;
            sr.sortingOrder = -1;
        }
        game_object.transform.eulerAngles = new Vector3( 90, 0, 0 );
        return game_object;
    }


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Ray r = Camera.main.ScreenPointToRay( ArborInput.GetMousePosition() );
        Gizmos.DrawLine( r.origin, r.origin + r.direction * 100 );
    }


    /// <summary>
    /// Places the hover and selected markers, lifting each one onto any raised wall or placeable
    /// spot found below it.
    /// </summary>
    private void _DoTileMarker()
    {
        if ( !ArborConfig.IsInitialized() )
        {
            return;
        }
        if ( tile_cursor == null )
        {
            tile_cursor = CreateTileCursor().transform;
            // The hover marker uses 25% alpha, unlike the fully opaque selected marker.
            tile_cursor.GetComponent<SpriteRenderer>().color = new Color( 1, 1, 1, 0.25f );
            tile_cursor.name = "tile_cursor";
        }
        if ( selected_tile_cursor == null )
        {
            selected_tile_cursor = CreateTileCursor().transform;
            selected_tile_cursor.name = "selected_tile_cursor";
        }

        Vector2Int o = GetHoveredGridCell();
        Vector2Int p = GetSeletedGridCell();

        RaycastHit hit;
        // The ray starts 10 units above the cell centre and reaches 50 units down, so it finds
        // surfaces between y = 10 and y = -40.
        Ray ray = new Ray( new Vector3( o.x, 10, o.y ), Vector3.down );
        LayerMask mask = ArborRaycast.GetLayerMask( "raised_wall_model", "placeable_spot" );
        if ( Physics.Raycast( ray.origin, ray.direction, out hit, 50f, mask ) )
        {
            // Should be evenly divisable as it's the selectable status thin layer
            tile_cursor_vertical_height = hit.point.y + .1f;
        }

        // Unlike the hover height, this resets to 0 every frame, so a cell with nothing below puts
        // the selected marker on the ground.
        float selected_vertical_height = 0f;
        ray = new Ray( new Vector3( p.x, 10, p.y ), Vector3.down );
        if ( Physics.Raycast( ray.origin, ray.direction, out hit, 50f, mask ) )
        {
            // Should be evenly divisable as it's the selectable status thin layer
            selected_vertical_height = hit.point.y + .1f;
        }

        // Lerp
        this.selected_tile_cursor.position = new Vector3( p.x, selected_vertical_height, p.y );
        Vector3 target_position = new Vector3(o.x, tile_cursor_vertical_height, o.y);
        // A factor of 1 puts the marker exactly on the target.
        tile_cursor.position = Vector3.Lerp( tile_cursor.position, target_position, 1f );
    }

    /// <summary>
    /// Runs on the physics step. It rebuilds hovered_selectables, records debug values and updates
    /// hovered_grid_cell.
    /// </summary>
    private void FixedUpdate()
    {
        hovered_selectables.Clear();
        // Prioritize UI
        foreach ( Selectable hover_selectable in Selectable.GetHoveredUISelectables() )
        {
            // UI selectables are added first, so they take index 0 over scene objects.
            hovered_selectables.Add( hover_selectable );
        }

        // Early-out if we're touching UI
        if ( UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() )
        {
            debug_values["cursor_behind_ui"] = "true";
            // Returning here keeps hovered_grid_cell unchanged and skips scene selectables while
            // the pointer is over UI.
            return;
        }
        else
        {
            debug_values["cursor_behind_ui"] = "";
        }

        var ray = Camera.main.ScreenPointToRay( ArborInput.GetMousePosition() );
        float scene_distance = 100f;

        int debug_hits;

        LayerMask floor_mask = ArborRaycast.GetLayerMask( "raised_wall_model", "placeable_spot" );
        // Only the nearest floor hit within 100 units is kept. It feeds the debug values, not the
        // cell.
        debug_hits = Physics.RaycastNonAlloc( ray.origin, ray.direction, single_gameobject_raycast_hit, scene_distance, floor_mask );

        /////        HOVER SELECTION          /////
        // Query position of mouse on a plane with a little buffer

        Plane hit_plane = new Plane( Vector3.up * ( 0.4f ), Vector3.up * ( 0.25f ) );
        // The plane faces up and passes through y = 0.25. The point where the mouse ray meets it
        // is rounded to a cell, so a hit at (3.6, 0.25, -1.4) gives cell (4, -1).
        float t;
        // The bool result is ignored, and the cell comes from whatever t is returned.
        hit_plane.Raycast( ray, out t );
        Vector3 hitpoint = ray.GetPoint(t);

        Vector2Int prev_grid_pos = hovered_grid_cell;
        hovered_grid_cell = new Vector2Int( Mathf.RoundToInt( hitpoint.x ), Mathf.RoundToInt( hitpoint.z ) );
        if ( prev_grid_pos != hovered_grid_cell )
        {
            // Published only when the rounded cell changed, with the new cell first and the old
            // cell second.
            ArborEventBus.Publish( new EventCursorChangedGridPosition( hovered_grid_cell, prev_grid_pos ) );
        }

        if ( debug_hits > 0 )
        {
            var hit = single_gameobject_raycast_hit[0];

            debug_values["raw_hover_point"] =  hit.point.ToString();
            // The debug markers move only when debug_cursor_t exists.
            if ( IsDebugging() )
            {
                debug_cursor_t.position = hit.point;
                debug_cursor_item_t.position = hit.collider.gameObject.transform.position + Vector3.up;
            }

            debug_values["hovered_grid_cell"] =  hovered_grid_cell.ToString();

            debug_values["hit_selectable_tile"] =  "true";
            debug_values["hit_selectable_tile_layer"] =  LayerMask.LayerToName( hit.collider.gameObject.layer );
            debug_values["selectable_tile"] =  hit.collider.gameObject.name;
        }
        else
        {
            debug_values["hit_selectable_tile"] =  "";
            debug_values["selectable_tile"] =  "";
            debug_values["hit_selectable_tile_layer"] =  "";
        }
        /////      END HOVER SELECTION          /////



        /////      RAW GAMEOBJECT SELECTABLES   /////

        Physics.queriesHitTriggers = true;

        // Same for all of the raycast queries below
        float max_distance = 1000f;

        // RAW RAYCAST CODE (gameobject detail)
        int collider_hit_count = Physics.RaycastNonAlloc( ray, scene_gameobject_raycast_hits, max_distance );

        // iterate backwards and handle LATEST selectables first
        for ( int i = collider_hit_count - 1; i > -1; i-- )
        {
            // Each collider is mapped to the nearest Selectable on itself or a parent. A
            // selectable reached through several colliders is added once per hit.
            var hit = scene_gameobject_raycast_hits[ i ];

            Selectable selectable = FindSelectableOnEntity( hit.collider.transform );
            if ( selectable != null && selectable.isActiveAndEnabled )
            {
                hovered_selectables.Add( selectable );
            }
        }

        if ( hovered_selectables.Count > 0 )
        {
            // Only the front entry receives HoverEnter, once per physics step while it is hovered.
            hovered_selectables[0].HoverEnter();
        }
    }

    /// <summary>
    /// Walks up from the hit transform and returns the first Selectable found, or null after
    /// passing the root.
    /// </summary>
    Selectable FindSelectableOnEntity( Transform initial_t )
    {
        Selectable s = null;
        for ( Transform t = initial_t; s == null && t != null; t = t.parent )
        {
            s = t.GetComponent<Selectable>();
        }
        return s;
    }


    /// <summary>
    /// Filled in Start. The scene buffer holds 30 hits and the floor buffer holds one.
    /// </summary>
    RaycastHit[] scene_gameobject_raycast_hits;
    RaycastHit[] single_gameobject_raycast_hit;
}
