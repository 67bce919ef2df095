using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Fixed-step gameplay loop. Each Unity frame runs arbor_frames_per_unity_frame steps of 1/60 s,
/// and it steps physics itself.
/// </summary>
public class ArborTimeManager : MonoBehaviour
{
    private static ArborTimeManager instance;

    private int arbor_frames_per_unity_frame = 1;
    private float unity_time_sec_per_arbor_frame = 1f / 60f;

    private float previous_physics_timestamp;
    // Utilize this callback to make any updates that should only be applied once, at a consistent
    // rate that matches the fixed logical speed of the game.
    private static DelegateVoidNoParam _on_gameplay_update;

    [SerializeField] public float time_speedup_factor_on_shift = 10f;

    public static void RegisterOnGameplayUpdate(DelegateVoidNoParam callback)
    {
        if (callback != null)
        {
            _on_gameplay_update += callback;
        }
    }
    
    public static void UnregisterOnGameplayUpdate(DelegateVoidNoParam callback)
    {
        _on_gameplay_update -= callback;
    }
    
    public static void SetSimFramesPerRender(int frames_per_render)
    {
        // Throws if called before Awake has set instance.
        instance.arbor_frames_per_unity_frame = frames_per_render;
    }

    void Awake()
    {
        if (instance != null && instance != this) 
        {
            Destroy(this.gameObject);
            return;
        } 
        
        instance = this;
        
        ArborGameObject.DontDestroyOnLoad(this.gameObject);
        // Physics now advances only through Physics.Simulate in AdvanceTime.
        Physics.autoSimulation = false;
        
        instance = this;
        time = 0f;
        static_frame = 0;
        e_psi = new EventGameplayTick();
    }

    private float time;
    private static int static_frame;
    private EventGameplayTick e_psi;
    private static float time_speed_factor = 1;

    /**
     * GetTime has slightly different semantics than Unity Time.time, if you perceive those to be meaningfully different.
     *
     * GetTime does not return values that are defined by Unity. ArborEngine maintains its own concept of Time,
     * which is to say that this function returns the time of the arbor engine. It advances by a fixed step for
     * every simulated gameplay frame.
     *
     * Time.timeScale has no relationship to GetTime().
     *
     * In conclusion, GetTime() is a fixed point to reference, and one that will always progress at the same rate
     * of progression, even in the midst of Time.timeScale modifying state.
     */
    public static float GetTime()
    {
        return instance.time;
    }

    private static float timerTarget = 0f;
    private static bool use_reset_time = false;

    private void AdvanceTime()
    {
        // At 15 steps per render, one Unity frame moves GetTime by 15 × 1/60 = 0.25 s, whatever
        // the render rate.
        for (int i = 0; i < arbor_frames_per_unity_frame; ++i)
        {
            // Time advances first, so callbacks, the tick event and coroutines see the new time
            // before physics steps.
            time += GetDeltaArborTime();

            if (_on_gameplay_update != null)
            {
                _on_gameplay_update();
            }
            
            ArborEventBus.Publish(e_psi);
            ArborCoroutine.AdvanceAllCoroutines();
            
            Physics.Simulate(unity_time_sec_per_arbor_frame);

            static_frame++;
        }
    }

    public static void SetResetTime(float f, float t)
    {        
        // Example: f = 2 and t = 3 set the target 6 units past the current Lua-proxy time.
        timerTarget = TimeManagerLuaProxy.GetTime() + t * f;
        use_reset_time = true;
    }

    //use this instead of Time.deltaTime, so we can drive our inner data loop independent of rendered framerate
    public static float GetDeltaArborTime()
    {
        return instance.unity_time_sec_per_arbor_frame;
    }

    public static int GetFrame()
    {
        return static_frame;
    }

    private void Update()
    {
        // Waits only while config is uninitialized and still expected to initialize. Otherwise the
        // loop runs regardless.
        if (!ArborConfig.IsInitialized() && ArborConfigManager.WillInitialize())
        {
            return;
        }
        
        AdvanceTime();

        // Pressing either shift switches to 15 steps per rendered frame, and releasing it returns
        // to 1.
        if (Keyboard.current != null && (Keyboard.current[Key.LeftShift].wasPressedThisFrame || Keyboard.current[Key.RightShift].wasPressedThisFrame))
        {
            SetSimFramesPerRender(15);
        } 
        else if (Keyboard.current != null && (Keyboard.current[Key.LeftShift].wasReleasedThisFrame || Keyboard.current[Key.RightShift].wasReleasedThisFrame))
        {
            SetSimFramesPerRender(1);
        }
        
        
    }
}
