// The input and simulation managers of the first scene: the simulation clock, world click dispatch,
// the ArborInput instance, the input playback bot, the autoplay test bot and the persistent event system.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>The playback bot's inspector mode (--record / --playback); NOOP passes the live input through.</summary>
		public static ArborInputPlaybackMode playback_mode = ArborInputPlaybackMode.NOOP;

		/// <summary>When the player quits, every object is destroyed (OnDisable, OnDestroy), as Unity does.</summary>
		public static void Quit()
		{
			Loop.Reset();
		}

		static void BuildInput()
		{
			Manager<ArborTimeManager>("ArborTimeManager");

			// click_mask is an inspector field: every layer a raycast hits by default (all but Ignore Raycast).
			var click_manager = new GameObject("ClickManager");
			click_manager.SetActive(false);
			click_manager.AddComponent<ClickManager>().click_mask = Physics.DefaultRaycastLayers;
			click_manager.SetActive(true);

			if (Object.FindObjectOfType<ArborInput>() == null)
				Object.DontDestroyOnLoad(Manager<ArborInput>("ArborInput"));

			// NOOP: the bot passes the live input through and hides its fake cursor. RECORD writes the run to
			// Application.dataPath/playback_data.* when the game quits; PLAYBACK replays it frame by frame with the fake cursor.
			var playback_bot = new GameObject("ArborPlaybackBot", typeof(RectTransform), typeof(Canvas));
			playback_bot.SetActive(false);
			Child(playback_bot, "fake_cursor", typeof(RectTransform), typeof(Image));
			var bot = playback_bot.AddComponent<ArborPlaybackBot>();
			bot.current_mode = playback_mode;
			bot.debug_mode = playback_mode != ArborInputPlaybackMode.NOOP;
			playback_bot.SetActive(true);

			// The autoplay bot: idle unless the command line holds `testingmode` (or force_run is set).
			Manager<TDTTestingBot>("TDTTestingBot");

			// Res:_ArborParallaxManager, instantiated by the first ParallaxGameobject of a scene.
			if (Resources.Load<GameObject>("_ArborParallaxManager") == null)
				Resources.RegisterPrefab("_ArborParallaxManager", NewPrefab("_ArborParallaxManager", typeof(ArborParallaxManager)));

			var event_system = new GameObject("ArborPlaytestingEventSystem", typeof(EventSystem), typeof(StandaloneInputModule), typeof(InputSystemUIInputModule));
			event_system.AddComponent<ArborPlaytestingEventSystem>();
		}
	}
}
