/*
 * Runs a single persistent 9-to-1 countdown drawn as 3D text meshes in front of the main camera.
 * Awake keeps one instance across scenes, stores each small letter's position and text, then hides
 * everything. The static Launch starts the DoCountdown coroutine, which plays audio, swings the
 * big number once per second and, when the count reaches zero, scatters the letters with temporary
 * rigidbodies. Update keeps the group ahead of the camera and bobs the letters while a countdown
 * runs. End, also run on any active-scene change, clears the state, calls the queued callback and
 * hides the display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class ContinueCountdown3DUI : MonoBehaviour
{
  public List<TextMesh> small_letters = new List<TextMesh>();
  private TextMesh big_number_text;
  private Dictionary<TextMesh, Vector3> small_letter_initial_localpositions = new Dictionary<TextMesh, Vector3>();
  private Dictionary<TextMesh, string> small_letter_to_character = new Dictionary<TextMesh, string>();
  private int count = 9;
  private bool game_over;
  private bool active;
  private DelegateVoidNoParam on_finished_callback;
  private Vector3 initial_big_number_text_localposition;

  /// <summary>
  /// Launch, End and Disappear go through this field, so they assume Awake has already run on some
  /// instance.
  /// </summary>
  static ContinueCountdown3DUI instance;
  void Awake()
  {
    // A second copy destroys its own GameObject, leaving the first instance and its scene-change
    // subscription in place.
    if (instance != null && instance != this)
    {
      Destroy(this.gameObject);
      return;
    }
    ArborGameObject.DontDestroyOnLoad(this.gameObject);
    instance = this;

    count = 9;
    game_over = false;
    active = false;

    big_number_text = transform.Find("continue_big_number").GetComponent<TextMesh>();
    big_number_text.text = "";
    initial_big_number_text_localposition = big_number_text.transform.localPosition;

    // Position and text are stored before scrambling, because DoCountdown restores the text from
    // this map and Update bobs each letter around its stored x and z.
    foreach(TextMesh tm in small_letters){
      small_letter_initial_localpositions[tm] = tm.transform.localPosition;
      small_letter_to_character[tm] = tm.text;

      tm.transform.localPosition = Random.onUnitSphere * 10;
      tm.text = "";
    }

    SceneManager.activeSceneChanged += _OnSceneChanged;
    Disappear();
  }
  /// <summary>
  /// The coroutine is stopped first so it cannot go on setting texts after End hides them.
  /// </summary>
  void _OnSceneChanged(Scene new_scene, Scene old_scene){
    StopAllCoroutines();
    End();
  }

  public static void Launch(DelegateVoidNoParam finished_callback = null){
    // A call made while a countdown runs is ignored, and its callback is not queued.
    if (instance.active){return;}

    if (finished_callback != null){
      instance.on_finished_callback += finished_callback;
    }
    instance.active = true;

    instance.count = 9;
    instance.game_over = false;
    instance.StartCoroutine(instance.DoCountdown());
  }

  public static void End(){
    instance.active = false;
    if (instance.on_finished_callback != null){
      instance.on_finished_callback();
    }
    instance.on_finished_callback = null;
    Disappear();
  }

  /// <summary>
  /// Hides by moving every mesh far away and blanking its text, not by disabling objects.
  /// </summary>
  static void Disappear(){
    foreach(TextMesh tm in instance.small_letters){
      tm.text = "";
      tm.transform.localPosition = Vector3.one * 9999;
    }
    instance.big_number_text.transform.position = Vector3.one * 9999;
    instance.big_number_text.text = "";
  }

  void Update()
  {
    transform.position = 
      Camera.main.transform.position + 
      Camera.main.transform.forward * 5 + 
      - Camera.main.transform.up * 0.75f;
    transform.forward = Camera.main.transform.forward;
    // Orthographic size 5 gives scale 1; size 10 doubles the display.
    transform.localScale = Vector3.one * (Camera.main.orthographicSize / 5);

    if (game_over || !active){return;}

    // Small letters: bob up and down in a wave
    float offset = 2 * Mathf.PI / small_letters.Count;
    // offset spreads one sine period over the letters: with 4 letters the phases are 0, π/2, π and
    // 3π/2. Time.time times π gives a 2-second cycle.
    for (int i = 0; i < small_letters.Count; i ++)
    {
      float progress = Mathf.Sin(Time.time * Mathf.PI + i * offset);
      TextMesh tm = small_letters[i];
      Vector3 init_localpos = small_letter_initial_localpositions[tm];
      Vector3 target_localpos = new Vector3(init_localpos.x, 4 + progress * 0.5f, init_localpos.z);
      // Lerping 20% per frame eases letters in from their scattered start toward height 4 plus or
      // minus 0.5.
      tm.transform.localPosition = Vector3.Lerp(tm.transform.localPosition, target_localpos, 0.2f);
    }
  }

  IEnumerator DoCountdown()
  {
    ArborAudioManager2.RequestBGM("bgm_continue_countdown", 0.5f, false);
    AudioClip continue_vocal = ArborConfig.DBClip("vocal_continue", "db_aud");
    if (continue_vocal != null){
      ArborAudioManager2.RequestVocal(continue_vocal);
    }

    // Put everything into position without doing any animation
    foreach(TextMesh tm in small_letters){
      tm.transform.localPosition = Random.onUnitSphere * 10;
      tm.text = small_letter_to_character[tm];
      tm.transform.localRotation = Quaternion.identity;
    }

    yield return new WaitForSeconds(1);

    big_number_text.text = "9";
    big_number_text.transform.localPosition = initial_big_number_text_localposition;

    Quaternion beginning_angle = new Quaternion();
    beginning_angle.SetLookRotation(Vector3.right, Vector3.up);
    Quaternion ending_angle = new Quaternion();
    ending_angle.SetLookRotation(-Vector3.right, Vector3.up);
    count = 9;
    // Each pass shows the count and swings the number from facing +x to facing -x over one second,
    // so 9 passes take about 9 seconds.
    while(count > 0){
      // Countdown can get interrupted by scene changes
      if (!instance.active){
        yield break;
      }

      big_number_text.text = count.ToString();
      big_number_text.transform.localRotation = beginning_angle;

      ArborAudioManager2.RequestVocal("vocal_continue_" + count, "db_aud");

      float duration_sec = 1;
      float initial_time = Time.time;
      float progress = (Time.time - initial_time) / duration_sec;
      // progress can pass 1 on the last frame, but Slerp clamps it to the ending angle.
      while(progress < 1){
        progress = (Time.time - initial_time) / duration_sec;
        big_number_text.transform.localRotation = Quaternion.Slerp(beginning_angle, ending_angle, progress);
        yield return null;
      }
      AnalyticsEvent.Custom("did_giveup_countdownwaitout", null);
      count --;
    }

    // Setting game_over stops Update from pulling the spilled letters back into their wave.
    game_over = true;
    SpillSmallCharacters();
    if (on_finished_callback != null){
      on_finished_callback();
    }
    on_finished_callback = null;

    // Letters fly without gravity for a second before their rigidbodies are removed; active is
    // cleared only after this, so Launch is refused until then.
    yield return new WaitForSeconds(1);
    foreach(TextMesh tm in small_letters){
      if(tm.gameObject.GetComponent<Rigidbody>() != null)
      Destroy(tm.gameObject.GetComponent<Rigidbody>());
      tm.text = "";
    }
    active = false;
  }

  void SpillSmallCharacters(){
    for (int i = 0; i < small_letters.Count; i ++){
      Rigidbody rb = small_letters[i].gameObject.AddComponent<Rigidbody>();
      rb.useGravity = false;
      rb.velocity = Random.onUnitSphere * 30;
      rb.angularVelocity = Random.insideUnitSphere*10;
    }
  }

  void OnDestroy(){
    ArborDebug.Log("ContinueCountdown Destroyed");
  }
}
