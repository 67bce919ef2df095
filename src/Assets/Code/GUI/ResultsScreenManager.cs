/*
 * Keeps one persistent end-of-run screen alive across scenes and shows it over gameplay on
 * request. A caller invokes RequestResultsScreen, which stores a callback and a DEFEAT result and
 * sets desired_state; Update notices that desired_state differs from current_state and runs
 * TransitionVisible, which fades in the cover and blur and slides the character in. On defeat,
 * DoContinueSequence runs alongside the slide and either offers a continue (with a countdown, and
 * buttons that publish intention events handled back in this class) or plays the game-over poses
 * and vocal. Either branch ends by setting desired_state to INVISIBLE, so Update then runs
 * TransitionInvisible, which fades out, calls the stored callback and deactivates the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public enum ResultsScreenState { INVISIBLE, VISIBLE };
public enum ResultsScreenOverallResult { VICTORY, DEFEAT };

public class ResultsScreenRequest {
    public ResultsScreenOverallResult overall_result;
    public List<NumericResult> numeric_results = new List<NumericResult>();

    public ResultsScreenRequest(ResultsScreenOverallResult _overall_result, List<NumericResult> _numeric_results) {
        overall_result = _overall_result;
        numeric_results = _numeric_results;
    }
}
public class NumericResult {
    public string label;
    public int value;

    public NumericResult(string _label, int _value) {
        label = _label;
        value = _value;
    }
}
/// <summary>
/// Published at the end of the game-over branch, carrying the selected character ID.
/// </summary>
public class EventDidGameOver {
    public int char_id;
    public EventDidGameOver(int _char_id) {
        char_id = _char_id;
    }
}
/// <summary>
/// Published only after the player picks continue and the countdown has finished, just before HP is
/// restored.
/// </summary>
public class EventDidContinue {
    public int char_id;
    public EventDidContinue(int _char_id) {
        char_id = _char_id;
    }
}
/// <summary>
/// Published by the continue button and consumed by the handler that DoContinueSequence subscribes;
/// give up works the same way through EventGiveUpIntention.
/// </summary>
public class EventContinueIntention {}
public class EventGiveUpIntention {}

public class ResultsScreenManager : MonoBehaviour {
    /// <summary>
    /// The first manager to run Start claims this slot, and any later copy destroys itself. Static
    /// entry points read and write through it.
    /// </summary>
    private static ResultsScreenManager instance;

    // request:
    private static ResultsScreenRequest current_result;
    /// <summary>
    /// Invoked by TransitionInvisible once the screen has fully faded out. A new request overwrites
    /// it.
    /// </summary>
    private static System.Action finished_callback;
    /// <summary>
    /// When false, the lives label shows "∞" and the continue option is offered whatever the lives
    /// count is.
    /// </summary>
    private static bool consider_lives;

    // UI:
    private RectTransform canvas_rt, character_image_rt, primary_result_text_rt;
    private CanvasGroup cover_cg;
    private Text primary_result_text, results_text, continue_lives_text;
    private Image continue_lives_icon, cover_image, character_image;
    private CanvasGroup character_image_cg;
    private GameObject canvas_g, continue_options_pane;
    private CanvasGroup gameover_effects_cg, blur_cover_cg;

    // state:
    private ResultsScreenState current_state = ResultsScreenState.INVISIBLE;
    /// <summary>
    /// Update keeps starting transitions until current_state matches this value. It is written by
    /// RequestResultsScreen, by Disappear and at the end of the game-over branch.
    /// </summary>
    private ResultsScreenState desired_state = ResultsScreenState.INVISIBLE;

    // curves:
    public AnimationCurve ease_visible_curve;

    // poses, bespoke per-character
    private Sprite continue_pose;
    private Sprite victory_pose;

    // internal:
    private bool transitioning;
    /// <summary>
    /// Reset at the start of each continue offer and set only by the continue-intention handler. It
    /// is read after the countdown ends to pick the continue branch or the game-over branch.
    /// </summary>
    private bool chose_to_continue;
    /// <summary>
    /// Bus subscriptions live as long as this object, so they are added only once. Without this
    /// flag, every defeat would stack another pair of handlers.
    /// </summary>
    private bool intention_handlers_subscribed;

    public static bool IsVisible() {
        if (instance == null) return false;
        // True while the screen is shown and during both transitions, because desired_state is
        // VISIBLE while showing and current_state stays VISIBLE until the fade-out finishes.
        return (instance.current_state == ResultsScreenState.VISIBLE || instance.desired_state == ResultsScreenState.VISIBLE);
    }

    public static ResultsScreenState GetState() {
        if (instance == null) return ResultsScreenState.INVISIBLE;
        return instance.current_state;
    }

    /// <summary>
    /// Returns DEFEAT for every call, so each request runs the continue sequence. The lives row is
    /// read at request time.
    /// </summary>
    private static ResultsScreenRequest GetResult() {
        List<NumericResult> nrs = new List<NumericResult>();

        nrs.Add(new NumericResult("Fun Had", 9999));
        nrs.Add(new NumericResult("Friends made", 99999));
        nrs.Add(new NumericResult("Memories Created", 2));
        nrs.Add(new NumericResult("Lives Remaining", Character.GetLives()));

        return new ResultsScreenRequest(ResultsScreenOverallResult.DEFEAT, nrs);
    }

    /// <summary>
    /// Only records the request; the next Update starts the transition. Because it writes through
    /// instance, Start must already have run. Calling it while the screen is already visible
    /// replaces the callback and result but starts no new transition.
    /// </summary>
    public static void RequestResultsScreen( System.Action _finished_callback = null, bool _consider_lives = true) {
        finished_callback = _finished_callback;
        current_result = GetResult();
        instance.desired_state = ResultsScreenState.VISIBLE;
        consider_lives = _consider_lives;
    }

    private void Start() {
        if (instance != this && instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(instance);

        // The canvas stays inactive until TransitionVisible switches it on.
        canvas_g = ArborExtensions.FindDescendentWithName(transform, "Canvas").gameObject;
        canvas_g.SetActive(false);

        // locate UI refs:
        canvas_rt = ArborExtensions.FindDescendentWithName(transform, "Canvas").GetComponent<RectTransform>();
        character_image_rt = ArborExtensions.FindDescendentWithName(transform, "character_image").GetComponent<RectTransform>();
        primary_result_text_rt = ArborExtensions.FindDescendentWithName(transform, "primary_result_text").GetComponent<RectTransform>();
        primary_result_text = primary_result_text_rt.GetComponent<Text>();
        results_text = ArborExtensions.FindDescendentWithName(transform, "results_text").GetComponent<Text>();
        continue_lives_text = ArborExtensions.FindDescendentWithName(transform, "continue_lives_text").GetComponent<Text>();
        continue_lives_icon = ArborExtensions.FindDescendentWithName(transform, "continue_lives_icon").GetComponent<Image>();

        // Rebinds the canvas camera after each scene load, which matters because this object
        // survives loads.
        SceneManager.sceneLoaded += _OnSceneChanged;

        cover_image = ArborExtensions.FindDescendentWithName(transform, "cover_image").GetComponent<Image>();
        cover_cg = cover_image.GetComponent<CanvasGroup>();
        // The cover starts transparent and lets clicks through, so the hidden screen does not
        // swallow input.
        cover_cg.alpha = 0f;
        cover_cg.blocksRaycasts = false;
        cover_cg.interactable = false;

        // Parks the character one canvas width to the right, which is the offscreen start of the
        // slide-in.
        character_image_rt.anchoredPosition = new Vector2(canvas_rt.sizeDelta.x, 0f);
        character_image = character_image_rt.GetComponent<Image>();
        character_image_cg = character_image.GetComponent<CanvasGroup>();

        continue_options_pane = ArborExtensions.FindDescendentWithName(transform, "continue_options").gameObject;
        // Both buttons only publish intention events. The real reactions live in the handlers
        // subscribed in DoContinueSequence.
        ArborExtensions.FindDescendentWithName(transform, "give_up_button").GetComponent<Button>().onClick.AddListener(_OnClickGiveUp);
        ArborExtensions.FindDescendentWithName(transform, "continue_button").GetComponent<Button>().onClick.AddListener(_OnClickContinueButton);

        gameover_effects_cg = ArborExtensions.FindDescendentWithName(transform, "gameover_effects").GetComponent<CanvasGroup>();
        blur_cover_cg = ArborExtensions.FindDescendentWithName(transform, "blur_cover").GetComponent<CanvasGroup>();

        continue_options_pane.SetActive(false);

        ArborEventBus.Subscribe<EventCharacterWasSelected>(_OnEventCharacterWasSelected);
    }

    /// <summary>
    /// Puts the rival mugshot from the selected character's metadata onto the give-up button. If
    /// the lookup fails, the previous sprite stays.
    /// </summary>
    private void _OnEventCharacterWasSelected(EventCharacterWasSelected e) {
        // need dynamic ref to match up with how obtained/used by universal enemy FSM:
        string mugshot_sprite_name = Character.GetCharacterMetadatum("rival_mugshot_icon");
        Sprite mugshot_icon = ArborConfig.DBSprite(mugshot_sprite_name, "db_custom_img");

        if (mugshot_icon != null && mugshot_sprite_name != null) {
            ArborExtensions.FindDescendentWithName(transform, "give_up_icon").GetComponent<Image>().sprite = mugshot_icon;
        }
    }

    /// <summary>
    /// A camera is assigned only when the canvas has none, so the first one found is kept across
    /// later loads. The continue pane is hidden on every load either way.
    /// </summary>
    private void _OnSceneChanged(Scene a, LoadSceneMode __) {
        // On scene changes, we obtain the 'current' camera... but not sure it's the right one.
        if (canvas_rt.GetComponent<Canvas>().worldCamera == null) {
            if (Camera.main != null) {
                canvas_rt.GetComponent<Canvas>().worldCamera = Camera.main;
                canvas_rt.GetComponent<Canvas>().planeDistance = 1f;
            }
            else {
                ArborDebug.LogWarning("[ResultsScreenManager._OnSceneChanged] Failed to locate new main camera after scene change.");
            }
        }

        continue_options_pane.SetActive(false);
    }

    private void Update() {
        // The transitioning flag stops a second coroutine from starting mid-transition. A
        // desired_state change made during a transition is picked up on the first Update after it
        // finishes.
        if (current_state != desired_state && transitioning == false) {
            if (desired_state == ResultsScreenState.VISIBLE) StartCoroutine(TransitionVisible());
            else if (desired_state == ResultsScreenState.INVISIBLE) StartCoroutine(TransitionInvisible());
        }

        Animate();
    }

    private void Animate() {
        float stretch_strength = 0.03f;

        // stretch animation:
        float current_squash = Mathf.Abs(Mathf.Sin(Time.time*3f)) * stretch_strength;
        character_image_rt.localScale = Vector3.one + new Vector3(0f, -1f * current_squash, 0f);
    }

    private Sprite GetSpriteForResultsScreenCharacter(string sprite_property_string) {
        return ArborConfig.GetSprite(Character.GetCharacterString(Character.GetSelectedCharacterID(), sprite_property_string), "characters");
    }

    /// <summary>
    /// Runs in two 0.5s phases: first the cover alpha goes 0→0.6 and the blur _Size goes 0→4, then
    /// the character slides from the right edge to centre along ease_visible_curve. A mouse click
    /// breaks out of either phase, and the lines after each loop snap to the end values.
    /// </summary>
    private IEnumerator TransitionVisible() {
        if (transitioning == true) { yield break; }
        transitioning = true;

        canvas_g.SetActive(true);
        gameover_effects_cg.alpha = 0f;
        continue_pose = GetSpriteForResultsScreenCharacter("character_continue_pose");
        victory_pose = GetSpriteForResultsScreenCharacter("character_victory_pose");

        float initial_time = Time.time;
        float duration_sec = 0.5f;
        float progress = (Time.time - initial_time) / duration_sec;

        // character image appearance (preceeds other elements)
        Sprite current_sprite = victory_pose;

        // A defeat prefers the continue pose. If that pose is missing, the code looks up a fixed
        // character's victory-pose link, and a null or empty link leaves the sprite null.
        if (current_result.overall_result == ResultsScreenOverallResult.DEFEAT) {
            // defeat? Then we want to display the POSSIBLY new pose depending on whether we're near the end or
            // we have lives left.
            current_sprite = continue_pose;

            if (current_sprite == null) {
                // use VICTORY sprite IFF it is non-null, as custom provision for sprites on title screen
                // that will be displayed here.
                string victory_sprite_link = Character.GetCharacterString(9, "character_victory_pose");
                if (victory_sprite_link != null && victory_sprite_link != "") {
                    current_sprite = ArborConfig.GetSprite(victory_sprite_link, "characters");
                }
            }
        }

        // With no sprite, the color is made fully transparent so the Image does not draw a solid
        // rectangle.
        if (current_sprite != null) {
            character_image.sprite = current_sprite;
            character_image.color = Color.white;
        }
        else {
            character_image.sprite = null;
            character_image.color = new Color(0f, 0f, 0f, 0f);
        }

        Vector2 initial_pos = new Vector2(canvas_rt.sizeDelta.x, 0f);
        Vector2 dest_pos = Vector2.zero;

        character_image_rt.anchoredPosition = initial_pos;
        primary_result_text_rt.anchoredPosition = new Vector2(primary_result_text_rt.anchoredPosition.x, 150f);
        // While shown, the cover intercepts UI raycasts so clicks do not reach whatever lies
        // behind it.
        cover_cg.blocksRaycasts = true;
        cover_cg.interactable = true;
        cover_cg.alpha = 0f;

        // Example: 0.25s into the phase, progress is 0.5, so the alpha is 0.3 and _Size is 2. Lerp
        // clamps, so a last frame past 1 does not overshoot.
        while (progress < 1f) {
            if (ArborInput.GetMouseButtonDown(0)) { break; }
            progress = (Time.time - initial_time) / duration_sec;
            cover_cg.alpha = Mathf.Lerp(0f, 0.6f, progress);
            blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", Mathf.Lerp(0f, 4f, progress));
            yield return null;
        }

        cover_cg.alpha = 0.6f;
        character_image_cg.alpha = 1f;
        blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", 4f);

        // Started as a separate coroutine, so the continue countdown runs while the character is
        // still sliding in.
        if (current_result.overall_result == ResultsScreenOverallResult.DEFEAT) {
            StartCoroutine(DoContinueSequence());
        }

        initial_time = Time.time;
        progress = (Time.time - initial_time) / duration_sec;

        while (progress < 1f) {
            if (ArborInput.GetMouseButtonDown(0)) { break; }
            progress = (Time.time - initial_time) / duration_sec;
            // LerpUnclamped lets curve values above 1 carry the image past centre. The final
            // position is snapped to dest_pos after the loop.
            character_image_rt.anchoredPosition = Vector2.LerpUnclamped(initial_pos, dest_pos, ease_visible_curve.Evaluate(progress));
            yield return null;
        }

        // skip to end if skipped
        character_image_rt.anchoredPosition = dest_pos;
        if (current_result.overall_result == ResultsScreenOverallResult.VICTORY) {
            ArborVocalManager.PlayGameplayVocal(Character.GetSelectedCharacterUnitID(), "victory", 1f);
        }

        // current_state becomes VISIBLE only here, after both phases. Until then, Update will not
        // start a hide.
        transitioning = false;
        current_state = ResultsScreenState.VISIBLE;
    }

    private void _OnClickGiveUp() {
        ArborEventBus.Publish(new EventGiveUpIntention());
    }

    /// <summary>
    /// The "continued" vocal plays at click time, before the countdown completes.
    /// </summary>
    private void _OnClickContinueButton() {
        ArborEventBus.Publish(new EventContinueIntention());
        ArborVocalManager.PlayGameplayVocal(Character.GetSelectedCharacterUnitID(), "continued", 1f);
    }

    /// <summary>
    /// Shows the lives count and an icon sized to its sprite. If lives remain, or lives are
    /// ignored, it opens the continue pane and waits until the countdown calls back. A continue
    /// then waits 1s, restores HP and hides the screen. A give-up, a countdown that runs out, or
    /// having no lives falls through to the game-over poses and vocal, which are followed by
    /// EventDidGameOver and a hide.
    /// </summary>
    private IEnumerator DoContinueSequence() {
        continue_lives_text.text = Character.GetLives().ToString();
        if (consider_lives == false) {
            continue_lives_text.text = "∞";
        }

        Sprite icon_sprite = Character.GetPlayerUnitLivesSprite(); // sprite and scale application have to be done in tandem
        continue_lives_icon.sprite = icon_sprite;
        // The height is derived from the icon's current width so the new sprite keeps its aspect
        // ratio.
        continue_lives_icon.GetComponent<RectTransform>().sizeDelta = TDUtilities.GetNormalizedSizeForSprite(icon_sprite, continue_lives_icon.GetComponent<RectTransform>().sizeDelta.x);

        if (consider_lives == false || Character.GetLives() > 0) {
            continue_options_pane.SetActive(true);

            chose_to_continue = false;

            // in parallel, launch continue countdown:
            // this will either bring up the continue interface, or immediately revert if no lives.
            if (!intention_handlers_subscribed) {
                intention_handlers_subscribed = true;
                // Swaps to the victory pose, marks the choice and ends the countdown. The waiting
                // loop below still moves on only when the countdown's own callback fires.
                ArborEventBus.Subscribe<EventContinueIntention>((EventContinueIntention e) => {
                    if (victory_pose != null) {
                        character_image.sprite = victory_pose; // quirky but win condition
                    }
                    chose_to_continue = true;
                    ContinueCountdown3DUI.End();
                    continue_options_pane.SetActive(false);
                });
                // Leaves chose_to_continue false, so once the countdown ends the sequence takes
                // the game-over branch.
                ArborEventBus.Subscribe<EventGiveUpIntention>((EventGiveUpIntention e) => {
                    AnalyticsEvent.Custom("did_giveup");
                    ContinueCountdown3DUI.End();
                    continue_options_pane.SetActive(false);
                });
            }

            // This local is captured by the Launch callback. It is the only thing that releases
            // the per-frame wait below.
            bool continue_countdown_done = false;
            ContinueCountdown3DUI.Launch(delegate() {
                continue_countdown_done = true;
                continue_options_pane.SetActive(false);
            });

            while (continue_countdown_done == false) { yield return null; }
            if (chose_to_continue) {
                yield return new WaitForSeconds(1f);

                AnalyticsEvent.Custom("did_continue");
                ArborEventBus.Publish(new EventDidContinue(Character.GetSelectedCharacterID()));
                EntityInfo player = Unit.GetEntityForPlayer();
                // Refills HP to max_hp before hiding so the player resumes at full health.
                player.SetDatum("hp", player.GetDatumFloat("max_hp"));

                // Disappear sets desired_state to INVISIBLE, so Update runs TransitionInvisible,
                // which in turn calls finished_callback.
                Disappear();
                yield break;
            }
        }
        else {
            // With no lives left, no options are shown; the code waits 1s and goes straight to
            // game over.
            AnalyticsEvent.Custom("did_giveup_nolivesremaining");
            yield return new WaitForSeconds(1f);
        }

        // indicates no continue OR no lives
        StartCoroutine(PerformGameoverEffects());

        // Clears both result texts so only the game-over art and pose remain.
        primary_result_text.text = "";
        results_text.text = "";

        Sprite gameover_falling_after_rest_sprite = null;
        Sprite sitting_sprite = null;

        string falling_sprite_link = Character.GetCharacterString(Character.GetSelectedCharacterID(), "character_gameover_pose_falling");
        if (falling_sprite_link != null) {
            gameover_falling_after_rest_sprite = ArborConfig.GetSprite(falling_sprite_link, "characters");
        }

        string sitting_sprite_link = Character.GetCharacterString(Character.GetSelectedCharacterID(), "character_gameover_pose");
        if (sitting_sprite_link != null) {
            sitting_sprite = ArborConfig.GetSprite(sitting_sprite_link, "characters");
        }

        // The falling pose, if present, shows for 0.25s before the sitting pose. If only one of
        // the two exists, that one is used alone.
        if (gameover_falling_after_rest_sprite != null) {
            character_image.sprite = gameover_falling_after_rest_sprite;
            yield return new WaitForSeconds(0.25f); // since falling animation is stone dead after SHORT wait so i jam this in.
        }

        if (sitting_sprite != null) {
            character_image.sprite = sitting_sprite;
        }

        float vocal_time = ArborVocalManager.PlayGameplayVocal(Character.GetSelectedCharacterUnitID(), "gameover", 1f);
        // The wait is at least 1.5s: a 0.8s vocal waits 1.5s, while a 2.3s vocal waits 2.3s.
        vocal_time = Mathf.Max(vocal_time, 1.5f);
        yield return new WaitForSeconds(vocal_time);
        ArborEventBus.Publish(new EventDidGameOver(Character.GetSelectedCharacterID()));
        EntityInfo player_unit = Unit.GetEntityForPlayer();
        player_unit.SetDatum("hp", player_unit.GetDatumFloat("max_hp"));

        // Removes every unit of item 7 by applying the negative of its current count.
        Item.ChangeItemInInventory(player_unit, 7, -Item.GetItemCount(player_unit, 7));
        // This triggers the fade-out on the next Update. The blur is reset right away.
        desired_state = ResultsScreenState.INVISIBLE;
        blur_cover_cg.GetComponent<Image>().material.SetFloat("_Size", 0f);
        blur_cover_cg.alpha = 0f;
    }

    /// <summary>
    /// Fades the game-over layer from 0 to 1 over 0.5s. LerpUnclamped can pass 1 on the last frame,
    /// so the alpha is set to exactly 1 afterwards.
    /// </summary>
    private IEnumerator PerformGameoverEffects() {
        float duration_sec = 0.5f;

        float initial_time = Time.time;
        float progress = (Time.time - initial_time) / duration_sec;
        while (progress < 1f) {
            progress = (Time.time - initial_time) / duration_sec;
            gameover_effects_cg.alpha = Mathf.LerpUnclamped(0f, 1f, progress);
            yield return null;
        }
        gameover_effects_cg.alpha = 1f;
    }


    /// <summary>
    /// Fades the cover 0.6→0 and the character 1→0 over 0.25s, then resets the flags before
    /// invoking the callback. A callback that requests the screen again therefore starts a fresh
    /// show on the next Update, which reactivates the canvas switched off at the end.
    /// </summary>
    private IEnumerator TransitionInvisible() {
        if (transitioning == true) yield break;
        transitioning = true;

        float initial_time = Time.time;
        float duration_sec = 0.25f;
        float progress = (Time.time - initial_time) / duration_sec;

        while (progress < 1f) {
            progress = (Time.time - initial_time) / duration_sec;
            cover_cg.alpha = Mathf.Lerp(0.6f, 0f, progress);
            character_image_cg.alpha = Mathf.Lerp(1f, 0f, progress);
            yield return null;
        }

        Disappear();

        current_state = ResultsScreenState.INVISIBLE;
        transitioning = false;
        
        // Actually resume post-invisibility state, eg. move on to title screen, accept intention, etc...
        if (finished_callback != null) {
            finished_callback();
        }

        canvas_g.SetActive(false);
    }

    /// <summary>
    /// Hides the screen and releases input at once, with no fade. Setting desired_state here is
    /// what moves the continue branch into TransitionInvisible.
    /// </summary>
    private void Disappear() {
        cover_cg.alpha = 0f;
        character_image_cg.alpha = 0f;
        cover_cg.blocksRaycasts = false;
        cover_cg.interactable = false;
        character_image_cg.interactable = false;
        character_image_cg.blocksRaycasts = false;
        desired_state = ResultsScreenState.INVISIBLE;
    }
}
