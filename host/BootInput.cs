// The input and simulation managers of the first scene: the simulation clock, world click dispatch,
// the ArborInput instance, the input playback bot and the persistent event system.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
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

			// NOOP mode: the bot passes the live input through and hides its fake cursor.
			var playback_bot = new GameObject("ArborPlaybackBot", typeof(RectTransform), typeof(Canvas));
			playback_bot.SetActive(false);
			Child(playback_bot, "fake_cursor", typeof(RectTransform), typeof(Image));
			playback_bot.AddComponent<ArborPlaybackBot>();
			playback_bot.SetActive(true);

			// Res:_ArborParallaxManager, instantiated by the first ParallaxGameobject of a scene.
			if (Resources.Load<GameObject>("_ArborParallaxManager") == null)
				Resources.RegisterPrefab("_ArborParallaxManager", NewPrefab("_ArborParallaxManager", typeof(ArborParallaxManager)));

			var event_system = new GameObject("ArborPlaytestingEventSystem", typeof(EventSystem), typeof(StandaloneInputModule), typeof(InputSystemUIInputModule));
			event_system.AddComponent<ArborPlaytestingEventSystem>();
		}
	}
}
