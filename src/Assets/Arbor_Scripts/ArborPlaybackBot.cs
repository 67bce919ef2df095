using System;
using System.Collections.Generic;

using System.IO;
using System.IO.Compression;
using System.Text;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Scripting;

public enum ArborInputPlaybackMode {
	NOOP,
	RECORD,
	PLAYBACK,
}

/// <summary>
/// Tool to record the player's key inputs frame by frame. 
/// If the playback time is shorter than the recording time, the game will just run the unplayed out-of-range frames
/// with the last playback frame state. This is so that no NULL FRAMES will ever occur, which would cause errors
/// in any kind of game logic that leverages the Unity Input System. 
/// </summary>
[DefaultExecutionOrder(-10000)]
public class ArborPlaybackBot : MonoBehaviour {
	/// <summary>
	/// Single live instance; the static accessors read input through it, and GetMode reports NOOP
	/// while it is null.
	/// </summary>
	private static ArborPlaybackBot instance;

	public ArborInputPlaybackMode current_mode = ArborInputPlaybackMode.NOOP;
	public bool debug_mode = false;

	DebugAbsoluteFrameData _debug_frame_recording = new DebugAbsoluteFrameData();

	private const string DATA_KEY = "mouse_input_recording";

	private PlayerInputData recorded_data;
	private PlayerInputState previous_state;
	private PlayerInputState playback_state;

	private RectTransform cursor_rt;

	/// <summary>
	/// Set to 'NOOP' if functioning bot not available.
	/// </summary>
	public static ArborInputPlaybackMode GetMode() {
		if (instance == null) { return ArborInputPlaybackMode.NOOP; }
		return instance.current_mode;
	}

	public static bool GetMouseButtonDown(int button_no) {
		if (GetMode() == ArborInputPlaybackMode.PLAYBACK) {
			// Playback keeps only the left-button state, so button_no is not consulted; a press is
			// a 0 to 1 change between the previous and current replayed states.
			return instance.playback_state.mouse_down == 1 && instance.previous_state.mouse_down == 0;
		} else {
			return Input.GetMouseButtonDown(button_no);
		}
	}

	public static bool GetMouseButtonUp(int button_no) {
		if (GetMode() == ArborInputPlaybackMode.PLAYBACK) {
			return instance.playback_state.mouse_down == 0 && instance.previous_state.mouse_down == 1;
		} else {
			return Input.GetMouseButtonUp(button_no);
		}
	}

	public static Vector2 GetMousePosition() {
		if (GetMode() == ArborInputPlaybackMode.PLAYBACK) {
			return new Vector2(instance.playback_state.mouse_pos_x, instance.playback_state.mouse_pos_y);
		} else {
			return UnityEngine.InputSystem.Mouse.current.position.ReadValue();
		}
	}

	public static PlayerInputState GetCurrentState () {
		return instance.playback_state;
	}
	public static PlayerInputState GetPreviousState () {
		return instance.previous_state;
	}

	void Awake () {
		if (instance != null && instance != this) {
			Destroy(gameObject);
		} else {
			instance = this;
			ArborGameObject.DontDestroyOnLoad(gameObject);

			// Requires a descendant named "fake_cursor" with a RectTransform, in every mode, since
			// Update hides it outside playback.
			cursor_rt = transform.FindDescendentWithName("fake_cursor").GetComponent<RectTransform>();

			if (current_mode == ArborInputPlaybackMode.RECORD) {
				GetComponent<Canvas>().enabled = false;
				// create the data that we are recording
				recorded_data = new PlayerInputData();

				// record the initial cursor position & key down state
				var init_state = PlayerInputState.GetCurrentState();
				// Deltas are taken against this state, and playback later starts from the same
				// value stored in initial_state.
				previous_state = init_state;
				recorded_data.initial_state = init_state;
			}

			if (current_mode == ArborInputPlaybackMode.PLAYBACK) {
				// read the recorded data & start playback
				string save_path = Application.dataPath + "/playback_data.dat" + ".gz";
				// Reads the .gz written by ConcludeRecording; FileMode.Open throws if that file is
				// absent.
				using (FileStream fileStream = new FileStream(save_path, FileMode.Open)) {
					using (GZipStream gzip_stream = new GZipStream(fileStream, CompressionMode.Decompress)) {
						using (StreamReader reader = new StreamReader(gzip_stream, Encoding.UTF8)) {
							recorded_data = JsonUtility.FromJson<PlayerInputData>(reader.ReadToEnd());
						}
					}
				}

				playback_state = recorded_data.initial_state;
				// Previous and current start equal, so the first replayed frame reports no button
				// edge.
				previous_state = playback_state;
			}

			// making sure that the canvas is off in release builds
			if (current_mode == ArborInputPlaybackMode.NOOP) {
				GetComponent<Canvas>().enabled = false;
			}
		}
	}

	/// <summary>
	/// The class's execution order of -10000 makes this run before other scripts' Update, so they
	/// read this frame's replayed state.
	/// </summary>
	void Update() {
		if (current_mode == ArborInputPlaybackMode.RECORD) {
			RecordInput();
		}

		if (current_mode == ArborInputPlaybackMode.PLAYBACK) {
			DoPlayback();
		} else {
			cursor_rt.gameObject.SetActive(false);
		}

		if (debug_mode) {
			// In playback this captures the replayed state rather than the devices, since
			// PlayerInputState.GetCurrentState routes through the bot.
			var pair = new DebugFrameStatePair(Time.frameCount, PlayerInputState.GetCurrentState());
			_debug_frame_recording.frame_data.Add(pair);
		}
	}

	/// <summary>
	/// Handles recording of input deltas in RECORD mode. 
	/// </summary>
	private void RecordInput() {
		var cur_rep = PlayerInputState.GetCurrentState();

		var delta = cur_rep - previous_state;
		// Only frames with a change are stored; unchanged frames are rebuilt during playback by
		// carrying the last state forward.
		if (delta.AnyChange()) {
			recorded_data.deltas.Add(delta);
		}

		// Updated every frame, so each delta is against the frame just before it, not against the
		// last stored delta.
		previous_state = cur_rep;
	}

	/// <summary>
	/// Handles public functions mimicing the Input class.
	/// </summary>
	private void DoPlayback() {
		// first, for the current frame, find out what has occurred
		previous_state = playback_state;
		// Deltas are keyed by absolute Time.frameCount, so replay lines up only if each frame is
		// reached at the same count as when it was recorded. At most one delta exists per frame,
		// hence the break.
		for (int i = 0; i < recorded_data.deltas.Count; i++) {
			var truncated_frame = recorded_data.deltas[i].frame;
			if (truncated_frame == Time.frameCount) {
				previous_state = playback_state;
				playback_state = playback_state + recorded_data.deltas[i];

				// EVENT INJECTION
				// inject EventMouseDown if that just occurred
				if (playback_state.mouse_down == 1 && previous_state.mouse_down == 0) {
					// Mouse-down events are only published from here during playback; the press
					// position is the replayed cursor position.
					ArborEventBus.Publish(new EventMouseDown(new Vector2(playback_state.mouse_pos_x, playback_state.mouse_pos_y), null));
				}

				break;
			}
		}

		RenderMouse();

		// if we've played back past all that there were, end
		if (Time.frameCount >= recorded_data.deltas[recorded_data.deltas.Count - 1].frame) {
			// Playback needs at least one recorded delta; it ends on the frame of the last one.
			ConcludePlayback();
			// Leaving PLAYBACK makes the static accessors read real devices again and keeps
			// OnDestroy from concluding a second time.
			current_mode = ArborInputPlaybackMode.NOOP;
			ArborDebug.Log("=== Playback Concluded at frame " + recorded_data.deltas[recorded_data.deltas.Count - 1].frame + " ===");
		}
	}

	private void RenderMouse() {
		// render the mouse on the playback presentation
		cursor_rt.anchoredPosition = new Vector2(playback_state.mouse_pos_x, playback_state.mouse_pos_y);
		if (GetCurrentState().mouse_down == 1) {
			cursor_rt.GetComponent<Image>().color = Color.red;
		} else {
			// Moves 10% of the remaining way to white per frame, so the red press colour fades out
			// over several frames.
			cursor_rt.GetComponent<Image>().color = Color.Lerp(cursor_rt.GetComponent<Image>().color, Color.white, 0.1f);
		}
	}

	/// <summary>
	/// Responsible for destroying the ArborPlaybackBot cleanly in both record and observe modes.
	/// </summary>
	void OnDestroy() {
		if (current_mode == ArborInputPlaybackMode.RECORD) {
			ConcludeRecording();
		} else if (current_mode == ArborInputPlaybackMode.PLAYBACK) {
			ConcludePlayback();
		}
	}

	void ConcludeRecording() {
		ArborDebug.Log("=== Recording Concluded at frame " + recorded_data.deltas.Count + " ===");
		var data_str = JsonUtility.ToJson(recorded_data);
		// The same JSON goes to player prefs, plain JSON, an uncompressed .dat and a .gz; Awake
		// reads back only the .gz.
		ArborPlayerPrefs.SetString(DATA_KEY, data_str);

		File.WriteAllText(Application.dataPath + "/playback_data.json", data_str);

		// REAL SAVING
		byte[] raw_data = Encoding.UTF8.GetBytes(data_str);
		FileStream fileStream = File.Create(Application.dataPath + "/playback_data.dat");
		fileStream.Write(raw_data, 0, raw_data.Length);
		fileStream.Close();

		// COMPRESSED SAVING
		string save_path = Application.dataPath + "/playback_data.dat" + ".gz";
		using (FileStream output_stream = new FileStream(save_path, FileMode.Create)) {
			// The gzip stream is disposed before the file stream, which writes out the gzip footer
			// before the file closes.
			using (GZipStream gzip_stream = new GZipStream(output_stream, System.IO.Compression.CompressionLevel.Optimal)) {
				gzip_stream.Write(raw_data, 0, raw_data.Length);
				gzip_stream.Flush();
			}
		}

		// debug
		data_str = JsonUtility.ToJson(_debug_frame_recording);
		// The list is filled only when debug_mode is on; otherwise this writes an empty list.
		File.WriteAllText(Application.dataPath + "/playback_data_debug.json", data_str);
	}

	void ConcludePlayback () {
		// debug
		string data_str = JsonUtility.ToJson(_debug_frame_recording);
		File.WriteAllText(Application.dataPath + "/playback_data_debug_playback.json", data_str);
	}
}


/// <summary>
/// User input representation over a period of one(1) frame. To save space 
/// we avoid floats and doubles here, and do not use unused input states.
/// </summary>
[System.Serializable]
[Preserve]
public struct PlayerInputDelta {
	/// <summary>
	/// At 60 frames per second a uint frame count lasts over two years.
	/// </summary>
	public uint frame; // avoiding ulong for space efficiency... unlikely to exceed 4.2 billion frames
	/// <summary>
	/// A movement beyond the short range wraps on the cast in the subtraction operator.
	/// </summary>
	public short mouse_dx;
	public short mouse_dy;
	/// <summary>
	/// Byte deltas wrap: a release is 0 - 1 = 255, and adding 255 to 1 in the + operator wraps back
	/// to 0.
	/// </summary>
	public byte mouse_ddown;
	public byte w_ddown;
	public byte a_ddown;
	public byte s_ddown;
	public byte d_ddown;

	public bool AnyChange() {
		if (mouse_dx != 0 || mouse_dy != 0 || mouse_ddown != 0
			|| w_ddown != 0 || a_ddown != 0 || s_ddown != 0 || d_ddown != 0) {
			return true;
		}
		return false;
	}
}

[System.Serializable]
[Preserve]
public class PlayerInputData {
	public PlayerInputState initial_state;
	/// <summary>
	/// Filled in ascending frame order, only for frames that changed.
	/// </summary>
	public List<PlayerInputDelta> deltas = new List<PlayerInputDelta>();
}

[System.Serializable]
[Preserve]
public struct PlayerInputState {
	/// <summary>
	/// Float pixel positions are cut to short, e.g. 812.7 is stored as 812.
	/// </summary>
	public short mouse_pos_x;
	public short mouse_pos_y;

	public byte mouse_down;
	public byte w_down;
	public byte a_down;
	public byte s_down;
	public byte d_down;

	public static PlayerInputState GetCurrentState() {
		// In playback the replayed state stands in for the devices, so recording and debug
		// captures see the same values as game code.
		if (ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
			return ArborPlaybackBot.GetCurrentState();
		} else {
			PlayerInputState result = new PlayerInputState();
			result.mouse_pos_x = (short)(UnityEngine.InputSystem.Mouse.current.position.x.ReadValue());
			result.mouse_pos_y = (short)(UnityEngine.InputSystem.Mouse.current.position.y.ReadValue());

			if (Input.GetMouseButton(0)) {
				result.mouse_down = 1;
			} else {
				result.mouse_down = 0;
			}

			// GetKeyDown is true only on the frame the key goes down, so these fields mark
			// presses, not held keys.
			if (Input.GetKeyDown(KeyCode.W)) {
				result.w_down = 1;
			} else {
				result.w_down = 0;
			}

			if (Input.GetKeyDown(KeyCode.A)) {
				result.a_down = 1;
			} else {
				result.a_down = 0;
			}

			if (Input.GetKeyDown(KeyCode.S)) {
				result.s_down = 1;
			} else {
				result.s_down = 0;
			}

			if (Input.GetKeyDown(KeyCode.D)) {
				result.d_down = 1;
			} else {
				result.d_down = 0;
			}

			return result;
		}
	}

	/// <summary>
	/// Subtraction between two player state packages yield a PlayerInputDelta of the current frame.
	/// </summary>
	public static PlayerInputDelta operator - (PlayerInputState a, PlayerInputState b) {
		var result = new PlayerInputDelta();
		// Stamped with the current frame count, so the subtraction must run in the frame the delta
		// describes.
		result.frame = (uint)Time.frameCount;
		result.mouse_dx = (short)(a.mouse_pos_x - b.mouse_pos_x);
		result.mouse_dy = (short)(a.mouse_pos_y - b.mouse_pos_y);
		// Example: released 0 minus pressed 1 gives 255 as a byte.
		result.mouse_ddown = (byte)(a.mouse_down - b.mouse_down);
		result.w_ddown = (byte)(a.w_down - b.w_down);
		result.a_ddown = (byte)(a.a_down - b.a_down);
		result.s_ddown = (byte)(a.s_down - b.s_down);
		result.d_ddown = (byte)(a.d_down - b.d_down);
		return result;
	}

	/// <summary>
	/// Changes raw mouse data by the deltas necessary to hist the full input state.
	/// </summary>
	public static PlayerInputState operator + (PlayerInputState a, PlayerInputDelta b) {
		// Sums wrap in their field types, e.g. mouse_down 1 + 255 becomes 0.
		a.mouse_pos_x += (short)b.mouse_dx;
		a.mouse_pos_y += (short)b.mouse_dy;
		a.mouse_down += (byte)b.mouse_ddown;
		a.w_down += (byte)b.w_ddown;
		a.a_down += (byte)b.a_ddown;
		a.s_down += (byte)b.s_ddown;
		a.d_down += (byte)b.d_ddown;
		return a;
	}
}

[System.Serializable]
[Preserve]
public class DebugAbsoluteFrameData {
	public List<DebugFrameStatePair> frame_data = new List<DebugFrameStatePair>();
}

[System.Serializable]
[Preserve]
public struct DebugFrameStatePair {
	public int frame;
	public PlayerInputState data;
	public DebugFrameStatePair(int f, PlayerInputState state){
		frame = f;
		data = state;
	}
}
