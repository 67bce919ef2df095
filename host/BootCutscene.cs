// The cutscene manager of the first scene: its canvas with the two slides (each a click target with a `container` for the
// image layers), the tap prompt and the skip button; and the `cutscene` scene (only a camera: its name drives the HUD).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildCutscene()
		{
			GameObject manager = Inactive<ArborCutsceneManager>("ArborCutsceneManager", cutscenes =>
			{
				cutscenes.slide_ease_fadeup = Ease("out");
				// A bounce: the slide swells a little and settles back (the manager scales it by 1 + the curve).
				cutscenes.slide_ease_bounce = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 0.15f), new Keyframe(1f, 0f));
			});
			GameObject canvas = Child(manager, "Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
			canvas.GetComponent<Canvas>().sortingOrder = 100;
			foreach (string slide_name in new[] { "slide_1", "slide_2" })
			{
				GameObject slide = Child(canvas, slide_name, typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(Button), typeof(CutsceneSlide));
				slide.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
				slide.GetComponent<Image>().color = Color.clear;
				Child(slide, "container", typeof(RectTransform));
			}
			Child(canvas, "tap_prompt_icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
			GameObject skip = Child(canvas, "skip_button", typeof(RectTransform), typeof(Image), typeof(Button));
			UIText(skip, "Text", "Skip");
			manager.SetActive(true);
		}

		static void BuildCutsceneScene()
		{
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			camera.GetComponent<Camera>().orthographic = true;
			camera.transform.position = new Vector3(0f, 0f, -10f);
		}
	}
}
