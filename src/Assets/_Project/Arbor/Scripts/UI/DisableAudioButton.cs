/*
 * A button that toggles master volume between 0 and 1 and greys its icon when muted. Start reads
 * the current volume to set the state. Update keeps the button hidden at scale zero until the
 * spawn event, when delay_spawn_until_event is set. It then waits for config metadata, builds a
 * shared icon sprite once, and eases the scale toward one. Clicking flips the state, sets the
 * volume, and pops the scale to 2.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An empty type used only as the event key on the bus; publishing it lets delayed buttons appear.
/// </summary>
public class EventDisableAudioButtonSpawn {} 

public class DisableAudioButton : MonoBehaviour {
    private CanvasGroup cg;
    private Button b;
    private Image im;
    public bool delay_spawn_until_event = false; // Use this if spawning into a metagame level, so that the settings menu can be opened first.
    private bool spawn_event_occurred = false;
    private bool currently_enabled = true;

    Subscription<EventDisableAudioButtonSpawn> sub_EventDisableAudioButtonSpawn;

    // A preloaded static to prevent garbage collection.
    static Sprite audio_disable_icon;

    void Start() {
        cg = GetComponent<CanvasGroup>();
        b = GetComponent<Button>();
        im = GetComponent<Image>();

        b.onClick.AddListener(_OnClick);

        sub_EventDisableAudioButtonSpawn = ArborEventBus.Subscribe<EventDisableAudioButtonSpawn>(_OnEventDisableAudioButtonSpawn);  
        ArborDebug.Log("AUDIO ISSUE "+ AudioSettingsPanel.GetMasterVolumeFactor());
        // Set setting accordingly.
        if(AudioSettingsPanel.GetMasterVolumeFactor() <= 0.1f) {
            currently_enabled = false;
            RefreshIcon();
        }
    }

    void _OnEventDisableAudioButtonSpawn(EventDisableAudioButtonSpawn e) {
        spawn_event_occurred = true;
    }


    void _OnClick() {   
        // The volume is set to exactly 0 or 1, so any earlier partial volume is lost on the next
        // toggle.
        currently_enabled = !currently_enabled;
        
        if(!currently_enabled) {
            AudioSettingsPanel.SetMasterVolume(0.0f);
        }else {
            AudioSettingsPanel.SetMasterVolume(1.0f);
        }
        RefreshIcon();
    }

    void RefreshIcon(){
        if(currently_enabled) {
            im.color = Color.white;
        } else {
            im.color = new Color(0.5f,0.5f,0.5f,1.0f);
        }
        // The scale is set to 2 so that Update eases it back. Each frame moves it 10% of the way
        // toward one: 2, then 1.9, then 1.81.
        transform.localScale = Vector3.one * 2;
    }

    void Update() {
        if(delay_spawn_until_event && !spawn_event_occurred) {
            // A zero scale hides the button while it waits for the spawn event.
            transform.localScale = Vector3.zero;
            return;
        }
        if(!ArborConfig.IsMetadataInitialized()) { 
            return;
        }
        // The sprite is static, so the first button to get here builds it and all later buttons
        // reuse it.
        if(audio_disable_icon == null) {
            _InitAudioIcon();
        }
        im.sprite = audio_disable_icon;
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 0.1f);
    }

    void OnDestroy() {
        ArborEventBus.Unsubscribe<EventDisableAudioButtonSpawn>(sub_EventDisableAudioButtonSpawn);
    }

    void _InitAudioIcon() {
        if(audio_disable_icon != null) { 
            return;
        }
        Texture2D disable_tex = null;
        // The project metadata image is preferred; the bundled resource is used only when that key
        // is absent.
        if(ArborConfig.ExistsMetadataImageOfProject("disable_audio_icon_url")) {
            disable_tex = ArborConfig.GetMetadataImageOfProject("disable_audio_icon_url");
        }else {
            disable_tex = Resources.Load<Texture2D>("default_disable_audio_icon");
        }
        // Covers the whole texture, with the pivot at the bottom-left corner.
        audio_disable_icon = Sprite.Create(disable_tex, new Rect(0.0f,0.0f,disable_tex.width,disable_tex.height), Vector2.zero);
    }
}
