using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class RoutineOwner : MonoBehaviour { }

	[Collection("booted")]
	public class InputAndClockTests
	{
		readonly BootedGame game;
		public InputAndClockTests(BootedGame game) { this.game = game; }

		// J43: one sim tick of 1/60 s per frame; holding Shift runs 15 per frame until it is let go; each tick calls the gameplay callbacks.
		[Fact]
		public void TheClockTicksOncePerFrameAndFifteenTimesWithShift()
		{
			int ticks = 0;
			DelegateVoidNoParam count = () => ticks++;
			// Counts each gameplay callback; the finally unregisters it and restores one tick per
			// frame, since the booted game is shared with later tests.
			ArborTimeManager.RegisterOnGameplayUpdate(count);
			try
			{
				int frame = ArborTimeManager.GetFrame();
				float time = ArborTimeManager.GetTime();
				HostLines.Run("wait 10");
				Assert.Equal(10, ArborTimeManager.GetFrame() - frame);
				// 10 frames at 1/60 s is about 0.1667 s, compared to 3 decimals.
				Assert.Equal(10f / 60f, ArborTimeManager.GetTime() - time, 3);
				Assert.Equal(10, ticks);

				HostLines.Run("hold LeftShift");
				frame = ArborTimeManager.GetFrame();
				HostLines.Run("wait 10");
				// GetFrame counts sim ticks: 10 frames with Shift held times 15 ticks is 150.
				Assert.Equal(150, ArborTimeManager.GetFrame() - frame);

				HostLines.Run("release LeftShift");
				frame = ArborTimeManager.GetFrame();
				HostLines.Run("wait 10");
				Assert.Equal(10, ArborTimeManager.GetFrame() - frame);
			}
			finally
			{
				ArborTimeManager.UnregisterOnGameplayUpdate(count);
				ArborTimeManager.SetSimFramesPerRender(1);
			}
		}

		// Coroutine ordering: a "2" routine runs at once to its first yield, then one step per sim tick; a nested
		// IEnumerator runs to its end before its parent goes on; WaitForArborSeconds counts sim time; plain routines step
		// once per frame; an owner's routines stop with ArborStopCoroutines2 or when the owner is destroyed.
		[Fact]
		public void SimRoutinesStepPerTickAndPlainOnesPerFrame()
		{
			var owner = new GameObject("routine_owner").AddComponent<RoutineOwner>();
			var log = new List<string>();
			int sim_steps = 0, plain_steps = 0;
			// Four sim ticks per rendered frame, so sim routines step four times per frame and
			// plain ones once.
			ArborTimeManager.SetSimFramesPerRender(4);
			try
			{
				ArborCoroutine.ArborStartCoroutine2(Nested(log), owner);
				// Before any frame runs, starting the routine has already run Nested and its Inner
				// to their first yields.
				Assert.Equal(new[] { "outer", "inner" }, log);
				ArborCoroutine.ArborStartCoroutine2(Count(() => sim_steps++), owner);
				ArborCoroutine.ArborStartCoroutine(Count(() => plain_steps++), owner);
				// Taken before the first frame, so the counts below cover all 10 frames.
				int sim_start = sim_steps, plain_start = plain_steps;
				game.RunUntil(() => false, 1);
				// One frame lets Inner finish and Nested go on to its wait.
				Assert.Equal(new[] { "outer", "inner", "inner done", "outer again" }, log);

				game.RunUntil(() => false, 9);
				// 10 frames times 4 ticks is 40 sim steps; the plain routine stepped 10 times.
				Assert.Equal(40, sim_steps - sim_start);
				Assert.Equal(10, plain_steps - plain_start);
				// The 0.5 s wait is 30 ticks at 1/60 s, so it ends within the 40 ticks run.
				Assert.Equal("waited 0.5", log[log.Count - 1]);

				ArborCoroutine.ArborStopCoroutines2(owner);
				int stopped_at = sim_steps;
				game.RunUntil(() => false, 2);
				Assert.Equal(stopped_at, sim_steps);

				ArborCoroutine.ArborStartCoroutine2(Count(() => sim_steps++), owner);
				Object.Destroy(owner.gameObject);
				// Destroy takes effect at the end of the frame, so the baselines are read only
				// after one frame.
				game.RunUntil(() => false, 1);
				stopped_at = sim_steps;
				plain_start = plain_steps;
				game.RunUntil(() => false, 3);
				Assert.Equal(stopped_at, sim_steps);
				// The plain routine started on the same owner also stops with it.
				Assert.Equal(plain_start, plain_steps);
			}
			finally
			{
				ArborTimeManager.SetSimFramesPerRender(1);
				// Unity's null check is true after Destroy, so an owner already destroyed is not
				// destroyed again.
				if (owner != null) Object.Destroy(owner.gameObject);
			}
		}

		static IEnumerator Nested(List<string> log)
		{
			log.Add("outer");
			yield return Inner(log);
			log.Add("outer again");
			float start = ArborTimeManager.GetTime();
			yield return ArborCoroutine.WaitForArborSeconds(0.5f);
			log.Add("waited " + (ArborTimeManager.GetTime() - start).ToString("0.0"));
		}

		static IEnumerator Inner(List<string> log)
		{
			log.Add("inner");
			yield return null;
			log.Add("inner done");
		}

		/// <summary>
		/// Never ends by itself; only stopping the owner's routines ends it.
		/// </summary>
		static IEnumerator Count(System.Action step)
		{
			while (true)
			{
				step();
				yield return null;
			}
		}

		// J94: the input layer reads the mouse, keys and axes the host sets.
		[Fact]
		public void TheInputLayerReadsTheHostsMouseAndKeys()
		{
			HostLines.Run("mouse 100 200");
			Assert.Equal(new Vector2(100f, 200f), ArborInput.GetMousePosition());
			HostLines.Run("hold RightArrow", "hold Space");
			Assert.Equal(1f, ArborInput.GetAxis("horizontal"));
			Assert.True(ArborInput.GetKey(KeyCode.Space));
			HostLines.Run("release RightArrow", "release Space");
			Assert.Equal(0f, ArborInput.GetAxis("horizontal"));
			Assert.False(ArborInput.GetKey(KeyCode.Space));
		}

		// J95: a world click reaches the clickable under it (hover, down, up, and Ev MouseDown naming it); a click on
		// empty ground reaches nothing.
		[Fact]
		public void AWorldClickReachesTheClickableUnderIt()
		{
			game.InScene("cutscene");
			GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
			var button = box.AddComponent<BouncyButton>();
			int downs = 0, ups = 0;
			button.OnClickDownAction += () => downs++;
			button.OnClickUpAction += () => ups++;
			var clicks = new List<ClickableBehavior>();
			var sub = ArborEventBus.Subscribe<EventMouseDown>(e => clicks.Add(e.clicked_behavior));
			try
			{
				// "wait 2" leaves frames for the down, the up and the hover; the cube sits at the
				// origin, one unit wide.
				HostLines.Run("clickat 0 0", "wait 2");
				Assert.Equal(new ClickableBehavior[] { button }, clicks);
				Assert.Equal(1, downs);
				Assert.Equal(1, ups);
				Assert.True(button.is_hovered);
				HostLines.Run("clickat 3 0", "wait 2");
				// A click that hits nothing still publishes EventMouseDown, with a null
				// clicked_behavior.
				Assert.Equal(new ClickableBehavior[] { button, null }, clicks);
				Assert.Equal(1, downs);
				Assert.False(button.is_hovered);
			}
			finally
			{
				ArborEventBus.Unsubscribe(sub);
				Object.Destroy(box);
			}
		}

		// J96: arrow keys pan the camera rig's desired position, the wheel zooms, the cursor at the screen's edge scrolls.
		[Fact]
		public void ArrowKeysPanAndTheWheelZooms()
		{
			var rig = new GameObject("test_rig");
			// Kept inactive while its components are added, so they start only after the mouse is
			// centred and cannot edge-scroll.
			rig.SetActive(false);
			var rig_camera = new GameObject("rig_camera", typeof(Camera));
			rig_camera.transform.SetParent(rig.transform, false);
			rig_camera.GetComponent<Camera>().orthographicSize = 5f;
			var position = rig.AddComponent<HasDesiredPosition>();
			var zoom = rig.AddComponent<HasDesiredZoom>();
			rig.AddComponent<ChangeDesiredPositionWithArrowKeys>();
			rig.AddComponent<ChangeDesiredZoomWithScrollwheel>();
			try
			{
				HostLines.Run("mouse 960 540");
				rig.SetActive(true);
				HostLines.Run("hold RightArrow", "wait 9", "release RightArrow", "hold UpArrow", "wait 4", "release UpArrow");
				Assert.Equal(10f, position.GetDesiredPosition().x, 3);
				Assert.Equal(5f, position.GetDesiredPosition().z, 3);
				HostLines.Run("scroll 120");
				Assert.Equal(5.9f, zoom.GetDesiredZoom(), 3);

				rig.AddComponent<ChangeDesiredPositionWithCursorAtEdgeOfScreen>();
				// Returning the mouse to the centre stops edge scrolling before x is read.
				HostLines.Run("mouse 1919 540", "wait 9", "mouse 960 540");
				Assert.Equal(12.5f, position.GetDesiredPosition().x, 3);
			}
			finally
			{
				Object.Destroy(rig);
			}
		}

		// J96: with the camera on a rig, a mouse drag over the world pans the rig against the drag, and a click stores
		// where the player's avatar should go.
		[Fact]
		public void DraggingPansTheCameraRigAndAClickSetsTheAvatarDestination()
		{
			Transform cam = Camera.main.transform;
			var rig = new GameObject("test_cursor_rig");
			var position = rig.AddComponent<HasDesiredPosition>();
			cam.SetParent(rig.transform, true);
			var cursor = new GameObject("test_cursor_manager").AddComponent<CursorManager>();
			try
			{
				HostLines.Run("mouse 960 540", "hold Mouse0", "mouse 1260 540", "wait 2", "release Mouse0", "wait 1");
				Assert.True(position.GetDesiredPosition().x < -1f);
				Assert.Equal(0f, position.GetDesiredPosition().z, 3);
				// A far-off value, so a destination left from before cannot pass the check below.
				CursorManager.SetDesiredAvatarPosition(Vector3.one * -9999f);
				HostLines.Run("mouse 1200 540", "key Mouse0", "wait 1");
				Vector3 world = Camera.main.ScreenToWorldPoint(new Vector3(1200f, 540f, 0f));
				Assert.Equal(world.x, CursorManager.GetDesiredAvatarPosition().x, 3);
			}
			finally
			{
				cam.SetParent(null, true);
				Object.Destroy(rig);
				Object.Destroy(cursor.gameObject);
				HostLines.Run("mouse 5 5", "wait 1");
			}
		}
	}
}
