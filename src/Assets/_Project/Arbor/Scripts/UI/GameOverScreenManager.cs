/*
 * Plays a full-screen game-over sequence through a single object that persists across scenes. The
 * static Launch picks a face sprite, publishes EventDidGameOver, stores the options and callback
 * in statics, and marks the screen as wanted. The next Update activates the canvas and starts
 * TransitionVisible. That coroutine fades in a cover, may play dialogue, blurs, slides in the face
 * and counter, plays a vocal, bumps and saves the game-over count, and fades back out. It then
 * calls the callback, resets the state and publishes EventGameOverScreenFinished. DoLaunch wraps
 * Launch as a coroutine that yields until the callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;


public class GameOverScreenManager : MonoBehaviour {


    // Static Interface ======================================================================================
    private static GameOverScreenManager instance;
    /// <summary>
    /// Only the most recent Launch's callback is kept. It runs near the end of the sequence, before
    /// the final one-second wait.
    /// </summary>
    private static Action _on_finished_callback;
    private static bool fast_mode = false;
    private static bool should_fade_out = false;
    /// <summary>
    /// Dereferences instance, so it must not run before some instance's Start. Calls made while a
    /// sequence runs are ignored. The sprite comes from the explicit key in db_custom_img,
    /// otherwise from the character's non-empty gameover_face_img, otherwise from the default in
    /// db_img.
    /// </summary>
    public static void Launch(string db_image_key = "", Action finished_callback = null, bool fast = false, bool _should_fade_out = true) {
        // The flag is set only when the coroutine starts on the next Update, so two Launch calls
        // in one frame both pass, and the second one's options win.
        if(instance.transitioning) {
            return;
        }
        Sprite chosen_sprite = ArborConfig.DBSprite("im_default_gameover_face","db_img");
        if(db_image_key != "" && db_image_key != null) {
            chosen_sprite = ArborConfig.DBSprite(db_image_key,"db_custom_img");
        }else {
            string s = Character.GetCharacterMetadatum("gameover_face_img");
            if(s != null && s != "") {
                chosen_sprite = ArborConfig.DBSprite(s,"db_custom_img");
            }
        }
        // Published for every Launch that is accepted, before anything is shown.
        ArborEventBus.Publish<EventDidGameOver>(new EventDidGameOver(Character.GetSelectedCharacterID()));

        instance.character_image.GetComponent<Image>().sprite = chosen_sprite;
        fast_mode = fast;
        should_fade_out = _should_fade_out;
        _on_finished_callback = finished_callback;
        instance.desired_state = ResultsScreenState.VISIBLE;
    }

    /// <summary>
    /// Because the callback runs before the sequence's last second, this coroutine resumes while
    /// the cover may still be visible.
    /// </summary>
    public static System.Collections.IEnumerator DoLaunch(string db_image_key = "", bool fast = false, bool _should_fade_out = true) {
        bool is_playing = true;
        GameOverScreenManager.Launch(db_image_key,()=> { is_playing = false;},fast,_should_fade_out);
        while(is_playing) {
            yield return null;
        }
    }

    public static bool IsVisible() {
        if(instance == null) {
            return false;
        }
        // True from Launch until both states are reset at the end of the sequence.
        return instance.current_state == ResultsScreenState.VISIBLE || instance.desired_state == ResultsScreenState.VISIBLE;
    }
    // =======================================================================================================



    // ----------[ INITIALIZATION ]----------
    private RectTransform canvas_rt;
    private RectTransform character_image;
    private CanvasGroup blur_cover_cg;
    private CanvasGroup cover_cg;
    private RectTransform primary_result_text_rt;
    private Image cover_image;
    private ResultsScreenState current_state;
    private ResultsScreenState desired_state;
    private CanvasGroup character_image_cg;
    /// <summary>
    /// Eases the face's slide. LerpUnclamped lets curve values outside 0 to 1 overshoot the start
    /// or end point.
    /// </summary>
    public AnimationCurve ease_visible_curve;
    /// <summary>
    /// True for the whole coroutine until just before the callback runs.
    /// </summary>
    private bool transitioning = false;
    private Text game_over_counter;
    private Text game_over_counter_label;
    private GameObject canvas_g;
	void Start() {
        // A later copy destroys itself, so the first instance is kept and survives scene loads.
        if(instance != this && instance != null) {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        blur_cover_cg = ArborExtensions.FindDescendentWithName(transform,"blur_cover").GetComponent<CanvasGroup>();
        canvas_g = ArborExtensions.FindDescendentWithName(transform,"Canvas").gameObject;
        // The canvas stays inactive until the first launch; Update activates it.
        canvas_g.SetActive(false);
        canvas_rt = ArborExtensions.FindDescendentWithName(transform,"Canvas").GetComponent<RectTransform>();
        character_image = ArborExtensions.FindDescendentWithName(transform,"character_image").GetComponent<RectTransform>();
        primary_result_text_rt = ArborExtensions.FindDescendentWithName(transform,"primary_result_text").GetComponent<RectTransform>();
        game_over_counter = ArborExtensions.FindDescendentWithName(transform,"game_over_counter").GetComponent<Text>();
        game_over_counter_label = ArborExtensions.FindDescendentWithName(transform,"game_over_counter_label").GetComponent<Text>();
        // Subscribed so that the canvas can bind to each new scene's camera.
        SceneManager.sceneLoaded += this._OnSceneChanged;
        cover_image = ArborExtensions.FindDescendentWithName(transform,"cover_image").GetComponent<Image>();
        cover_cg = cover_image.GetComponent<CanvasGroup>();
        // Starts the face off to the right by one canvas width.
        character_image.anchoredPosition = new Vector2(canvas_rt.sizeDelta.x, 0);
        character_image_cg = character_image.GetComponent<CanvasGroup>();
        _init();
    }

    /// <summary>
    /// Restores the hidden, non-blocking state used at Start and at the end of each sequence. It
    /// leaves the blur cover and the cover sprite alone.
    /// </summary>
    private void _init() {
        cover_cg.alpha = 0;
        cover_cg.blocksRaycasts = false;
        cover_cg.interactable = false;
        character_image_cg.alpha = 0;
        game_over_counter.GetComponent<CanvasGroup>().alpha = 0;
        game_over_counter.GetComponent<HookesScale>().desired_scale = 1;
        game_over_counter_label.GetComponent<CanvasGroup>().alpha = 0;
        character_image_cg.blocksRaycasts = false;
        character_image_cg.interactable = false;
    }

    void _OnSceneChanged(Scene a, LoadSceneMode __) {
        // Update the canvas to look at the new camera.
        if(canvas_rt.GetComponent<Canvas>().worldCamera == null) {
            if(Camera.main != null) {
                canvas_rt.GetComponent<Canvas>().worldCamera = Camera.main;
                canvas_rt.GetComponent<Canvas>().planeDistance = 1;
            }else {
                ArborDebug.LogError("[ResultsScreenManager._OnSceneChanged] Failed to locate new main camera after scene change.");
            }
        }
    }

    void Update() {
        // Only the change to visible is started here; the coroutine sets both states back to
        // invisible itself.
        if(current_state != desired_state) {
            if(!transitioning) { 
                if(desired_state == ResultsScreenState.VISIBLE) {
                    canvas_g.SetActive(true);
                    StartCoroutine(TransitionVisible());
                }
            }
        }
    }

    IEnumerator TransitionVisible() {
        if(transitioning) {
            yield break;
        }
        transitioning = true;
        // Set at once so that Update does not start a second coroutine.
        current_state = ResultsScreenState.VISIBLE;

        blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", 0.0f);
        blur_cover_cg.alpha = 1.0f; // Actually don't do the transition for now, just appear.

        // Analytics.
        AnalyticsEvent.GameOver();

        EntityInfo ply = Unit.GetEntityForPlayer();
        ply.SetDatum("hp",ply.GetDatumFloat("max_hp")); // Heal avatar in case its dead (generally it would already full from the onerror in land before calling this)

        // Fast mode uses a shorter track and a shorter request parameter, and it also skips the
        // dialogue below.
        if(!fast_mode) { 
            ArborAudioManager2.RequestBGM("bgm_gameover",1.5f,false);
        }else {
            ArborAudioManager2.RequestBGM("bgm_gameover_short",0.75f,false);
        }

        cover_image.sprite = ArborConfig.GetSprite(Character.GetCharacterMetadatum("gameover_background_url"), "cutscene_data_0");
        cover_image.color = Color.white;
        cover_cg.blocksRaycasts = true;
        cover_cg.interactable = true;
        character_image_cg.blocksRaycasts = true;
        character_image_cg.interactable = true;
        float initial_time = Time.time;
        float duration_sec = 0.5f;
        float progress = (Time.time - initial_time) / duration_sec;

        Vector2 initial_pos = new Vector2(0,canvas_rt.sizeDelta.y * 0.25f);
        Vector2 dest_pos = new Vector2(0,0);
        character_image.anchoredPosition = initial_pos;
        character_image_cg.alpha = 0;
        game_over_counter.GetComponent<CanvasGroup>().alpha = 0;
        game_over_counter_label.GetComponent<CanvasGroup>().alpha = 0;
        primary_result_text_rt.anchoredPosition = new Vector2(primary_result_text_rt.anchoredPosition.x,150);

        cover_cg.blocksRaycasts = true;
        cover_cg.interactable = true;
        int num_gameovers = Character.GetGameOvers();
        game_over_counter.text =  num_gameovers.ToString();
        cover_cg.alpha = 0;
        // Time-based over 0.5 seconds; for example, 0.25 seconds in gives an alpha of 0.5. Lerp
        // clamps the final frame's overshoot, and the line after the loop sets alpha to exactly 1.
        while(progress < 1.0f) {
            progress = (Time.time - initial_time) / duration_sec;
            cover_cg.alpha = Mathf.Lerp(0.0f,1.0f,progress);
            yield return null;
        }
        cover_cg.alpha = 1.0f;

        if(!fast_mode) { 
            bool finished_dialogue = false;
            // The sequence waits here until the dialogue calls its completion action.
            CharacterStatusCanvas.RequestDialogue(new DialogueRequest(Character.GetCharacterMetadatum("gameover_dialogue_id"), ()=>{ finished_dialogue = true; }));
            while(!finished_dialogue) { 
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.5f);

        initial_time = Time.time;
        float blur_duration_sec = 1.0f;
        progress = (Time.time - initial_time) / blur_duration_sec;
        while(progress < 1.0f) {
            progress = (Time.time - initial_time) / blur_duration_sec;
            // Blur size goes from 0 to 4 over one second; at 0.5 seconds it is 2.
            blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", Mathf.Lerp(0.0f, 4.0f, progress));
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);

        initial_time = Time.time;
        progress = (Time.time - initial_time) / duration_sec;
        while(progress < 1.0f) {
            progress = (Time.time - initial_time) / duration_sec;
            character_image_cg.alpha = progress;
            game_over_counter.GetComponent<CanvasGroup>().alpha = progress;
            game_over_counter_label.GetComponent<CanvasGroup>().alpha = progress;
            // Eases the face down from a quarter of the canvas height to the centre while the face
            // and counter fade in.
            character_image.anchoredPosition = Vector2.LerpUnclamped(initial_pos, dest_pos, ease_visible_curve.Evaluate(progress));
            yield return null;
        }
        character_image.anchoredPosition = dest_pos;
        float t0 = Time.time;
        AudioClip vocal = ArborConfig.DBClip(Character.GetCharacterMetadatum("gameover_vocal_clip"), "db_misc_audio");
        // Falls back to the default vocal when the character's clip is missing or is 0.4 seconds
        // or shorter.
        if(vocal == null || vocal.length <= 0.4f) {
            vocal = ArborConfig.DBClip("vocal_default_gameover", "db_aud");
        }
        ArborAudioManager2.RequestVocal(vocal);
        float wait_sec = 0;
        if(vocal != null) {
            wait_sec = vocal.length + 0.1f;
        }
        float elapsed = Time.time - t0;

        // Waits for the rest of the clip plus 0.1 seconds, with a minimum of one second. A
        // 2-second clip waits about 2.1 seconds; a 0.5-second clip gives 0.6, so it waits 1
        // second.
        yield return new WaitForSeconds(Mathf.Max(wait_sec - elapsed, 1.0f));

        // The count shown so far is the old value; it is incremented and saved only here, after
        // the vocal.
        num_gameovers++;
        Character.SetGameOvers(num_gameovers);
        game_over_counter.text =  num_gameovers.ToString();
        // Pops the counter to 1.75; _init sets the scale back to 1.
        game_over_counter.GetComponent<HookesScale>().desired_scale = 1.75f;
        yield return new WaitForSeconds(2.0f);
        initial_time = Time.time;
        progress = (Time.time - initial_time) / duration_sec;
        // Reverses the reveal over 0.5 seconds, fading the face and counter and bringing the blur
        // from 4 back to 0.
        while(progress < 1.0f) {
            progress = (Time.time - initial_time) / duration_sec;
            character_image_cg.alpha = 1.0f-progress;
            game_over_counter.GetComponent<CanvasGroup>().alpha = 1.0f-progress;
            game_over_counter_label.GetComponent<CanvasGroup>().alpha = 1.0f - progress;
            blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", Mathf.Lerp(4.0f, 0.0f, progress));
            yield return null;
        }
        yield return new WaitForSeconds(1.0f);
        _init();

        // Cleared before the callback, so a Launch during the final second is accepted again.
        transitioning = false;
        if(_on_finished_callback != null) {
            _on_finished_callback();
        }
        yield return new WaitForSeconds(1.0f);
        // When fade-out is off, the cover stays opaque until something calls Disappear.
        if(should_fade_out) {
            cover_cg.alpha = 0;
        }
        current_state = ResultsScreenState.INVISIBLE;
        desired_state = ResultsScreenState.INVISIBLE;
        blur_cover_cg.alpha = 0;
        ArborEventBus.Publish<EventGameOverScreenFinished>(new EventGameOverScreenFinished());
        // The finishing step sets sim frames per render back to 1.
        ArborTimeManager.SetSimFramesPerRender(1);
    }

    /// <summary>
    /// Hides only the cover; it dereferences instance like Launch.
    /// </summary>
    public static void Disappear() {
        instance.cover_cg.alpha = 0;
    }
}

/// <summary>
/// An empty event type published once at the end of each sequence.
/// </summary>
public class EventGameOverScreenFinished {}
