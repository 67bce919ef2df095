/*
 * A single persistent manager that turns mouse and touch input into hover and click events on
 * ClickableBehavior components. FixedUpdate casts a ray from the main camera through the pointer
 * and records the first hit point and object. It collects the hit clickables and hands the first
 * one to SetHovered, which sends hover-out and hover-in to the ClickableBehavior components on the
 * old and new objects. Update detects a press or a release and calls Click or ClickRelease, which
 * send click down and up to the hovered object's behaviors, raise the static callbacks and publish
 * a mouse-down event. Most state is static and read through static getters; SetMode2D and
 * SetEnabled use the instance set in Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class ClickManager : MonoBehaviour
{
    private static ClickManager instance;
    /// <summary>
    /// The single object that gets hover and click events, while hovered_clickables lists every
    /// clickable under the pointer.
    /// </summary>
    private static ClickableBehavior hovered_clickable		= null;
    private static System.Collections.Generic.List<ClickableBehavior> hovered_clickables	= new System.Collections.Generic.List<ClickableBehavior>();
    private static bool clicking 					= false;
    private static bool is_dragging 				= false;
    private static Vector3 initial_drag_position 	= Vector3.zero;
    private static Vector3 initial_drag_screen_position = Vector3.zero;
    public bool mode_2d = false;
    /// <summary>
    /// When true, a drag starts from the world hit point of the last raycast instead of the screen
    /// position.
    /// </summary>
    public bool dragging_uses_raycast = false;

    private static Vector3 current_raycast_position = Vector3.zero;
    private static GameObject current_raycast_collided_gameobject = null;
    
    
    public bool show_debug_click_point = false;
    public GameObject click_point_prefab;
    private GameObject click_point_instance;

    public enum FIRE_TYPE
    {
        meteor_standard = 0,
        meteor_patch = 1
    }

    public delegate void VoidClickableBehaviorParam(ClickableBehavior param);
    public delegate void VoidNoParam();
    public static VoidClickableBehaviorParam OnHoverCallback		= null;
    public static VoidClickableBehaviorParam OnHoverOutCallback		= null;
    public static VoidClickableBehaviorParam OnClickDownCallback	= null;
    public static DelegateVoidNoParam 		OnClickOccuredCallback	= null;
    public static VoidClickableBehaviorParam OnClickReleaseCallback	= null;
    public static DelegateVoidNoParam OnClickReleaseOccuredCallback	= null;
    
    private static Camera main_camera;

    private bool mouse_down = false;
    private bool mouse_clicked = false;

    public LayerMask click_mask;

    public static VoidNoParam on_fire;

    public static void SetMode2D(bool _mode_2d)
    {
        instance.mode_2d = _mode_2d;
    }

    private void Awake()
    {
        // Any later copy destroys its own GameObject, so the first manager stays the only one.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);

        
        hovered_clickable = null;
        SceneManager.sceneLoaded += _OnSceneLoaded;
        // Runs the scene hook once right away, because the sceneLoaded event only fires for scenes
        // loaded after this subscription.
        _OnSceneLoaded(new Scene(), LoadSceneMode.Single);
    }


    private static void _OnSceneLoaded(Scene a, LoadSceneMode __)
    {
        VerifyMainCamera();
    }

    //because this startup sequence is jank, we cant use OnSceneLoaded to reliably get the main camera.
    private static void VerifyMainCamera()
    {
        // Looks up a camera only when none is stored, or when the stored one has been destroyed
        // and Unity's null check treats it as null. It prefers an object named "Main Camera" and
        // falls back to Camera.main.
        if (main_camera == null)
        {
            GameObject main_camera_gameobject = GameObject.Find("Main Camera");
            if (main_camera_gameobject != null)
            {
                main_camera = main_camera_gameobject.GetComponent<Camera>();
            }
            else //if we don't find it, set it to the tagged main camera.
            {
                main_camera = UnityEngine.Camera.main;
            }
        }
            
    }

    /// <summary>
    /// A forced camera stays in use until it is destroyed, because VerifyMainCamera only searches
    /// when the stored camera is null.
    /// </summary>
    public static void ForceMainCamera(Camera cam)
    {
        main_camera = cam;
    }

    public static void SetEnabled(bool e)
    {
        instance.enabled = e;
    }

    /// <summary>
    /// Returns the live list, which every FixedUpdate clears and refills.
    /// </summary>
    public static System.Collections.Generic.List<ClickableBehavior> GetHoveredClickables()
    {
        return hovered_clickables;
    }
    // Update is called once per frame
    void Update()
    {
        bool pc_input_click_down = ArborInput.GetMouseButtonDown(0);
        bool mobile_input_click_down = Touchscreen.current != null && Touchscreen.current.primaryTouch.tap.wasPressedThisFrame;

        bool pc_input_click_up = ArborInput.GetMouseButtonUp(0);
        bool mobile_input_click_up = Touchscreen.current != null && Touchscreen.current.primaryTouch.tap.wasReleasedThisFrame;
        
        // A press wins over a release, so when both come in the same frame only Click runs.
        if(pc_input_click_down || mobile_input_click_down)
        {
            Click();

        }
        else if (pc_input_click_up || mobile_input_click_up)
        {
            ClickRelease();
        }
        


        // A held press turns into a drag once the pointer moves more than 5% of the screen width
        // from where it went down, for example 96 pixels on a screen 1920 wide.
        if (!is_dragging && clicking && Vector3.Distance(initial_drag_screen_position, ArborInput.GetMousePosition()) > Screen.width * 0.05f)
        {
            is_dragging = true;
        }
    }


    private void FixedUpdate()
    {
        //if this is still null...
        VerifyMainCamera();
        if (main_camera == null)
        {
            ArborDebug.LogWarning("[ClickManager.FixedUpdate] Failed to find main camera.");
            return;
        }
        
        Ray ray = main_camera.ScreenPointToRay(ArborInput.GetMousePosition());

        //gather all collisions into one unified array.
        Physics.queriesHitTriggers = true;
        // Hits trigger colliders as well, up to 100 units away on click_mask layers, and stores at
        // most 50 hits in the shared array. Unity does not sort these results by distance.
        int num_collisions = Physics.RaycastNonAlloc(ray.origin, ray.direction, hits, 100.0f, click_mask);

        if (hovered_clickables == null)
        {
            hovered_clickables = new System.Collections.Generic.List<ClickableBehavior>();
        }

        hovered_clickables.Clear();
        //find first one that is a clickable.
        bool wrote_previous_position_data = false;
        ClickableBehavior first_cb = null;
        
        for(int i = 0; i < num_collisions; ++i)
        {
            RaycastHit hit = hits[i];
            // Only the first hit in the array is recorded, and a ray that hits nothing leaves the
            // previous position and object in place.
            if (!wrote_previous_position_data)
            {
                current_raycast_position = hit.point;
                current_raycast_collided_gameobject = hit.collider.gameObject;
                wrote_previous_position_data = true;
            }
            
            ClickableBehavior cb = hit.collider.GetComponent<ClickableBehavior>();

            // Also checks the direct parent, so a clickable can own colliders on its child
            // objects.
            if(cb == null && hit.collider.transform.parent != null)
            {
                cb = hit.collider.transform.parent.GetComponent<ClickableBehavior>();
            }

            if (cb != null)
            {
                if (first_cb == null) first_cb = cb;
                if (!hovered_clickables.Contains(cb)) hovered_clickables.Add(cb);
            }
        }
        SetHovered(first_cb);


    }

    /// <summary>
    /// When the hovered object changes, every ClickableBehavior on the old object gets hover-out,
    /// and also click-up while a press is held. Every behavior on the new object then gets
    /// hover-in, which is sent only on a change.
    /// </summary>
    void SetHovered(ClickableBehavior cb)
    {
        
        if (hovered_clickable != null && cb != hovered_clickable)
        {
            foreach( ClickableBehavior c in hovered_clickable.GetComponents<ClickableBehavior>() )
            {
                c._OnHoverOut();
                if (OnHoverOutCallback != null)
                {
                    OnHoverOutCallback(c);
                }
            }
            
            if(clicking)
            {
                foreach( ClickableBehavior c in hovered_clickable.GetComponents<ClickableBehavior>()) 
                {
                    c._OnClickUp();
                }
            }
        }

        bool changed = cb != hovered_clickable;
        hovered_clickable = cb;
        if (cb != null)
        {
            if (!hovered_clickables.Contains(cb))
            {
                hovered_clickables.Add(cb);
            }
            
            if (changed)
            foreach(ClickableBehavior c in hovered_clickable.GetComponents<ClickableBehavior>())
            {
                c._OnHoverIn();
                if (OnHoverCallback != null)
                {
                    OnHoverCallback(c);
                }
            }
        }
    }
    
    public static bool Fire(FIRE_TYPE t = FIRE_TYPE.meteor_standard)
    {
        return false;
    }
    
    void Click()
    {
        clicking = true;
        // The screen position is kept for the drag threshold in Update, whatever
        // dragging_uses_raycast is set to.
        initial_drag_screen_position = ArborInput.GetMousePosition();
        if(!dragging_uses_raycast)
        {
            initial_drag_position = ArborInput.GetMousePosition();
        }
        else
        {
            initial_drag_position = current_raycast_position;
        }


        ClickHovered();

        if(OnClickOccuredCallback != null)
        {
            OnClickOccuredCallback();
        }
    }

    public static bool IsDragging()
    {
        return is_dragging;
    }

    public static Vector3 GetCurrentRaycastPosition()
    {
        return current_raycast_position;
    }

    public static GameObject GetCurrentRaycastCollidedGameObject()
    {
        return current_raycast_collided_gameobject;
    }

    public static Vector3 GetInitialDragPosition()
    {
        return initial_drag_position;
    }



    void ClickHovered()
    {
        if (hovered_clickable != null)
        {
            foreach(ClickableBehavior c in hovered_clickable.GetComponents<ClickableBehavior>())
            {
                c._OnClickDown();
                if (OnClickDownCallback != null)
                {
                    OnClickDownCallback(c);
                }
            }
        }

        // Published even when nothing is hovered, with a null clickable.
        ArborEventBus.Publish<EventMouseDown>(new EventMouseDown(ArborInput.GetMousePosition(), hovered_clickable));
    }

    
    void ClickRelease()
    {
        clicking = false;
        // A release ends both the press and any drag.
        is_dragging = false;
        ClickReleaseUnHovered();
        if(OnClickReleaseOccuredCallback != null)
        {
            OnClickReleaseOccuredCallback();
        }
    }

    void ClickReleaseUnHovered()
    {
        if (hovered_clickable == null)
        {
            return;
        }
        foreach (ClickableBehavior c in hovered_clickable.GetComponents<ClickableBehavior>())
        {
            c._OnClickUp();
            if (OnClickReleaseCallback != null)
            {
                OnClickReleaseCallback(c);
            }
        }
        // Clearing this makes the next FixedUpdate treat the same object as newly hovered, so it
        // gets hover-in again and no hover-out first.
        hovered_clickable = null;
    }

    /// <summary>
    /// Shared by all raycasts, with room for 50 hits.
    /// </summary>
    static RaycastHit[] hits = new RaycastHit[50];
}
