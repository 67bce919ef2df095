/*
 * Fades the screen to black, loads a scene, waits until it is active and fades back in. It then
 * publishes a completion event and runs the caller's callback. The black overlay is created once
 * on first use and survives scene loads. A static flag lets only one transition run at a time;
 * later requests wait for it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class SceneTransitionManager
{
	const float fade_duration_sec = 0.25f;

	static CanvasGroup fade_group;
	static bool transitioning = false;

	public static string GetCurrentSceneName()
	{
		return SceneManager.GetActiveScene().name;
	}

	// A request made while another transition runs starts once that one has finished.
	// from_player: the callers pass true when a player's action asked for the change; the fade is the same.
	public static void RequestSceneTransitionFade(string scene_name, DelegateVoidNoParam on_done = null, bool from_player = false)
	{
		ArborCoroutine.ArborStartCoroutine(DoTransition(scene_name, on_done));
	}

	static IEnumerator DoTransition(string scene_name, DelegateVoidNoParam on_done)
	{
		// Each waiting request polls every frame until the running transition clears the flag.
		while (transitioning)
			yield return null;
		transitioning = true;
		CanvasGroup fade = GetFade();
		yield return Fade(fade, 1f);

		SceneManager.LoadScene(scene_name);
		// LoadScene takes effect on a later frame, so this waits for the new scene to be active
		// before fading in.
		while (GetCurrentSceneName() != scene_name)
			yield return null;

		yield return Fade(fade, 0f);
		transitioning = false;

		// The event fires after the flag clears, so a handler can start another transition at
		// once.
		ArborEventBus.Publish(new EventSceneTransitionCompleted());
		if (on_done != null)
			on_done();
	}

	static IEnumerator Fade(CanvasGroup fade, float target_alpha)
	{
		float start_alpha = fade.alpha;
		float start_time = Time.time;
		// A fade always takes the full 0.25 s from the current alpha. The assignment after the
		// loop snaps to the target value.
		while (Time.time - start_time < fade_duration_sec)
		{
			fade.alpha = Mathf.Lerp(start_alpha, target_alpha, (Time.time - start_time) / fade_duration_sec);
			yield return null;
		}
		fade.alpha = target_alpha;
		// The overlay blocks clicks while any of it shows and lets them through once fully
		// transparent.
		fade.blocksRaycasts = target_alpha > 0f;
	}

	static CanvasGroup GetFade()
	{
		if (fade_group == null)
		{
			GameObject fade_object = new GameObject("_SceneTransitionFade");
			ArborGameObject.DontDestroyOnLoad(fade_object);
			Canvas canvas = fade_object.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// Sorting order 1000 draws the overlay above canvases with lower orders.
			canvas.sortingOrder = 1000;
			fade_object.AddComponent<Image>().color = Color.black;
			fade_group = fade_object.AddComponent<CanvasGroup>();
			fade_group.alpha = 0f;
			fade_group.blocksRaycasts = false;
		}
		return fade_group;
	}
}
