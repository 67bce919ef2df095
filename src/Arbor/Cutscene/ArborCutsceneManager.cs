/*
 * Loads cutscene definitions from a spreadsheet into a static dictionary keyed by cutscene id, and
 * plays one cutscene at a time on a single persistent canvas. PlayCutscene resets the slide
 * indices, fades the canvas in and decides whether a skip button shows. Each Update then calls
 * _Process, which starts a transition coroutine whenever the requested slide index is ahead of the
 * shown one. Advance events raise the requested index until the last slide, after which Outro
 * fades out, runs the completion Lua script and invokes the stored callback. Two image holders
 * alternate as the next and previous slide through a flag that each transition toggles, and skip
 * requests take the same closing path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// data holds the cutscene's first row keyed by header name; slide_list holds its slides in sheet
/// row order.
/// </summary>
public class CutsceneData {
  public Dictionary<string, string> data = new Dictionary<string, string>();
  public List<SlideData> slide_list = new List<SlideData>();
}

/// <summary>
/// One sheet row's slide: its non-null sprites in column order, the transition, display and config
/// cells, and the whole row keyed by header in slide_data.
/// </summary>
public class SlideData {
  public List<Sprite> image_layers;
  public string transition_type;
  public string display_type;
  public string config;
  public Dictionary<string, string> slide_data = new Dictionary<string, string>();

  public SlideData(Dictionary<string, string> _slide_data, List<Sprite> _image_layers, string _transition_type = null, string _display_type = null, string _config = null) {
    slide_data = _slide_data;
    image_layers = _image_layers;
    transition_type = _transition_type;
    display_type = _display_type;
    config = _config;
  }
}

/// <summary>
/// Published at the end of every TransitionToNewSlide, once the new slide is fully shown.
/// </summary>
public class EventCutsceneNewSlideArrived {

}

/// <summary>
/// Any publisher of this event closes the running cutscene through _OnEventCutsceneSkip.
/// </summary>
public class EventCutsceneSkipRequest {

}

public class ArborCutsceneManager : ClickableBehavior {

  /// <summary>
  /// Singleton reference; Awake destroys any later instance's GameObject.
  /// </summary>
  public static ArborCutsceneManager instance;

  public AnimationCurve slide_ease_fadeup;
  public AnimationCurve slide_ease_bounce;

  //internals
  private CanvasGroup canvas_cg;
  private RectTransform image_1_rt;
  private RectTransform image_2_rt;
  private Image tap_prompt_icon;
  private RectTransform tap_prompt_rt;

  private Canvas canvas;
  private Button skip_button;

  [SerializeField]
  bool is_playing;

  /// <summary>
  /// Static, so it outlives instances; emptied in Awake and rebuilt by _OnRefresh.
  /// </summary>
  public static Dictionary<string, CutsceneData> cutscene_dict = new Dictionary<string, CutsceneData>();
  public static List<string> headers = new List<string>();

  private CutsceneData current_cutscene;

  /// <summary>
  /// current_scene_index is the slide on screen (-1 before the first); desired_scene_index is the
  /// one taps have asked for, and _Process closes the gap one slide per transition.
  /// </summary>
  private int current_scene_index = -1;
  private int desired_scene_index = 0;

  private float tap_prompt_timer_sec = 1f;

  private Color INVISIBLE_COLOR;

  private Subscription<EventCutsceneSkipRequest> sub_skip_cutscene;

  /// <summary>
  /// Static, and set from each slide at the start of its transition; Update picks the shake or
  /// vibrate effect from it.
  /// </summary>
  private static string current_display_type = null;

  private Vector2 velocity = Vector3.zero;

  private Vector2 current_pos;
  private Vector2 next_pos;
  /// <summary>
  /// Spring constant and per-frame damping for HookesLaw, with mass taken as 1.
  /// </summary>
  private float k = 0.35f;
  private float dampening = 0.95f;

  private float progress = 0;
  /// <summary>
  /// Seconds between random impulses in the shake display types.
  /// </summary>
  private float hookes_timer = 0.2f;

  /// <summary>
  /// is_transitioning blocks slide advances and a second transition; is_closing stops a second
  /// Outro; image_flip picks which holder is next.
  /// </summary>
  private bool is_transitioning = false;
  private bool is_closing = false;
  private bool image_flip = false;

  /// <summary>
  /// Set on every PlayCutscene call and invoked at the end of Outro, or at once when the cutscene
  /// is not found.
  /// </summary>
  private ScriptFunctionDelegate _current_finished_callback;

  void Awake() {
    // A second instance removes its whole GameObject and returns before any setup, so only the
    // first one registers callbacks and subscriptions.
    if (instance != null && instance != this) {
      Destroy(this.gameObject);
      return;
    } else {
      instance = this;
    }
    DontDestroyOnLoad(this);

    // Both collections are static, so they are emptied here and filled later by _OnRefresh.
    cutscene_dict.Clear();
    headers.Clear();

    INVISIBLE_COLOR = new Color(1f, 1f, 1f, 0f);

    ArborConfig.RegisterOnRefreshedCallback(_OnRefresh);

    // Lookups are by child name and expect Canvas, slide_1, slide_2, tap_prompt_icon and
    // skip_button to exist.
    canvas = this.transform.Find("Canvas").GetComponent<Canvas>();
    canvas_cg = canvas.GetComponent<CanvasGroup>();
    image_1_rt = canvas.transform.Find("slide_1").GetComponent<RectTransform>();
    image_2_rt = canvas.transform.Find("slide_2").GetComponent<RectTransform>();
    tap_prompt_icon = canvas.transform.FindDescendentWithName("tap_prompt_icon").GetComponent<Image>();
    tap_prompt_rt = canvas.transform.FindDescendentWithName("tap_prompt_icon").GetComponent<RectTransform>();
    canvas.gameObject.SetActive(false);

    sub_skip_cutscene = ArborEventBus.Subscribe<EventCutsceneSkipRequest>(_OnEventCutsceneSkip);

    skip_button = canvas.transform.Find("skip_button").GetComponent<Button>();
    skip_button.onClick.AddListener(skip_button_pressed);

    // Advance requests are only listened for after a half-second delay.
    StartCoroutine(_InitialMouseDelay());
  }

  private void skip_button_pressed() {
    // Reports the skip and only publishes the request; the closing happens in the subscriber.
    AnalyticsEvent.CutsceneSkip(current_cutscene.data["cutscene_id"]);

    ArborEventBus.Publish(new EventCutsceneSkipRequest());
  }

  private void _OnEventCutsceneSkip(EventCutsceneSkipRequest e) {

    // Goes through _CloseCutscene so repeated skip events cannot start a second Outro.
    _CloseCutscene();

  }

  IEnumerator _InitialMouseDelay() {
    yield return new WaitForSeconds(0.5f); //prevents previous input from skipping the slide
    ArborEventBus.Subscribe<EventCutsceneSlideAdvanceRequested>(_OnCutsceneSlideAdvanceRequest);
  }

  /// <summary>
  /// Fades the canvas alpha from 0 to 1 over 0.5 s of elapsed Time.time; the final frame can
  /// overshoot 1, so alpha is set to exactly 1 afterwards. is_playing becomes true only here, which
  /// is what lets Update run _Process and bring up the first slide.
  /// </summary>
  IEnumerator Intro() {
    float duration_sec = 0.5f;
    float initial_time = Time.time;
    float progress = (Time.time - initial_time) / duration_sec;

    canvas_cg.blocksRaycasts = true;
    canvas_cg.interactable = true;

    while (progress <= 1f) {
      progress = (Time.time - initial_time) / duration_sec;
      canvas_cg.alpha = progress;
      yield return null;
    }

    canvas_cg.blocksRaycasts = true;
    canvas_cg.interactable = true;

    canvas_cg.alpha = 1f;
    is_playing = true;
  }

  /// <summary>
  /// Fades alpha from 1 to 0 over 0.5 s, then clears is_playing so the next Update hides the
  /// canvas, and clears is_closing so a later cutscene can close again. The data lookup throws if
  /// the cutscene row lacks a lua_on_complete header.
  /// </summary>
  IEnumerator Outro() {
    float duration_sec = 0.5f;
    float initial_time = Time.time;
    float progress = (Time.time - initial_time) / duration_sec;

    while (progress <= 1f) {
      progress = (Time.time - initial_time) / duration_sec;
      canvas_cg.alpha = 1 - progress;
      yield return null;
    }

    canvas_cg.blocksRaycasts = true;
    canvas_cg.interactable = true;
    canvas_cg.alpha = 0f;
    is_playing = false;
    is_closing = false;
    ArborLuaManager.ExecuteLuaScript(current_cutscene.data["lua_on_complete"], "on_complete_cutscene_lua_" + current_cutscene.data["cutscene_id"]);
    if (_current_finished_callback != null) {
      _current_finished_callback.Invoke();
    }
  }

  void Update() {
    // Runs every frame, even when nothing is playing.
    HookesLaw();

    //set camera
    if (canvas.worldCamera == null) {
      // Assigned once when no camera is set, switching the canvas to screen-space camera mode one
      // unit in front of it.
      canvas.worldCamera = Camera.main;
      canvas.renderMode = RenderMode.ScreenSpaceCamera;
      canvas.planeDistance = 1;
    }

    //figure out if we're active or not

    if (!is_playing) {
      // Whenever is_playing is false the canvas is switched off and the rest of Update is skipped.
      canvas.gameObject.SetActive(false);
      return;
    }

    //otherwise, activate stuff
    if (!canvas.gameObject.activeSelf) {
      // On the first active frame both holders' own sprites are cleared; slide art lives in
      // generated child layers.
      image_1_rt.GetComponent<Image>().sprite = null;
      image_2_rt.GetComponent<Image>().sprite = null;
      canvas.gameObject.SetActive(true);
    }
    //Starting from the pause for a bit
    tap_prompt_timer_sec -= Time.deltaTime;
    if (tap_prompt_timer_sec <= 0f && is_playing) {
      //make the image visible
      float t = Mathf.Abs((Mathf.Sin(Time.time * 5) + 1) / 2);

      Color c = Color.Lerp(INVISIBLE_COLOR, Color.white, t);
      tap_prompt_icon.color = Color.Lerp(tap_prompt_icon.color, c, 0.1f);
      // The icon bobs between y 20 and 50 because |sin| runs from 0 to 1 times 30, about every
      // 0.63 s.
      tap_prompt_rt.anchoredPosition = new Vector2(-20, 20 + (Mathf.Abs(Mathf.Sin(Time.time * 5)) * 30));
    } else {
      //make the image invisible
      tap_prompt_icon.color = Color.Lerp(tap_prompt_icon.color, INVISIBLE_COLOR, 0.3f);
    }

    if (is_playing) {
      _Process();
    }
    //////////////////////////////////////////////////////////////////
    //JUICE
    GetPreviousImageRT().localScale = Vector2.one;

    // change the direction we move
    if (current_display_type != null && current_display_type.ToLowerInvariant().Trim() == "shake_small") {
      GetPreviousImageRT().localScale = Vector2.one * 1.05f;
      hookes_timer -= Time.deltaTime;
      if (hookes_timer <= 0f) {
        hookes_timer = 0.2f;
        HookesBump(Screen.width * 0.0025f);
      }
    } else if (current_display_type != null && current_display_type.ToLowerInvariant().Trim() == "shake_large") {
      // shake_large: scale 1.1 and kicks up to 1% of width, e.g. 19.2 px at 1920 px.
      GetPreviousImageRT().localScale = Vector2.one * 1.1f;
      hookes_timer -= Time.deltaTime;
      if (hookes_timer <= 0f) {
        hookes_timer = 0.2f;
        HookesBump(Screen.width * 0.01f);
      }
    } else if (current_display_type != null && current_display_type.ToLowerInvariant().Trim() == "vibrate") {
      // vibrate stops the spring and instead jitters the holder itself within 0.5% of screen width
      // each frame.
      velocity = Vector2.zero;

      GetPreviousImageRT().localScale = Vector2.one * 1.05f;
      GetPreviousImageRT().anchoredPosition = UnityEngine.Random.insideUnitCircle * Screen.width * 0.005f;
    } else {
      // Any other or null display type stops the spring and centres the holder.
      velocity = Vector2.zero;
      GetPreviousImageRT().anchoredPosition = Vector2.zero;
    }


    if (skip_button != null && skip_button.gameObject.activeSelf) {
      // The skip button starts at scale zero in PlayCutscene and grows 5% of the remaining gap
      // each frame.
      skip_button.transform.localScale = Vector3.Lerp(skip_button.transform.localScale, Vector3.one, 0.05f);
    }

  }

  /// <summary>
  /// Damped spring pulling the previous holder's container back to its origin. Example: container
  /// at (10,0) with zero velocity gives velocity −3.5, damped to −3.325, so the container moves to
  /// (6.675,0).
  /// </summary>
  void HookesLaw() {
    var rect = GetPreviousImageRT().transform.Find("container").GetComponent<RectTransform>();
    // Calculate the force experienced by the point
    Vector2 force = -rect.anchoredPosition;
    // Acceleration = Force / Mass, and mass is just set to 1 so acceleration is just set to 'force'. Update the velocity.
    velocity += k * force;
    // Add damping to smooth out the effect of the applied force
    velocity *= dampening;
    // Update the position
    rect.anchoredPosition += velocity;
  }

  void HookesBump(float magnitude) {
    // Update the velocity
    velocity += UnityEngine.Random.insideUnitCircle * magnitude;
  }


  /// <summary>
  /// Records the next holder's position and picks a random target within 50 units of the origin.
  /// </summary>
  void GenerateNextPosition() {
    var rect = GetNextImageRT();
    current_pos = rect.anchoredPosition;
    next_pos = Vector2.zero + UnityEngine.Random.insideUnitCircle * 50f;
  }

  void _OnCutsceneSlideAdvanceRequest(EventCutsceneSlideAdvanceRequested e) {
    // Taps while not playing or mid-transition are dropped, not queued.
    if (!is_playing || is_transitioning) {
      return;
    }
    // With 4 slides desired_scene_index goes 0, 1, 2, 3; a tap while it is 3 reports the cutscene
    // as watched to the end and closes it.
    if (desired_scene_index < current_cutscene.slide_list.Count - 1) {

      desired_scene_index++;
      tap_prompt_timer_sec = ArborConfig.DBFloat("cutscene_tap_prompt_delay_sec", "db_stats");
    } else {
      //cutscene has ended!
      AnalyticsEvent.Custom("cutscene_watched_to_end", new Dictionary<string, object>{
          {"cutscene_id", current_cutscene.data["cutscene_id"] }
      });

      _CloseCutscene();
    }

  }

  void OnDestroy() {
    // Removes the refresh callback and skip subscription registered in Awake.
    ArborConfig.UnRegisterOnRefreshedCallback(_OnRefresh);
    ArborEventBus.Unsubscribe(sub_skip_cutscene);
  }

  /// <summary>
  /// Rebuilds all cutscenes from the sheet cutscene_data_0 and reloads the tap prompt sprite
  /// whenever the config refreshes.
  /// </summary>
  void _OnRefresh() {
    cutscene_dict.Clear();
    headers.Clear();
    tap_prompt_icon.sprite = ArborConfig.DBSprite("tap_prompt_icon", "db_img");
    _LoadCutscenes("cutscene_data_0");
  }

  private void _CloseCutscene() {
    if (is_closing) {
      return;
    }
    is_closing = true;
    StartCoroutine(Outro());
  }

  /// <summary>
  /// Starts at most one transition, always to current_scene_index + 1, so slides are never skipped
  /// over.
  /// </summary>
  void _Process() {
    //see if our slide index is different
    if (current_scene_index < desired_scene_index) {
      if (!is_transitioning) {
        StartCoroutine(TransitionToNewSlide(current_scene_index + 1));
      }
    }
  }


  /// <summary>
  /// With image_flip false the next holder is slide_2 and the previous slide_1. Each transition
  /// takes the next holder and then toggles the flag, so the slide just shown becomes the previous
  /// holder that Update animates.
  /// </summary>
  RectTransform GetNextImageRT() {
    if (image_flip) {
      return image_1_rt;
    } else {
      return image_2_rt;
    }
  }

  RectTransform GetPreviousImageRT() {
    if (!image_flip) {
      return image_1_rt;
    } else {
      return image_2_rt;
    }
  }

  /// <summary>
  /// The display type is set before the transition so effects follow the new slide, and the
  /// slide_start_lua cell is run first. Its chunk name uses current_scene_index, which still holds
  /// the old index here (-1 for the first slide).
  /// </summary>
  IEnumerator TransitionToNewSlide(int new_slide_index) {

    if (is_transitioning) {
      yield break;
    }
    is_transitioning = true;

    //which transition function should we run
    string transition = current_cutscene.slide_list[new_slide_index].transition_type;
    current_display_type = current_cutscene.slide_list[new_slide_index].display_type;
    ArborLuaManager.ExecuteLuaScript(current_cutscene.slide_list[new_slide_index].slide_data["slide_start_lua"], "cutscene_on_slide_start_lua_" + current_cutscene.data["cutscene_id"] + "_" + current_scene_index);
    // A null or unrecognised transition type falls to fadeup.
    switch (transition) {
      case "instant":
        yield return StartCoroutine(TransitionInstant(new_slide_index));
        break;

      case "bounce":
        yield return StartCoroutine(TransitionBounce(new_slide_index));
        break;

      case "fadeup":
        yield return StartCoroutine(TransitionFadeUp(new_slide_index));
        break;
      default:
        yield return StartCoroutine(TransitionFadeUp(new_slide_index));
        break;
    }

    // The index moves only after the transition coroutine has finished, which keeps _Process from
    // starting another.
    current_scene_index = new_slide_index;
    is_transitioning = false;

    ArborEventBus.Publish(new EventCutsceneNewSlideArrived());
  }

  /// <summary>
  /// Destroy takes effect at the end of the frame, so the old layers are gone by the next frame.
  /// Layers are added from last to first, so the first sprite becomes the last sibling and draws on
  /// top. Parallax is (i+1)/count: three layers get 1, 0.667 and 0.333 from back to front, and a
  /// single layer gets 0.
  /// </summary>
  void GenerateImageLayers(RectTransform container_rt, List<Sprite> image_layers){
    foreach (Transform kid in container_rt){
      Destroy(kid.gameObject);
    }
    for (int i = image_layers.Count -1; i > -1; i--){
      var go = new GameObject();
      go.AddComponent<RectTransform>().SetParent(container_rt);
      go.GetComponent<RectTransform>().sizeDelta = new Vector2(1960f,1120f);
      go.GetComponent<RectTransform>().anchoredPosition = new Vector2(-20f, -20f);
      go.GetComponent<RectTransform>().localScale = Vector2.one;

      var im = go.AddComponent<Image>();
      if (image_layers.Count <= 1){
        go.AddComponent<ParallaxUIGameobject>().parallax_factor = 0f;
      } else {
        go.AddComponent<ParallaxUIGameobject>().parallax_factor = (((float)i + 1f) / (float)image_layers.Count);
      }

      im.sprite = image_layers[i];
    }
  }

  /// <summary>
  /// The new slide rises from 15% of screen height below centre while its alpha follows the same
  /// eased value over 0.25 s. Sibling reordering puts it above the old slide, and the tap prompt
  /// and skip button above both. The end values are set outright because the last frame's progress
  /// can pass 1.
  /// </summary>
  IEnumerator TransitionFadeUp(int new_slide_index) {
    var image_layers = current_cutscene.slide_list[new_slide_index].image_layers;

    RectTransform next_rt = GetNextImageRT();
    RectTransform prev_rt = GetPreviousImageRT();
    image_flip = !image_flip;

    next_rt.GetComponent<CanvasGroup>().alpha = 0f;

    GenerateImageLayers(next_rt.transform.Find("container").GetComponent<RectTransform>(), image_layers);

    next_rt.transform.SetAsLastSibling();
    tap_prompt_icon.GetComponent<RectTransform>().SetAsLastSibling();
    skip_button.GetComponent<RectTransform>().SetAsLastSibling();

    float duration_sec = 0.25f;

    float initial_time = Time.time;
    float progress = (Time.time - initial_time) / duration_sec;
    Vector2 initial_pos = Vector2.down * (Screen.height * 0.15f);

    while (progress < 1f) {
      progress = (Time.time - initial_time) / duration_sec;

      float eased = slide_ease_fadeup.Evaluate(progress);
      next_rt.anchoredPosition = Vector2.Lerp(initial_pos, Vector2.zero, eased);
      next_rt.GetComponent<CanvasGroup>().alpha = eased;
      yield return null;
    }
    next_rt.anchoredPosition = Vector2.Lerp(initial_pos, Vector2.zero, 1f);
    next_rt.GetComponent<CanvasGroup>().alpha = 1f;
  }

  /// <summary>
  /// No movement: alpha rises linearly over 0.25 s and the position snaps to zero at the end.
  /// </summary>
  IEnumerator TransitionInstant(int new_slide_index)  {
    var image_layers = current_cutscene.slide_list[new_slide_index].image_layers;

    RectTransform next_rt = GetNextImageRT();
    RectTransform prev_rt = GetPreviousImageRT();
    image_flip = !image_flip;

    GenerateImageLayers(next_rt.transform.Find("container").GetComponent<RectTransform>(), image_layers);

    next_rt.transform.SetAsLastSibling();
    tap_prompt_icon.GetComponent<RectTransform>().SetAsLastSibling();
    skip_button.GetComponent<RectTransform>().SetAsLastSibling();

    next_rt.GetComponent<CanvasGroup>().alpha = 0f;

    float duration_sec = 0.25f;
    float initial_time = Time.time;
    float progress = (Time.time - initial_time) / duration_sec;
    Vector2 initial_pos = Vector2.down * (Screen.height * 0.15f);

    while (progress < 1f) {
      progress = (Time.time - initial_time) / duration_sec;

      next_rt.GetComponent<CanvasGroup>().alpha = progress;
      yield return null;
    }
    next_rt.anchoredPosition = Vector2.zero;
    next_rt.GetComponent<CanvasGroup>().alpha = 1f;
  }

  /// <summary>
  /// Shown at full alpha at once; scale is 1 plus the bounce curve value over 0.5 s, then reset to
  /// 1.
  /// </summary>
  IEnumerator TransitionBounce(int new_slide_index) {
    var image_layers = current_cutscene.slide_list[new_slide_index].image_layers;

    RectTransform next_rt = GetNextImageRT();
    RectTransform prev_rt = GetPreviousImageRT();
    image_flip = !image_flip;

    next_rt.GetComponent<CanvasGroup>().alpha = 1f;

    GenerateImageLayers(next_rt.transform.Find("container").GetComponent<RectTransform>(), image_layers);

    next_rt.transform.SetAsLastSibling();
    next_rt.anchoredPosition = Vector2.zero;
    tap_prompt_icon.GetComponent<RectTransform>().SetAsLastSibling();
    skip_button.GetComponent<RectTransform>().SetAsLastSibling();

    float duration_sec = 0.5f;

    float initial_time = Time.time;
    float progress = (Time.time - initial_time) / duration_sec;
    Vector2 initial_scale = Vector2.one;

    while (progress < 1f) {
      progress = (Time.time - initial_time) / duration_sec;

      float eased = slide_ease_bounce.Evaluate(progress);
      Vector2 new_scale = Vector2.one * (1 + eased);
      next_rt.localScale = new_scale;
      yield return null;
    }
    next_rt.localScale = initial_scale;
    next_rt.GetComponent<CanvasGroup>().alpha = 1f;
  }

  private void _LoadCutscenes(string cutscene_sheet_name) {
    // Returns early when the dictionary already has a key equal to the sheet name.
    if (cutscene_dict.ContainsKey(cutscene_sheet_name)) {
      return;
    }

    var query = ArborConfig.Query("A4:BZ900", cutscene_sheet_name);
    headers = ArborConfig.BuildHeaderList(query, 100, 0);
    CutsceneData current_cutscene = null;

    //otherwise we're making a new sheet category for the cutscene
    for (int i = 1; i < query.GetHeight(); i++) {

      //First, figure out if this a new cutscene
      string cutscene_id = query.GetString(0, i);

      if (cutscene_id != null && cutscene_id != "") {
        //add a cutscene to our dict if we've built one already
        if (current_cutscene != null) {
          AddNonEmptyCutscene(current_cutscene);
        }
        current_cutscene = new CutsceneData();
        current_cutscene.data = ReadRow(query, headers, 0, i);
      }

      if (current_cutscene != null) {
        //read in the slide data from the spreadsheet
        Sprite image_layer_1_sprite = query.GetSprite(4, i);
        Sprite image_layer_2_sprite = query.GetSprite(9, i);
        Sprite image_layer_3_sprite = query.GetSprite(11, i);
        Sprite image_layer_4_sprite = query.GetSprite(13, i);
        Sprite image_layer_5_sprite = query.GetSprite(15, i);
        Sprite image_layer_6_sprite = query.GetSprite(17, i);

        List<Sprite> image_layers = new List<Sprite>();
        if (image_layer_1_sprite != null){
          image_layers.Add(image_layer_1_sprite);
        }
        if (image_layer_2_sprite != null){
          image_layers.Add(image_layer_2_sprite);
        }
        if (image_layer_3_sprite != null){
          image_layers.Add(image_layer_3_sprite);
        }
        if (image_layer_4_sprite != null){
          image_layers.Add(image_layer_4_sprite);
        }
        if (image_layer_5_sprite != null){
          image_layers.Add(image_layer_5_sprite);
        }
        if (image_layer_6_sprite != null){
          image_layers.Add(image_layer_6_sprite);
        }

        // Display type from column 8, transition from column 6, config from column 7.
        string display_type = query.GetString(8, i);
        string slide_transition_type = query.GetString(6, i);
        string slide_config = query.GetString(7, i);

        Dictionary<string, string> slide_data = ReadRow(query, headers, 0, i);
        if (image_layers.Count > 0) {
          SlideData slide = new SlideData(slide_data, image_layers, slide_transition_type, display_type, slide_config);
          current_cutscene.slide_list.Add(slide);
        }
      }
    }

    // Flushes the last cutscene, which no later id row would otherwise add.
    if (current_cutscene != null) {
      AddNonEmptyCutscene(current_cutscene);
    }
  }

  /// <summary>
  /// Cutscenes with no slides are dropped, and for a repeated id the first one read is kept.
  /// </summary>
  private void AddNonEmptyCutscene(CutsceneData cutscene) {
    if (cutscene.slide_list.Count > 0) {
      if (!ArborCutsceneManager.cutscene_dict.ContainsKey(cutscene.data["cutscene_id"])) {
        ArborCutsceneManager.cutscene_dict.Add(cutscene.data["cutscene_id"], cutscene);
      } else {
        ArborDebug.Log("cutscene : declining because we have it already.");
      }
    } else {
      ArborDebug.Log("cutscene : declining due to having no slides.");
    }
  }

  private bool StringIsEmptyOrNull(string str) {
    return (str == null || str == "");
  }

  /// <summary>
  /// Each header maps to the cell at column x plus its index. IndexOf finds the first match and
  /// ContainsKey skips repeats, so a duplicated header keeps its first column's value.
  /// </summary>
  private Dictionary<string, string> ReadRow(ArborSpreadsheetQuery query, List<string> headers, int x, int y) {
    Dictionary<string, string> row = new Dictionary<string, string>();

    //store the header info
    foreach (var header in headers) {
      if (!row.ContainsKey(header)) {
        string value = query.GetString(x + headers.IndexOf(header), y);
        row[header] = value;
      }
    }
    return row;
  }
	
  public void PlayCutscene(string cutscene_name, System.Action finished_callback = null, string bgm_audio_id = null, bool force_unskippable = false) {
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 1");
    // Wraps the Action as a script delegate that ignores its arguments and returns null.
    PlayCutscene(cutscene_name, (ScriptFunctionDelegate)(args => { if (finished_callback != null) { finished_callback(); } return null; }), bgm_audio_id, force_unskippable);
  }

  public static bool DoesCutsceneExist(string cutscene_id) {
    return cutscene_dict.ContainsKey(cutscene_id);
  }

  public static bool IsPlaying() {
    return instance != null && instance.is_playing;
  }

  public static bool HasWatchedCutsceneBefore(string cutscene_id) {
    return ArborPlayerPrefs.HasKey("__cutscene__" + cutscene_id);
  }

  /// <summary>
  /// Waits frame by frame until the finish callback fires; when the cutscene is missing the
  /// callback runs at once, so the loop never waits. Requires instance to be set.
  /// </summary>
  public static IEnumerator DoPlayCutscene(string cutscene_name, string bgm_audio_id = null, bool force_unskippable = false) {
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 1");
    bool playing_cutscene = true;
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 2");
    instance.PlayCutscene(cutscene_name, () => {
      playing_cutscene = false;
      return;
    }, bgm_audio_id, force_unskippable);

    while (playing_cutscene) {
      yield return null;
    }
  }

  public void PlayCutscene(string cutscene_name, ScriptFunctionDelegate finished_callback = null, string bgm_audio_id = null, bool force_unskippable = false) {
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 3");
    image_1_rt.GetComponent<Image>().sprite = null;
    image_2_rt.GetComponent<Image>().sprite = null;

    // Stored before the lookup so the not-found branch can call it.
    _current_finished_callback = finished_callback;

    if (cutscene_dict.ContainsKey(cutscene_name)) {
      ArborDebug.Log("STORY SURV INTRO CUTSCENE 4");
      current_scene_index = -1;
      desired_scene_index = 0;
      current_cutscene = cutscene_dict[cutscene_name];

      StartCoroutine(Intro());

      canvas.gameObject.SetActive(true);
      tap_prompt_timer_sec = ArborConfig.DBFloat("cutscene_tap_prompt_delay_sec", "db_stats");
      ArborLuaManager.ExecuteLuaScript(current_cutscene.data["lua_on_start"], "cutscene_lua_on_start_" + current_cutscene.data["cutscene_id"]);
      // A null or blank id falls back to bgm_cutscene.
      if(bgm_audio_id == null || bgm_audio_id.Trim() == ""){
          bgm_audio_id = "bgm_cutscene";
      }
      ArborAudioManager2.RequestBGM(bgm_audio_id, 1.5f, true);
    } else {
      ArborDebug.LogError("[ArborCutsceneManager] Failed to locate cutscene [" + cutscene_name + "] in cutscene config data");

      foreach (var key in cutscene_dict.Keys) {
        ArborDebug.Log("Found key : [" + key + "]");
      }
      // When the name is unknown the callback runs at once and current_cutscene keeps its earlier
      // value.
      if (finished_callback != null) {
        finished_callback();
      }
    }

    Sprite skip_sprite = ArborConfig.DBSprite("img_cutscene_skip_button", "db_img");
    skip_button.GetComponent<Image>().sprite = skip_sprite;

    //always start skip button at 0.
    skip_button.transform.localScale = Vector3.zero;
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 5");
    //if player has watched this list before, then allow skipping
    string watched_before_key = "__cutscene__" + cutscene_name;
    // The skip button hides when forced, on a first viewing, or for 3 or fewer slides, and the
    // watched key is written in those cases. So a 5-slide cutscene hides it on its first play and
    // shows it on the next, while a 3-slide one never shows it.
    if ((force_unskippable) || !ArborPlayerPrefs.HasKey(watched_before_key) || (current_cutscene != null && current_cutscene.slide_list.Count <= 3)) {
      skip_button.gameObject.SetActive(false);
      ArborPlayerPrefs.SetInt(watched_before_key, 1);
    } else {
      skip_button.gameObject.SetActive(true);
    }
    ArborDebug.Log("STORY SURV INTRO CUTSCENE 6");

    AnalyticsEvent.CutsceneStart(cutscene_name);

  }

  /// <summary>
  /// Clicks only log here; slides advance through the event bus subscription, not these handlers.
  /// </summary>
  public override void OnClickDown() {
    ArborDebug.Log("CLICKED ON CUTSCENE");
  }
  public override void OnClickUp() {

  }
  public override void OnHoverIn() {

  }
  public override void OnHoverOut() {

  }

}
