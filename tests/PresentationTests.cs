using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	/// <summary>Config-driven backgrounds (J101) and presentation effects (J107).</summary>
	[Collection("booted")]
	public class PresentationTests
	{
		readonly BootedGame game;
		public PresentationTests(BootedGame game) { this.game = game; }

		// J101: the title's layers come from the `title_screen` sheet (a sliding textured quad each), with the pulsing tap prompt.
		[Fact]
		public void TitleLayersComeFromTheSheet()
		{
			var manager = new GameObject("ScreenLayersArtManager");
			// The component is added while the object is inactive, so mat is set before its Awake
			// and OnEnable run on activation.
			manager.SetActive(false);
			manager.AddComponent<ScreenLayersArtManager>().mat = Resources.Load<Material>("ArborBGLayer");
			manager.SetActive(true);
			// A condition that is never true makes RunUntil run the full 10 frames.
			game.RunUntil(() => false, 10);
			GameObject layer = GameObject.Find("parallax_titlescreen_layer_0");
			Assert.NotNull(layer);
			Assert.True(layer.GetComponent<Renderer>().enabled);
			Assert.Equal(0.01f, layer.GetComponent<SlideTextureMaterialConstantVelocity>().movement_x);
			Assert.Equal(0.2f, layer.GetComponent<ParallaxGameobject>().factor);
			var prompt = GameObject.Find("parallax_titlescreen_tapprompt").GetComponent<SpriteRenderer>();
			Assert.NotNull(prompt.sprite);
			float a = prompt.color.a;
			game.RunUntil(() => false, 7);
			// Alpha samples 7 frames apart must differ, which shows the prompt pulsing.
			Assert.NotEqual(a, prompt.color.a);
			// These objects are removed so later tests in the shared game do not find them.
			Object.Destroy(layer);
			Object.Destroy(prompt.gameObject);
			Object.Destroy(manager);
		}

		// J101: a stage's bg: cell lays its `gameplay_backgrounds` layer (sample stage s2), a sliding textured quad that follows the camera by its factor.
		[Fact]
		public void AStageCellLaysItsBackground()
		{
			GameplayTests.Play(game, "s2");
			GameObject layer = GameObject.Find("gameplay_background_layer");
			Assert.NotNull(layer);
			Assert.Equal(0.5f, layer.GetComponent<ParallaxGameobject>().factor);
			Assert.Equal(0.02f, layer.GetComponent<SlideTextureMaterialConstantVelocity>().movement_x);
		}

		// J107: a spring scale settles on its desired scale, a fade-out fades and stops blocking, a billboard faces the camera.
		[Fact]
		public void SpringFadeAndBillboardEffects()
		{
			var spring = new GameObject("spring", typeof(HookesScale));
			// The scale starts at 2, so settling on 1 shows the spring moved it.
			spring.transform.localScale = Vector3.one * 2f;
			var fade = new GameObject("fade", typeof(RectTransform), typeof(CanvasGroup));
			// 120 frames is well past the 0.5 s fade.
			fade.AddComponent<FadeOutOverTime>().duration_sec = 0.5f;
			var billboard = new GameObject("billboard", typeof(ShouldBillboard));
			game.RunUntil(() => false, 120);
			Assert.Equal(1f, spring.transform.localScale.x, 2);
			Assert.Equal(0f, fade.GetComponent<CanvasGroup>().alpha);
			Assert.False(fade.GetComponent<CanvasGroup>().blocksRaycasts);
			Assert.True(Vector3.Distance(Camera.main.transform.forward, billboard.transform.forward) < 0.001f);
			foreach (var go in new[] { spring, fade, billboard }) Object.Destroy(go);
		}
	}
}
