using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	[Collection("booted")]
	public class EngineServicesTests
	{
		readonly BootedGame game;
		public EngineServicesTests(BootedGame game) { this.game = game; }

		// The operator's Lua console: an exception in the C# a line calls is printed as the engine prints one, and the console goes on.
		[Fact]
		public void LuaConsoleReportsACSharpExceptionAndGoesOn()
		{
			// The first line calls DBFloat on a sheet that does not exist, which throws a
			// NullReferenceException. Both lines go in one Input call, so "[lua] 2" shows that the
			// console kept evaluating after the exception.
			string output = game.Input("lua ArborConfig.DBFloat(\"x\", \"no_such_sheet\")", "lua return 1 + 1");
			Assert.Contains("[exception] NullReferenceException", output);
			Assert.Contains("[lua] 2", output);
		}

		// Config Lua gets from a found object (or its transform) to a component by the component's type name.
		[Fact]
		public void ConfigLuaReachesAComponentByName()
		{
			GameplayTests.Play(game, "s1");
			// The expected value is read straight from C#, so the test does not depend on the
			// speed the sheet gives the player.
			float spd = TDUtilities.GetGameplayContainerTransform().Find("player").GetComponent<HasData>().GetDatumFloat("spd");
			string output = game.Input("lua return GameObject.Find(\"player\").g.GetComponent(\"HasData\").GetDatumFloat(\"spd\")",
				"lua return GameObject.Find(\"player\").g.transform.GetComponent(\"HasData\").GetDatumFloat(\"spd\")");
			// Split gives one more piece than there are matches. A count of 2 means both lines,
			// through the GameObject and through its transform, printed the same value.
			Assert.Equal(2, output.Split("[lua] " + spd + "\n").Length - 1);
		}

		// J51: an entity is announced when made; a datum is clamped by its max_, change callbacks see old and new values,
		// a Lua setter interrupt and a C# getter interrupt shape values, a persisted datum comes back with the entity,
		// and a destroyed entity is gone.
		[Fact]
		public void EntityDataClampsInterruptsAndPersists()
		{
			EntityInfo announced = null;
			// The subscription is made before Create, because the announcement fires during Create
			// and would be missed otherwise.
			var sub = ArborEventBus.Subscribe<EventEntityCreated>(e => announced = e.entity_info);
			EntityInfo hero = EntityInfo.Create("i34_hero", new Dictionary<string, string> { { "mana", "50" }, { "max_mana", "100" } });
			ArborEventBus.Unsubscribe(sub);
			Assert.Same(hero, announced);

			// 150 is over max_mana, so the value is clamped to 100.
			hero.SetDatum("mana", 150f);
			Assert.Equal(100f, hero.GetDatumFloat("mana"));
			hero.SetPersistDatum("mana");

			string change = null;
			// The callback's parameters come in the order new, old, key, and the key is the entity
			// key.
			hero.RegisterForDatumChangeCallback("mana", (now, before, key) => change = key + ":" + before + "->" + now);
			// With old 100 and new 80, this returns 100 - (100 - 80) / 2 = 90. Rises pass through
			// unchanged.
			DynValue halve = ArborLuaManager.ExecuteLuaScript("return function(old, new) if new < old then return old - (old - new) / 2 end return new end");
			hero.RegisterSetValueInterrupt("mana", halve.Function.GetDelegate());
			hero.SetDatum("mana", 80f);
			Assert.Equal(90f, hero.GetDatumFloat("mana"));
			Assert.Equal("i34_hero:100->90", change);

			// The interrupt changes only what is read: a stored "5" reads as 10.
			hero.RegisterGetValueInterrupt("atk", new DelegateStringStringParam(v => (float.Parse(v) * 2f).ToString()));
			hero.SetDatum("atk", 5);
			Assert.Equal(10, hero.GetDatumInt("atk"));

			hero.DestroyEntity();
			Assert.False(EntityInfo.DoesEntityExist("i34_hero"));
			Assert.False(hero.IsValid());
			// Create is given mana 10, but the persisted 90 wins. atk was not persisted, so it
			// comes back empty.
			EntityInfo again = EntityInfo.Create("i34_hero", new Dictionary<string, string> { { "mana", "10" }, { "max_mana", "100" } });
			Assert.Equal(90f, again.GetDatumFloat("mana"));
			Assert.Equal("", again.GetDatumString("atk"));
			again.DestroyEntity();
		}

		// J100: a parallax object follows the camera by its factor.
		[Fact]
		public void ParallaxFollowsTheCameraByItsFactor()
		{
			game.InScene("cutscene");
			Transform cam = Camera.main.transform;
			Vector3 cam_start = cam.position;
			var layer = new GameObject("test_parallax_layer");
			// The layer is kept inactive until its factor is set, so the component is enabled with
			// 0.5 already in place.
			layer.SetActive(false);
			layer.transform.position = new Vector3(1f, 2f, 3f);
			layer.AddComponent<ParallaxGameobject>().factor = 0.5f;
			try
			{
				layer.SetActive(true);
				// Activating a parallax object is enough to bring the manager into being.
				Assert.NotNull(GameObject.Find("_ArborParallaxManager"));
				// The start position is taken before the camera moves, so the layer's shift is
				// measured from cam_start.
				ArborParallaxManager.RefreshInitialCamPosition();
				cam.position = cam_start + new Vector3(4f, 2f, 0f);
				game.RunUntil(() => false, 2);
				// The camera moves by (4, 2, 0) and the factor is 0.5, so the layer moves by (2,
				// 1, 0): (1, 2, 3) becomes (3, 3, 3).
				Assert.Equal(new Vector3(3f, 3f, 3f), layer.transform.position);
			}
			finally
			{
				cam.position = cam_start;
				Object.Destroy(layer);
			}
		}

		// J102: on a scene load the orthographic camera is fitted to a 16:9 frame; an anchored object keeps its place from the top-left.
		[Fact]
		public void FrameFitsOnLoadAndAnchorsFollowTheTopLeft()
		{
			game.InScene("cutscene");
			Camera cam = Camera.main;
			float size = cam.orthographicSize;
			var anchored = new GameObject("test_anchored");
			try
			{
				// An empty additive scene triggers the on-load fit while the cutscene stays
				// active.
				SceneManager.RegisterSceneBuilder("i34_overlay", () => { });
				SceneManager.LoadScene("i34_overlay", LoadSceneMode.Additive);
				game.RunUntil(() => false, 2);
				// The fitted size is size × 1.78 / (16/9). For example, 5 becomes about 5.006,
				// checked to 3 places.
				Assert.Equal(size * 1.78f / (16f / 9f), cam.orthographicSize, 3);
				anchored.transform.position = ArborFrameManager.GetTopLeftCorner() + new Vector3(1f, -1f, 10f);
				anchored.AddComponent<AnchorToFrame>().anchor = AnchorPosition.TopLeft;
				// One frame passes before the camera moves, so the anchor can take its offset from
				// the top-left.
				game.RunUntil(() => false, 1);
				cam.transform.position += new Vector3(5f, 0f, 0f);
				game.RunUntil(() => false, 2);
				Assert.Equal(ArborFrameManager.GetTopLeftCorner() + new Vector3(1f, -1f, 10f), anchored.transform.position);
			}
			finally
			{
				// The camera, its size and the overlay scene are restored, because every test
				// shares one booted game.
				cam.transform.position -= new Vector3(5f, 0f, 0f);
				cam.orthographicSize = size;
				Object.Destroy(anchored);
				SceneManager.UnloadSceneAsync("i34_overlay");
				game.RunUntil(() => false, 1);
			}
		}

		// J103: UI and sprite shadows are siblings named <name>_ui_shadow that follow the shadowed object, offset and in its fade.
		[Fact]
		public void ShadowsFollowTheirObjects()
		{
			var icon = new GameObject("test_icon", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			icon.transform.SetParent(ArborUIManager.GetRootRT(), false);
			icon.GetComponent<Image>().sprite = ArborConfig.DBSprite("img_back");
			icon.AddComponent<ArborUIIconShadowBackground>();
			var sprite = new GameObject("test_sprite", typeof(SpriteRenderer));
			sprite.AddComponent<ArborUI3DIconShadowBackground>();
			try
			{
				icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(100f, 50f);
				icon.GetComponent<CanvasGroup>().alpha = 0.5f;
				sprite.transform.position = new Vector3(2f, 1f, 0f);
				game.RunUntil(() => false, 2);
				GameObject ui_shadow = GameObject.Find("test_icon_ui_shadow");
				Assert.Equal(icon.transform.parent, ui_shadow.transform.parent);
				// The UI shadow sits 10 right and 10 down: (100, 50) becomes (110, 40).
				Assert.Equal(new Vector2(110f, 40f), ui_shadow.GetComponent<RectTransform>().anchoredPosition);
				Assert.Same(icon.GetComponent<Image>().sprite, ui_shadow.GetComponent<Image>().sprite);
				Assert.Equal(0.5f, ui_shadow.GetComponent<CanvasGroup>().alpha);
				GameObject sprite_shadow = GameObject.Find("test_sprite_ui_shadow");
				// The sprite shadow sits 0.015 left and down and 0.01 deeper: (2, 1, 0) becomes
				// (1.985, 0.985, 0.01).
				Assert.Equal(new Vector3(1.985f, 0.985f, 0.01f), sprite_shadow.transform.position);
			}
			finally
			{
				Object.Destroy(icon);
				Object.Destroy(sprite);
			}
			// One frame lets the destroys happen, which also removes the shadows.
			game.RunUntil(() => false, 1);
			Assert.Null(GameObject.Find("test_icon_ui_shadow"));
			Assert.Null(GameObject.Find("test_sprite_ui_shadow"));
		}

		// J104: homing particles fly from the start to the target, call back once for the batch, and are removed.
		[Fact]
		public void HomingParticlesArriveAndCallBackOnce()
		{
			var arrivals = new List<Vector3>();
			// Three particles are requested but the callback is expected to fire once, with the
			// target position.
			ArborVisualizationFlier.Request(new Vector3(-4f, 0f, 0f), new Vector3(4f, 0f, 0f), 3, p => arrivals.Add(p));
			Assert.Equal(3, Object.FindObjectsOfType<ArborVisualizationFlier>().Length);
			Assert.True(game.RunUntil(() => Object.FindObjectsOfType<ArborVisualizationFlier>().Length == 0, 600));
			Assert.Equal(new[] { new Vector3(4f, 0f, 0f) }, arrivals);
		}

		// J105: a range ring draws a closed circle of its radius around its point, then fades and is removed.
		[Fact]
		public void ARangeRingCirclesItsPointThenGoes()
		{
			VisibilityCircleManager.Create(new VisibilityScanRequest(new Vector3(1f, 0f, 1f), 3f, Color.red, 0.5f), "i34_ring");
			game.RunUntil(() => false, 20);
			LineRenderer ring = Object.FindObjectOfType<VisibilityCircleManager>().GetComponent<LineRenderer>();
			// 21 points with the first equal to the last make 20 segments that close the circle.
			Assert.Equal(21, ring.positionCount);
			// The bounds around the radius of 3 are kept loose on purpose.
			for (int i = 0; i < ring.positionCount; i++) Assert.InRange(Vector3.Distance(ring.GetPosition(i), new Vector3(1f, 0f, 1f)), 0.5f, 3.3f);
			Assert.Equal(ring.GetPosition(0), ring.GetPosition(20));
			Assert.True(ring.startColor.r > 0.5f && ring.startColor.a > 0.5f);
			// A removed Unity object compares equal to null.
			Assert.True(game.RunUntil(() => ring == null, 120));
		}

		// J106: the banks hand out what the host put in them by id; an unknown prefab id is an error.
		[Fact]
		public void BanksHandOutAssetsById()
		{
			Assert.NotNull(PrefabBank.GetPrefab("debug_mini_text").GetComponent<DebugMiniText>());
			Assert.Equal("default_error_image", SpriteBank.GetSprite("default_error_image").name);
			Assert.Equal("ui_background_shadow", ArborMaterialBank.GetMaterial("ui_background_shadow").name);
			Assert.True(ArborEaseBank.GetEase("OUT").Evaluate(0.5f) > 0.5f);
			// An unknown ease gives null, while an unknown prefab throws.
			Assert.Null(ArborEaseBank.GetEase("no_such_ease"));
			Assert.ThrowsAny<System.Exception>(() => PrefabBank.GetPrefab("no_such_prefab"));
		}

		// J108: segment distance, rounding, XZ distance, tag blobs, sprite sizing and the gameplay container.
		[Fact]
		public void MathAndUtilityHelpers()
		{
			Assert.Equal(1f, ArborMath.DistanceFromPointToLineSegment(new Vector2(1f, 1f), Vector2.zero, new Vector2(2f, 0f), out Vector2 closest), 4);
			Assert.Equal(new Vector2(1f, 0f), closest);
			// The projection of (6, 3) falls past the end (2, 0), so the distance is to that
			// endpoint: √(16 + 9) = 5. The distance to the infinite line would be 3.
			Assert.Equal(5f, ArborMath.DistanceFromPointToLineSegment(new Vector2(6f, 3f), Vector2.zero, new Vector2(2f, 0f)), 4);
			// 7.3 / 2.5 = 2.92, which rounds to 3, giving 7.5.
			Assert.Equal(7.5f, ArborMath.RoundToMultiple(7.3f, 2.5f));
			// y is ignored: only (3, 4) counts, giving 5.
			Assert.Equal(5f, ArborMath.DistanceXZ(new Vector3(0f, 9f, 0f), new Vector3(3f, -9f, 4f)));
			var tags = TDUtilities.ProcessTagsBlob("type=intro_cam_node,boss");
			Assert.Equal("intro_cam_node", tags["type"]);
			// A tag with no "=" maps to an empty string.
			Assert.Equal("", tags["boss"]);
			Sprite wide = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), Vector2.one * 0.5f);
			// The longer side is scaled to 256, so 200×100 becomes 256×128.
			Assert.Equal(new Vector2(256f, 128f), TDUtilities.GetNormalizedSizeForSprite(wide, 256f));
			Transform container = TDUtilities.GetGameplayContainerTransform();
			Assert.Equal("gameplay_gameobjects", container.name);
			Assert.Same(container, TDUtilities.GetGameplayContainerTransform());
			// Two layers built with the same name and settings sample the same value.
			Assert.Equal(new PerlinNoiseLayer("a", 0.1f, 3).Sample(2f, 5f), new PerlinNoiseLayer("a", 0.1f, 3).Sample(2f, 5f));
		}
	}
}
