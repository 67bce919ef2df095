/*
 * Keeps one persistent event system object alive across scene loads, destroying any later
 * duplicate and any object named "EventSystem" that a newly loaded scene brings. In playback mode
 * it sets the UI input module's inputOverride to an ArborPlaybackInput so UI events come from
 * recorded input, and re-applies that override whenever the active module has none. Pressing N
 * sends a pointer-click to the currently selected object and logs the result.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class ArborPlaytestingEventSystem : MonoBehaviour {
	private static ArborPlaytestingEventSystem instance;

	EventSystem es;
	InputSystemUIInputModule im;
	StandaloneInputModule sim;

	void Start () {
		if (instance != null && instance != this) {
			Destroy(gameObject);
		} else {
			instance = this;
			ArborGameObject.DontDestroyOnLoad(gameObject);
			DontDestroyOnLoad(gameObject);

			es = GetComponent<EventSystem>();
			im = GetComponent<InputSystemUIInputModule>();
			sim = GetComponent<StandaloneInputModule>();

			if (ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
				sim.inputOverride = gameObject.AddComponent<ArborPlaybackInput>();
			}

			SceneManager.sceneLoaded += _OnSceneLoaded;
		}
	}

	private void _OnSceneLoaded (Scene scene, LoadSceneMode mode) {
		// when we load a new scene, remove the scene's own event system if it exists
		var obj = GameObject.Find("EventSystem");
		if (obj != null) {
			Destroy(obj);
		}
	}

	// Update is called once per frame
	void Update () {
		if (Keyboard.current != null && Keyboard.current[Key.N].wasPressedThisFrame) {
			test();
		}

		// Covers an active input module with no override, such as one other than the
		// StandaloneInputModule set up in Start.
		if (EventSystem.current.currentInputModule.inputOverride == null && ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
			EventSystem.current.currentInputModule.inputOverride = gameObject.GetComponent<ArborPlaybackInput>();
		}
	}

	void test () {
		ArborDebug.Log("TESTING EVENT SIMULATE!");
		GameObject selected_game_object = EventSystem.current.currentSelectedGameObject;
		BaseEventData data = new BaseEventData(EventSystem.current);

		ArborDebug.Log(ExecuteEvents.Execute(selected_game_object, data, ExecuteEvents.pointerClickHandler));
		ArborDebug.Log(EventSystem.current.firstSelectedGameObject);
	}
}
