/*
 * Runs the boot loading screen. Awake finds the UI children by name and starts two coroutines.
 * DoLoadingProcess checks connectivity, loads project metadata, sets the background and music,
 * fades out the cover, starts panel polling and authentication, waits for auth and config, and
 * then enters stage t1 or the title scene. Update animates the icon, the progress bar and the
 * bouncing characters from ArborConfig's progress. The panel coroutines share the
 * loading_panel_visible flag.
 */
using MoonSharp.Interpreter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour {
	/// <summary>
	/// Characters bounced in a travelling wave by Update.
	/// </summary>
	public List<RectTransform> loading_bouncy_characters = new List<RectTransform>();
	/// <summary>
	/// Bar width, in UI units, at 100% completion.
	/// </summary>
	private float loading_bar_max_width = 450;

	private Text loading_text;
	private Text loading_text_details;
	private CanvasGroup cover_cg;
	private RawImage loading_screen;

	private RectTransform panel_rt;
	public AnimationCurve panel_ease;
	private bool config_finished_refreshing;

	private RectTransform loading_bar_rt;

	private Vector2 desired_loading_bar_dimensions = Vector2.one;

	private RectTransform insta_loading_icon_rt;
	private CanvasGroup insta_loading_icon_cg;
	/// <summary>
	/// Cleared by DoLoadingProcess once the background and music are set; Update then fades the
	/// icon out.
	/// </summary>
	private bool should_show_insta_loading_icon = true;

	void Awake() {
		should_show_insta_loading_icon = true;
		loading_text = transform.FindDescendentWithName("loading_text").GetComponent<Text>();
		loading_text_details = transform.FindDescendentWithName("loading_text_details").GetComponent<Text>();
		panel_rt = transform.FindDescendentWithName("loading_panel").GetComponent<RectTransform>();
		loading_bar_rt = transform.FindDescendentWithName("loading_progress_bar").GetComponent<RectTransform>();
		cover_cg = transform.FindDescendentWithName("cover").GetComponent<CanvasGroup>();
		loading_screen = transform.FindDescendentWithName("loading_screen").GetComponent<RawImage>();
		// The cover starts opaque and is faded out by DoLoadingProcess.
		cover_cg.alpha = 1f;

		insta_loading_icon_rt = transform.FindDescendentWithName("insta_loading_icon").GetComponent<RectTransform>();
		insta_loading_icon_cg = insta_loading_icon_rt.GetComponent<CanvasGroup>();
		insta_loading_icon_cg.GetComponent<Image>().sprite = Resources.Load<Sprite>("__game_icon");

		desired_loading_bar_dimensions = new Vector2(ArborConfig.GetCompletionPercentage() * loading_bar_max_width, loading_bar_rt.sizeDelta.y);
		StartCoroutine(DoLoadingProcess());
		StartCoroutine(DoLoadingAnimation());
		ArborConfig.RegisterOnRefreshedCallback(_OnRefresh);
	}

	private int num_dots = 1;
	void Update() {
		float insta_loading_icon_goal_alpha = 1f;
		if (!should_show_insta_loading_icon) {
			insta_loading_icon_goal_alpha = 0f;
		}
		// Closes 20% of the alpha gap per frame, so the fade speed depends on frame rate.
		insta_loading_icon_cg.alpha += (insta_loading_icon_goal_alpha - insta_loading_icon_cg.alpha) * 0.2f;
			Quaternion insta_loading_desired_lerp_a = Quaternion.identity;
			insta_loading_desired_lerp_a.eulerAngles = new Vector3(0f, 0f, -10f);
			Quaternion insta_loading_desired_lerp_b = Quaternion.identity;
			insta_loading_desired_lerp_b.eulerAngles = new Vector3(0f, 0f, 10f);
			// The sine is remapped to 0..1, so the icon rocks between -10 and +10 degrees about
			// every 1.57 seconds.
			insta_loading_icon_rt.rotation = Quaternion.Slerp(insta_loading_desired_lerp_a, insta_loading_desired_lerp_b, (Mathf.Sin(Time.time * 4f) + 1f) / 2f);

		loading_text_details.text = ArborConfig.GetCompletionMessage();
		desired_loading_bar_dimensions = new Vector2(ArborConfig.GetCompletionPercentage() * loading_bar_max_width, loading_bar_rt.sizeDelta.y);
		// The bar width tracks completion times 450 and eases 5% of the way per frame.
		loading_bar_rt.sizeDelta = Vector2.LerpUnclamped(loading_bar_rt.sizeDelta, desired_loading_bar_dimensions, 0.05f);

		// Advances a fixed 1/60 per frame, whatever the real deltaTime.
		dot_t += 1f / 60f;
		// Phases are spread across 270 degrees. For example, three characters sit 90 degrees
		// apart. An empty list simply skips the loop.
		float diff = (Mathf.PI + Mathf.Deg2Rad * 90f) / (float)loading_bouncy_characters.Count;
		for (int i = 0; i < loading_bouncy_characters.Count; i++) {
			float offset = i * diff;
			RectTransform ren = loading_bouncy_characters[i];
			// The absolute sine keeps each character between y = -20 and -5, bouncing up from its
			// base.
			ren.anchoredPosition = new Vector2(ren.anchoredPosition.x, -20f + Mathf.Abs(Mathf.Sin(-dot_t * 3f + offset)) * 15f);
		}
	}

	IEnumerator DoLoadingAnimation() {
		// num_dots cycles 2, 3, 0, 1, and the text shows that many dots plus one. The first tick
		// shows "Loading...", then four dots, one and two, every 0.1 seconds until config is
		// initialized.
		while (!ArborConfig.IsInitialized()) {
			num_dots++;
			num_dots %= 4;
			string dots = ".";
			for (int i = 0; i < num_dots; i++) {
				dots += ".";
			}
			loading_text.text = "Loading" + dots;
			yield return new WaitForSeconds(0.1f);
		}
	}

	private void _OnRefresh() {
		config_finished_refreshing = true;
		ArborConfig.UnRegisterOnRefreshedCallback(_OnRefresh);
	}

	private float dot_t;

	IEnumerator DoLoadingProcess() {
		ArborWebResult connected_result = new ArborWebResult();
		yield return StartCoroutine(ArborWeb.IsConnectedToInternet(connected_result));
		// bool.Parse throws unless the text is "True" or "False", ignoring case.
		bool connected_to_internet = bool.Parse(connected_result.text);
		ArborDebug.Log("Connected to internet : " + connected_to_internet);
		// With no connection, a notice is shown, but loading continues afterward.
		if (!connected_to_internet) {
			yield return new WaitForSeconds(1f);
			yield return StartCoroutine(ArborUIManager.DoSimpleNotification("Apologies! We're struggling with the network connection. Please restart the game or refresh the web page."));
		}

		yield return StartCoroutine(ArborConfig.InitializeDefaultProjectMetadata());

		Texture2D main_menu_background_tex = null;
		// Falls back to bundled resources when the project metadata lacks the image or music.
		if (ArborConfig.ExistsMetadataImageOfProject("loading_screen_url")) {
			main_menu_background_tex = ArborConfig.GetMetadataImageOfProject("loading_screen_url");
		}
		else {
			main_menu_background_tex = Resources.Load<Texture2D>("default_loading_background_image");
		}
		loading_screen.texture = main_menu_background_tex;
		AudioClip music_clip = ArborConfig.GetMetadataAudioOfProject("loading_music");
		if (music_clip == null) {
			music_clip = Resources.Load<AudioClip>("default_loading_music");
		}
		ArborAudioManager2.RequestBGMClip(music_clip);
		should_show_insta_loading_icon = false;

		float initial_time = Time.time;
		float duration_sec = 0.25f;
		// Fades the cover from 1 to 0 over 0.25 seconds. Alpha is then pinned to 0, since the last
		// step can overshoot.
		float progress = (Time.time - initial_time) / duration_sec;
		
		while (progress < 1f) {
			progress = (Time.time - initial_time) / duration_sec;
			cover_cg.alpha = (1f - progress);
			yield return null;
		}
		
		cover_cg.alpha = 0f;

		ArborEventBus.Publish(new EventDisableAudioButtonSpawn());
		// Started without waiting, so it runs alongside the auth steps below.
		StartCoroutine(LoadingPanelPollingLoop());

		// Guest or existing accounts retry guest login; otherwise the auth UI is requested.
		if (!ArborAuthManager.IsAuthorized() && (ArborUserManager.IsGuestAccount() || ArborUserManager.DoesAccountExist())) {
			StartCoroutine(AttemptGuestLogin());
		} else if (!ArborAuthManager.IsAuthorized()){
			ArborAuthManager.RequestAuth();
		}

		// Both auth (or its skipping) and config initialization must finish before continuing.
		while (!ArborAuthManager.IsAuthorizedOrSkipped() || !ArborConfig.IsInitialized()) {
			yield return null;
		}
		ArborPaymentsManager.RefreshProductListing();
		yield return new WaitForSeconds(0.75f);

		if (ArborCutsceneManager.DoesCutsceneExist("pretitle")) {
			yield return ArborCutsceneManager.DoPlayCutscene("pretitle");
		}

		// Holding LeftShift skips stage t1 and goes to the title scene.
		if (Stage.DoesStageExist("t1") && !ArborInput.GetKey(KeyCode.LeftShift)) {
			GameplayManager.LoadGameplay(new LoadGameplayConfig {
				desired_stage = "t1",
				enable_pre_battle_currency_drop = false,
				enable_posse = false,
				
				intro_cutscene_dialogue_node = "t1",
				should_do_UI_intro = false,
				should_do_spinning_intro = false,

				force_gameplay_scene = true,
				use_player_cards = false
			});
		}
		else { 
			SceneTransitionManager.RequestSceneTransitionFade("title", null, false);
		}
	}

	/// <summary>
	/// Republishes the guest auth request every 0.5 seconds, with no retry limit, until authorized.
	/// </summary>
	IEnumerator AttemptGuestLogin() {
		while (!ArborAuthManager.IsAuthorized()) {         
			ArborEventBus.Publish(new EventGuestAuthRequested());
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Starts config initialization. While it runs, the loading panel is hidden whenever the auth
	/// UI is visible and shown otherwise. Once config is ready, the panel is hidden.
	/// </summary>
	IEnumerator LoadingPanelPollingLoop() {
		ArborConfigManager.Initialize();
		while (!ArborConfig.IsInitialized()) {
			if (ArborAuthManager.IsVisible() && loading_panel_visible) {
				yield return new WaitForSeconds(0.25f);
				yield return StartCoroutine(TransitionLoadingPanelOut());
				yield return new WaitForSeconds(0.5f);
			}
			if (!ArborAuthManager.IsVisible() && !loading_panel_visible) {
				yield return StartCoroutine(TransitionLoadingPanelIn());
			}

			yield return null;
		}
		if (loading_panel_visible) {
			yield return new WaitForSeconds(0.25f);
			yield return StartCoroutine(TransitionLoadingPanelOut());
			yield return new WaitForSeconds(0.5f);
		}
	}

	private bool loading_panel_visible;

	/// <summary>
	/// The flag is set only at the end, so a second call mid-animation is not blocked. The panel
	/// slides up from a quarter screen below while fading in over 0.5 seconds.
	/// </summary>
	IEnumerator TransitionLoadingPanelIn() {
		if (loading_panel_visible) {
			yield break;
		}

		panel_rt.GetComponent<CanvasGroup>().alpha = 0f;
		float initial_time = Time.time;
		float duration_sec = 0.5f;
		float progress = (Time.time - initial_time) / duration_sec;
		while (progress < 1f) {
			progress = (Time.time - initial_time) / duration_sec;
			panel_rt.GetComponent<CanvasGroup>().alpha = progress;
			panel_rt.anchoredPosition = Vector2.LerpUnclamped(Vector2.down * Screen.height * 0.25f, Vector2.zero, panel_ease.Evaluate(progress));
			yield return null;
		}
		// Snaps to the exact rest position after the eased loop.
		panel_rt.anchoredPosition = Vector2.zero;

		loading_panel_visible = true;
	}

	/// <summary>
	/// Mirrors TransitionLoadingPanelIn: it fades out and slides down a quarter screen over 0.5
	/// seconds, then pins alpha to 0.
	/// </summary>
	IEnumerator TransitionLoadingPanelOut() {
		if (!loading_panel_visible) {
			yield break;
		}

		float duration_sec = 0.5f;
		float initial_time = Time.time;
		float progress = (Time.time - initial_time) / duration_sec;
		while (progress < 1f) {
			progress = (Time.time - initial_time) / duration_sec;
			panel_rt.GetComponent<CanvasGroup>().alpha = (1f - progress);
			panel_rt.anchoredPosition = Vector2.LerpUnclamped(Vector2.zero, Vector2.down * Screen.height * 0.25f, panel_ease.Evaluate(progress));
			yield return null;
		}
		panel_rt.GetComponent<CanvasGroup>().alpha = 0f;

		loading_panel_visible = false;
	}
}
