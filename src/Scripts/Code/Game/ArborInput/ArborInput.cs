/*
 * Routes every game input query through static ArborInput methods that branch on current_mode.
 * STANDARD reads gamepads through the Input System and the keyboard through legacy Input, SOAK
 * returns random values cached per frame, and PLAYBACK returns axis values rebuilt from recorded
 * deltas. A scene instance's Awake seeds the shared axis cache and ArborRandom, and its Update
 * either appends per-axis deltas to recorded_input or, once replay text has been decoded, applies
 * deltas whose timestamps have passed. Persistence turns object graphs into Base64 strings through
 * a BinaryFormatter whose binder limits which types a stream may name, and replays are packed and
 * unpacked that way. The remaining small types wrap devices, seeded randomness, round-robin
 * selection and float-only vector storage for serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.InputSystem;
using System.IO;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// Static query methods plus a MonoBehaviour whose Update drives recording and playback; static
/// state such as the axis cache, recorded lists and device assignments is shared by every instance
/// and every caller.
/// </summary>
public class ArborInput : MonoBehaviour {
    /// <summary>
    /// Update acts only on RECORDING and PLAYBACK. SOAK is checked inside the individual static
    /// queries, and STANDARD makes Update do nothing.
    /// </summary>
    public enum ArborInputMode {
        STANDARD,   // outside of the game, using real time inputs (playing the intended way)
        RECORDING,  // playing the game, recording inputs and storing them in memload demo playback file
        PLAYBACK,   // playing back a recorded session loaded previously
        SOAK        // playing the game using random inputs to soak test 
    };

    // determines behavior of ArborInput based on state
    public static ArborInputMode current_mode = ArborInputMode.STANDARD;

    /// <summary>
    /// Axis keys walked by recording and playback. InitializeRecordingOrPlayback seeds one zero
    /// entry per name, and GetAxisPlayback lowercases its argument before lookup, so a name outside
    /// this list logs an error and reads 0 during playback.
    /// </summary>
    private List<string> axis_names = new List<string>
    {
        "horizontal",
        "vertical",
        "right_horizontal",
        "right_vertical",
        "action1",
        "action2",
        "action3",
        "action4",
        "leftbumper",
        "rightbumper",
        "righttrigger",
        "lefttrigger",
        "start",
        "anybutton",
    };

    // separator string used to join input and position data for save/load operations
    const string data_separator = "|?|?|?|?|?|";

    // class that allows for static methods to store and retrieve data between sessions
    public static class Persistence {
        /// <summary>
        /// Shared by SaveObject and LoadObject; the binder is consulted for every type a stream
        /// names during Deserialize, so anything loaded must pass IsAllowed.
        /// </summary>
        static BinaryFormatter bf = new BinaryFormatter { Binder = new PersistenceBinder() };
        static Dictionary<string, string> recorded_data = new Dictionary<string, string>();

        // only allows the game's own types and lists of them to be restored
        sealed class PersistenceBinder : SerializationBinder {
            /// <summary>
            /// Resolves the assembly-qualified name from the stream without throwing on a miss,
            /// then throws SerializationException if it was not found or IsAllowed rejects it; that
            /// aborts the whole Deserialize call in LoadObject.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type)) {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Recursive: arrays defer to their element type, generic types must have List&lt;&gt;
            /// as their definition and allowed arguments, and anything else must be primitive,
            /// string, or declared in this assembly. Example: List&lt;InputMoment&gt; passes
            /// because InputMoment lives here; Dictionary&lt;string,int&gt; fails at the definition
            /// check.
            /// </summary>
            static bool IsAllowed(Type type) {
                if (type.IsArray) {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType) {
                    if (type.GetGenericTypeDefinition() != typeof(List<>)) {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments()) {
                        if (!IsAllowed(argument)) {
                            return false;
                        }
                    }
                    return true;
                }
                return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(ArborInput).Assembly;
            }
        }
        
        // returns true if the specified key is known
        public static bool HasKey(string key) {
            // These accessors forward straight to ArborPlayerPrefs, so defaults for missing keys
            // and when data is written out are whatever that class does.
            return ArborPlayerPrefs.HasKey(key);
        }

        // deletes the record for the specified key, if it exists
        public static void DeleteKey(string key) {
            ArborPlayerPrefs.DeleteKey(key);
        }

        // set a string key/value pair in persistence system
        public static void SetString(string key, string val) {
            ArborPlayerPrefs.SetString(key, val);
        }

        // get a specified key/value pair from persistence system
        public static string GetString(string key) {
            return ArborPlayerPrefs.GetString(key);
        }

        // stores an integer key/value pair in persistence system
        public static void SetInt(string key, int val) {
            ArborPlayerPrefs.SetInt(key, val);
        }

        // retrieves an integer value for key from persistence system
        public static int GetInt(string key) {
            return ArborPlayerPrefs.GetInt(key);
        }

        // stores an float key/value pair in persistence system
        public static void SetFloat(string key, float val) {
            ArborPlayerPrefs.SetFloat(key, val);
        }

        // retrieves a float for key from persistence system
        public static float GetFloat(string key) {
            return ArborPlayerPrefs.GetFloat(key);
        }

        // saves the contents of specified serializable object into
        // the specified key. Effectively overrides/writes over anything else
        // with that key. Returns data associated with object.
        public static string SaveObject(string prefKey, object serializableObject) {
            // Serialize into memory, then Base64-encode so the binary blob can be held as a plain
            // string value and also returned for callers such as GetReplayData to send elsewhere.
            MemoryStream memstream = new MemoryStream();
            bf.Serialize(memstream, serializableObject);
            string data = Convert.ToBase64String(memstream.ToArray());

            // Writing under prefKey happens even when the caller only wants the returned string; a
            // later save with the same key replaces the value.
            ArborPlayerPrefs.SetString(prefKey, data);

            return data;
        }
        
        // load an object stored under player prefs key
        public static T LoadObject<T>(string prefKey, string alt_data = null) {
             
            string m = "";
            // A non-null alt_data is decoded instead of any stored value and prefKey is then
            // ignored, which lets _OnReplayDataReceived pass a null key. Without alt_data, a
            // missing key logs and returns default(T), which is null for the list types used here.
            if (alt_data == null) {
                if (!ArborPlayerPrefs.HasKey(prefKey)) {
                    ArborDebug.LogError("Attempted to Load non-existant Player Pref!");
                    return default(T);
                }
                m = ArborPlayerPrefs.GetString(prefKey);
            } else {
                m = alt_data;
            }

            // Text that isn't Base64 makes FromBase64String throw FormatException, and a rejected
            // type or a failed cast to T also throws; none of these are caught here.
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(m));
            return (T)bf.Deserialize(ms);
        }
    } // end Persistence class

    /// <summary>
    /// One change on one axis: delta is the difference from the previously recorded value, not the
    /// absolute value, and timestamp is Time.time when the change was seen. Playback adds deltas
    /// back up to rebuild the absolute value.
    /// </summary>
    [Serializable]
    public class InputMoment {
        public string axis_name = "n/a";
        public float delta;
        public float timestamp;

        public InputMoment(string axis_name, float delta, float timestamp) {
            this.axis_name = axis_name;
            this.delta = delta;
            this.timestamp = timestamp;
        }
    }

    /// <summary>
    /// A timestamped position sample. Its position is a struct field, so Fill writes straight into
    /// this instance's own copy.
    /// </summary>
    [Serializable]
    public class PositionMoment {
        public Vector3Serializer position;
        public float timestamp;

        public PositionMoment(Vector3 position, float timestep) {
            this.position.Fill(position);
            this.timestamp = timestep;
        }
    }

    static bool initialized = false;

    // enables recording mode - input is recorded but input is also received first-hand
    public static void BeginRecording() {
        // Only flips the static mode. The mode must be set before an ArborInput's Awake runs,
        // because Awake seeds the axis cache that PerformRecording indexes directly.
        current_mode = ArborInputMode.RECORDING;
    }

    // playback inputs by injecting them into the system and controlled by upper layers
    public static void BeginPlayback() {
        // Also needs the axis cache seeded by Awake. Update additionally waits for playback_ready,
        // which in this class is set only by _OnReplayDataReceived.
        current_mode = ArborInputMode.PLAYBACK;
    }

    // tracks axis current values - playback or recording
    static Dictionary<string, float> _playback_or_recording_axis_values = new Dictionary<string, float>();
    /// <summary>
    /// Recording appends to this in time order; playback consumes entries and removes them as their
    /// timestamps pass.
    /// </summary>
    public static List<InputMoment> recorded_input = new List<InputMoment>();
    public static List<PositionMoment> recorded_positions = new List<PositionMoment>();
    public float previous_position_taken_time = 0;
    public float position_timer_interval = 1f;

    /// <summary>
    /// Every axis starts at 0. Recording's first frame therefore logs any non-zero axis as a delta
    /// from rest, and playback sums deltas from the same baseline.
    /// </summary>
    private void InitializeRecordingOrPlayback() {
        foreach (string axis_name in axis_names) {
            _playback_or_recording_axis_values[axis_name] = 0f;
        }
    }

    public int playback_session_id = -1;

    /// <summary>
    /// Expects the body to be the input blob, the separator, then the position blob. Base64 text
    /// never contains '|' or '?', so a well-formed body splits into exactly two parts. Any other
    /// count returns early, leaving the old lists and playback_ready as they were.
    /// </summary>
    private void _OnReplayDataReceived(WWW www) {
        var content = www.text;

        string[] split_content = content.Split(new string[] { data_separator }, StringSplitOptions.None);

        if (split_content.Length != 2) {
            return;
        }

        // Both parts decode through LoadObject's alt_data path, so no stored key is read. A decode
        // failure throws before playback_ready is set, so playback never starts on bad data.
        recorded_input = Persistence.LoadObject<List<InputMoment>>(null, split_content[0]);
        recorded_positions = Persistence.LoadObject<List<PositionMoment>>(null, split_content[1]);

        // Dumps each loaded input's timestamp and delta to the console between two marker lines.
        print("===LOADING INPUTS===");
        foreach(InputMoment m in ArborInput.recorded_input) {
            print(m.timestamp + " " + m.delta);
        }
        print("===END LOADING INPUTS===");

        playback_ready = true;
    }

    bool playback_ready = false;
    /// <summary>
    /// Seeds the axis cache only if the mode is already RECORDING or PLAYBACK at this point.
    /// ArborRandom.Initialize runs every time but seeds only on its first call.
    /// </summary>
    public void Awake() {
        if (ArborInput.current_mode == ArborInput.ArborInputMode.RECORDING || ArborInput.current_mode == ArborInput.ArborInputMode.PLAYBACK) {
            InitializeRecordingOrPlayback();
        }

        ArborRandom.Initialize();
    }

    public ArborInputMode initial_mode;

    private static ArborInput instance;

    /// <summary>
    /// Runs once per Update. It reads each axis through GetAxis for player 1 and stores a moment
    /// only when the value differs from the cache. Example: horizontal reads 0, 0.5, 0.5, 0 over
    /// four frames, giving +0.5 at frame two and -0.5 at frame four and nothing else.
    /// </summary>
    private void PerformRecording() {
        float time = Time.time;

        foreach (string axis_name in axis_names) {
            float axis_value = GetAxis(axis_name, 1);
            float cached_value = _playback_or_recording_axis_values[axis_name];

            // Exact float comparison, so any change in the reading, however small, produces an
            // entry.
            if (axis_value != cached_value) {
                float delta = axis_value - cached_value;
                recorded_input.Add(new InputMoment(axis_name, delta, time));
                _playback_or_recording_axis_values[axis_name] = axis_value;
            }
        }
    }

    /// <summary>
    /// For each axis, gathers every stored moment for that axis whose timestamp has been reached,
    /// adds its delta to the cache and removes it, so each delta applies once. Matches are gathered
    /// first because removing from a List during foreach throws. Example: +0.5 at t=1.0 and -0.5 at
    /// t=2.0 read 0.5 at Time.time 1.2 and 0 from 2.0 on.
    /// </summary>
    private void PerformPlayback() {
        float time = Time.time;

        foreach (string axis_name in axis_names) {
            List<InputMoment> to_process = new List<InputMoment>();

            foreach (InputMoment moment in recorded_input) {
                if (axis_name == moment.axis_name && time >= moment.timestamp) {
                    to_process.Add(moment);
                }
            }

            // A slow frame can apply several deltas for one axis at once; the sum still lands on
            // the recorded absolute value.
            foreach(InputMoment moment in to_process) {
                _playback_or_recording_axis_values[axis_name] += moment.delta;
                recorded_input.Remove(moment);
            }
        }

        // Position samples are only dropped once their time passes; nothing here applies them to
        // any object.
        List<PositionMoment> positions_to_process = new List<PositionMoment>();

        foreach(PositionMoment moment in recorded_positions) {
            if(time >= moment.timestamp) {
                positions_to_process.Add(moment);
            }
        }

        foreach(PositionMoment moment in positions_to_process) {
            recorded_positions.Remove(moment);
        }
    }

    /// <summary>
    /// Called by Unity each frame; STANDARD and SOAK leave this with no work.
    /// </summary>
    public void Update() {
        if (current_mode == ArborInputMode.RECORDING) {
            PerformRecording();
        } else if (current_mode == ArborInputMode.PLAYBACK) {
            // playback can't begin until the replay data from the server has been received and loaded
            if (playback_ready) {
                PerformPlayback();
            }
        }
    }

    // while recording, returns the serialized recorded input and position data
    public static ReplayData GetReplayData() {
        // Outside RECORDING, returns a fresh ReplayData with nothing filled in. In RECORDING,
        // serializes the whole lists so far and, as a side effect of SaveObject, stores them under
        // the two fixed keys.
        if (current_mode == ArborInputMode.RECORDING) {

            // serialize the input data prior to passing it out
            ReplayData replay_data = new ReplayData();
            replay_data.input_data = Persistence.SaveObject("replay_inputs", recorded_input);
            replay_data.position_data = Persistence.SaveObject("replay_positions", recorded_positions);
            return replay_data;
        }

        return new ReplayData();
    }

    public enum SplitScreenConfig {
        VERTICAL_SPLIT,
        HORIZONTAL_SPLIT
    };

    /// <summary>
    /// Player-to-device assignments, built lazily by GetDeviceForPlayer on the first query for each
    /// player.
    /// </summary>
    public static List<AYDevice2> devices = new List<AYDevice2>();

    /// <summary>
    /// Takes the last entry matching the player. If there is none, or it is a keyboard, it claims
    /// the first Gamepad.all pad not yet assigned and drops the old entry. With no free pad, a
    /// player without an entry gets a new keyboard entry. Example: two players, one pad: player 0
    /// takes the pad, and player 1 gets the keyboard and retries for a pad on each query.
    /// </summary>
    private static AYDevice2 GetDeviceForPlayer(int player_number) {
        AYDevice2 device = null;
        foreach (AYDevice2 d in devices) {
            if (d.player_num == player_number) {
                device = d;
            }
        }

        if (device == null || device.is_keyboard) {
            foreach (Gamepad gamepad in Gamepad.all) {
                bool is_already_assigned = false;
                foreach (AYDevice2 d in devices) {
                    if (d.dev == gamepad) {
                        is_already_assigned = true;
                        break;
                    }
                }

                if (!is_already_assigned) {
                    if (device != null) {
                        devices.Remove(device);
                    }
                    device = new AYDevice2(gamepad, player_number, false);
                    devices.Add(device);
                    break;
                }
            }
        }
       

        if (device == null) {
            foreach (AYDevice2 d in devices) {
                if (d.is_keyboard) {
                    break;
                }
            }

            device = new AYDevice2(null, player_number, true);

            devices.Add(device);
        }

        return device;

    }
    /// <summary>
    /// Random soak answers cached by exact axis string, so repeated queries in one frame agree.
    /// "Horizontal" and "horizontal" are separate keys.
    /// </summary>
    static Dictionary<string, float> soak_values_getaxis = new Dictionary<string, float>();

    /// <summary>
    /// Last Time.frameCount seen, held as a float and compared with it to detect a new frame.
    /// </summary>
    static float _SOAK_current_frame = 0f;

    static bool touches_need_refresh = true;

    static List<Vector2> _SOAK_current_frame_touches = new List<Vector2>();

    /// <summary>
    /// Called at the start of each soak query rather than from Update, so the caches reset lazily
    /// on the first query of a new frame.
    /// </summary>
    private static void PerformSoakTestFrameMaintenance() {
        if ((Time.frameCount == _SOAK_current_frame)) {
            return;
        }

        _SOAK_current_frame = Time.frameCount;

        soak_values_getaxisup.Clear();
        soak_values_getaxisdown.Clear();
        soak_values_getaxis.Clear();
        _SOAK_current_frame_touches.Clear();
        touches_need_refresh = true;
    }

    /// <summary>
    /// Outside SOAK, always returns a new empty list; no real touches are read. In SOAK, it makes 0
    /// to 3 touches on the first call of a frame, since the int Range excludes its max. Positions
    /// are centred on the screen: perc_x 0.75 on a 1920-wide screen gives 1440 - 960 = 480.
    /// </summary>
    public static List<Vector2> GetTouchPositions(int max_touches = int.MaxValue) {
        List<Vector2> touches = new List<Vector2>();

        if(current_mode == ArborInputMode.SOAK) {
            PerformSoakTestFrameMaintenance();
            // return them same value for every touch on this frame then refresh
            if(!touches_need_refresh) {
                // Later calls in the same frame get the very list instance built earlier, so a
                // caller that changes it changes what others see.
                return _SOAK_current_frame_touches;
            }

            int random_touch_count = ArborRandom.Range(0, 4);

            for(int i = 0; i < random_touch_count; i++) {
                float perc_x = ArborRandom.Range(0f, 1f);
                float perc_y = ArborRandom.Range(0f, 1f);

                float x = perc_x * Screen.width - (Screen.width * 0.5f);
                float y = perc_y * Screen.height - (Screen.height * 0.5f);

                touches.Add(new Vector2(x, y));
            }

            // The list just built becomes the frame's cache and is also returned.
            _SOAK_current_frame_touches = touches;
            touches_need_refresh = false;
        }

        return touches;
    }

    /// <summary>
    /// A touch cached this frame wins first; the cache holds only SOAK touches and is cleared when
    /// a new frame's soak query runs. Next, SOAK gives a random pixel in 0..width-1 by 0..height-1.
    /// Otherwise ArborPlaybackBot is used when its own mode is PLAYBACK, and failing that legacy
    /// Input.mousePosition with z dropped.
    /// </summary>
    public static Vector2 GetMousePosition() {

        if (_SOAK_current_frame_touches.Count > 0) {
            return _SOAK_current_frame_touches[0];
        }
        if (current_mode == ArborInputMode.SOAK) {
            return new Vector2(ArborRandom.Range(0,Screen.width), ArborRandom.Range(0, Screen.height));
        } else if(ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
            return ArborPlaybackBot.GetMousePosition();
        }
        else {
            return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
    }

    /// <summary>
    /// SOAK gives a value in -1..1 fixed per axis string for the frame. PLAYBACK reads the rebuilt
    /// cache and ignores player_number. Otherwise the player's device is polled: a pad contributes
    /// only while IsActuated() is true, so an idle pad reads 0. The keyboard goes through
    /// ControllerAxisToKeyboardAxis, and names with no mapping read 0.
    /// </summary>
    public static float GetAxis(string axis, int player_number = 0) {
        if (current_mode == ArborInputMode.SOAK) {
            PerformSoakTestFrameMaintenance();

            if (!soak_values_getaxis.ContainsKey(axis)) {
                soak_values_getaxis.Add(axis, ArborRandom.Range(-1f,1f));
            }

            return soak_values_getaxis[axis];
        } else if(current_mode == ArborInputMode.PLAYBACK) {
            return GetAxisPlayback(axis);
        }

        AYDevice2 device = GetDeviceForPlayer(player_number);
        float val = 0;

        if (!device.is_keyboard && device.dev.IsActuated()) {
            val = _GetControllerAxis(axis, device.dev);
        } else  if (device.is_keyboard)
            {
                string keyboard_axis = ControllerAxisToKeyboardAxis(axis);
                if (keyboard_axis != "ERROR") {
                    val = Input.GetAxis(keyboard_axis);
                }
            }


        return val;
    }

    /// <summary>
    /// Maps five game axes, lowercase or capitalised, onto legacy Input Manager axis names.
    /// Anything else returns the sentinel "ERROR", which GetAxis checks so that Input.GetAxis,
    /// which throws on axis names it doesn't know, is never called with it.
    /// </summary>
    private static string ControllerAxisToKeyboardAxis(string axis) {
       

        if (axis == "horizontal" || axis == "Horizontal") {
            return "Horizontal";
        } else if (axis == "vertical" || axis == "Vertical") {
            return "Vertical";
        } else if (axis == "action1" || axis == "Action1") {
            return "Jump";
        } else if (axis == "action2" || axis == "Action2") {
            return "Run";
        } else if (axis == "action3" || axis == "Action3") {
            return "Strike";
        }

        return "ERROR";
    }

    // input playback api
    public static bool GetKeyDown(KeyCode k) {
        return Input.GetKeyDown(k);
    }

    /// <summary>
    /// Mouse buttons consult ArborPlaybackBot's own mode, which is independent of current_mode.
    /// </summary>
    public static bool GetMouseButtonDown(int button_no) {
        if(ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
            return ArborPlaybackBot.GetMouseButtonDown(button_no);
        }
        return Input.GetMouseButtonDown(button_no);
    }

    public static bool GetMouseButtonUp(int button_no) {
        if(ArborPlaybackBot.GetMode() == ArborInputPlaybackMode.PLAYBACK) {
            return ArborPlaybackBot.GetMouseButtonUp(button_no);
        }
        return Input.GetMouseButtonUp(button_no);
    }

    public static bool GetKey(KeyCode k) {
        return Input.GetKey(k);
    }

    /// <summary>
    /// Only a pad gets motor speeds, and a keyboard player ignores the call. The device lookup
    /// itself can assign a free pad to the player.
    /// </summary>
    public static void _Rumble(float low_freq, float high_freq, int player_number) {
        AYDevice2 device = GetDeviceForPlayer(player_number);
        if (!device.is_keyboard) {
            device.dev.SetMotorSpeeds(low_freq, high_freq);
        }
    }

    /// <summary>
    /// Portrait screens (width &lt; height) get HORIZONTAL_SPLIT; landscape and square screens get
    /// VERTICAL_SPLIT. Example: 1080x1920 gives HORIZONTAL_SPLIT.
    /// </summary>
    public static SplitScreenConfig GetRecommendedSplit() {
        Vector2 screen_size = new Vector2(Screen.width, Screen.height);
        if (screen_size.x < screen_size.y) {
            return SplitScreenConfig.HORIZONTAL_SPLIT;
        }
        else {
            return SplitScreenConfig.VERTICAL_SPLIT;
        }
    }


    // data getter

    public static float GetAxisPlayback(string axis) {
        // Lowercasing lets "Horizontal" hit the cached "horizontal" key. Unseeded or unknown keys
        // log and read 0.
        axis = axis.ToLower();
        if (!_playback_or_recording_axis_values.ContainsKey(axis)) {
            ArborDebug.LogError("Error: Unknown Playback Axis Specified: " + axis);
            return 0f;
        }

        return _playback_or_recording_axis_values[axis];
    }

    /// <summary>
    /// SOAK: a coin flip per axis per frame. PLAYBACK: true while the rebuilt value is positive, so
    /// a held button reads as down every frame and a negative stick never does. Live: a pad must be
    /// actuated, and the keyboard maps actions to fixed keys. Anything that does not return inside
    /// those branches, including an idle pad, reaches the generic error log and returns false.
    /// </summary>
    public static bool GetAxisDown(string axis, int player_number = 0) {
        if (current_mode == ArborInputMode.SOAK) {
            PerformSoakTestFrameMaintenance();

            if(!soak_values_getaxisdown.ContainsKey(axis)) {
                soak_values_getaxisdown.Add(axis, ArborRandom.Range(0f, 1f) > 0.5f);
            }

            return soak_values_getaxisdown[axis];
        } else if(current_mode == ArborInputMode.PLAYBACK) {
            return GetAxisPlayback(axis) > 0f;
        }

        AYDevice2 device = GetDeviceForPlayer(player_number);

        if (!device.is_keyboard && device.dev.IsActuated()) {
            return _GetControllerAxisDown(axis, device.dev);
        }
        else if (device.is_keyboard) {
            if(axis == "action1") {
                return Input.GetKeyDown(KeyCode.Space);
            } else if(axis == "action2") {
                return Input.GetKeyDown(KeyCode.Z);
            } else if (axis == "action3") {
                return Input.GetKeyDown(KeyCode.X);
            } else if (axis == "action4") {
                return Input.GetKeyDown(KeyCode.C);
            } else if (axis == "start") {
                return Input.GetKeyDown(KeyCode.Return);
            } else if(axis == "anybutton") {
                // True if any one of the listed keys went down this frame.
                return Input.GetKeyDown(KeyCode.Space)  ||
                       Input.GetKeyDown(KeyCode.Z)      ||
                       Input.GetKeyDown(KeyCode.C)      ||
                       Input.GetKeyDown(KeyCode.V)      ||
                       Input.GetKeyDown(KeyCode.Escape) ||
                       Input.GetKeyDown(KeyCode.Return) ||
                       Input.GetKeyDown(KeyCode.LeftShift) ||
                       Input.GetKeyDown(KeyCode.RightShift);
            } else if(axis == "mouse1" || axis == "mouse") {
                return Input.GetMouseButtonDown(0);
            }
            else {
                ArborDebug.LogError("Keyboard Device missing axis: " + axis);
            }
        }

        ArborDebug.LogError("YInput Error."); 

        return false;
    }

    static Dictionary<string, bool> soak_values_getaxisup = new Dictionary<string, bool>();
    static Dictionary<string, bool> soak_values_getaxisdown = new Dictionary<string, bool>();

    /// <summary>
    /// Same structure as GetAxisDown for SOAK and live devices. Its soak coin flip uses its own
    /// cache, so down and up can both be true for one axis in the same frame.
    /// </summary>
    public static bool GetAxisUp(string axis, int player_number = 0) {
        if(current_mode == ArborInputMode.SOAK) {
            PerformSoakTestFrameMaintenance();

            if(!soak_values_getaxisup.ContainsKey(axis)) {
                soak_values_getaxisup.Add(axis, ArborRandom.Range(0f,1f) > 0.5f);
            } 

            return soak_values_getaxisup[axis];
        }

        AYDevice2 device = GetDeviceForPlayer(player_number);

        if (!device.is_keyboard && device.dev.IsActuated()) {
            return _GetControllerAxisUp(axis, device.dev);
        }
        else if (device.is_keyboard) {
            if (axis == "action1") {
                return Input.GetKeyUp(KeyCode.Space);
            }
            else if (axis == "action2") {
                return Input.GetKeyUp(KeyCode.Z);
            }
            else if (axis == "action3") {
                return Input.GetKeyUp(KeyCode.X);
            }
            else if (axis == "action4") {
                return Input.GetKeyUp(KeyCode.C);
            } 
            else if (axis == "start") {
                return Input.GetKeyUp(KeyCode.Return);
            } else if(axis == "anybutton") {
                return Input.GetKeyUp(KeyCode.Space)  ||
                       Input.GetKeyUp(KeyCode.Z)      ||
                       Input.GetKeyUp(KeyCode.C)      ||
                       Input.GetKeyUp(KeyCode.V)      ||
                       Input.GetKeyUp(KeyCode.Escape) ||
                       Input.GetKeyUp(KeyCode.Return) ||
                       Input.GetKeyUp(KeyCode.LeftShift) ||
                       Input.GetKeyUp(KeyCode.RightShift);
            } else if(axis == "mouse1" || axis == "mouse") {
                return Input.GetMouseButtonUp(0);
            } else {
                ArborDebug.LogError("Keyboard Device missing axis: " + axis);
            }
        }

        ArborDebug.LogError("YInput Error.");

        return false;
    }

    public static void _DeviceAttached(InputDevice dev) {

    }

    /// <summary>
    /// The right stick returns a component only when the whole stick vector's magnitude is above
    /// 0.2: (0.1, 0.15) has magnitude 0.18 and reads 0, while (0.3, 0.05) reads 0.3 on x. The left
    /// stick has no such check here. Start is forced to exactly 0 or 1, and unknown axes log and
    /// return -1.
    /// </summary>
    static float _GetControllerAxis(string axis, Gamepad dev) {
        axis = axis.ToLower();
        if (axis == "horizontal") {
            return dev.leftStick.x.ReadValue();
        }
        if (axis == "vertical") {
            return dev.leftStick.y.ReadValue();
        }
        else if (axis == "right_horizontal") {
            if (dev.rightStick.ReadValue().magnitude > 0.2f) {
                return dev.rightStick.x.ReadValue();
            }

            return 0;
        }
        else if (axis == "right_vertical") {
            if (dev.rightStick.ReadValue().magnitude > 0.2f) {
                return dev.rightStick.y.ReadValue();
            }

            return 0;
        }
        else if (axis == "action1") { return dev.aButton.ReadValue(); }
        else if (axis == "action2") { return dev.bButton.ReadValue(); }
        else if (axis == "action3") { return dev.xButton.ReadValue(); }
        else if (axis == "action4") { return dev.yButton.ReadValue(); }

        else if (axis == "leftbumper") { return dev.leftShoulder.ReadValue(); }
        else if (axis == "rightbumper") { return dev.rightShoulder.ReadValue(); }
        else if (axis == "righttrigger") { return dev.rightTrigger.ReadValue(); }
        else if (axis == "lefttrigger") { return dev.leftTrigger.ReadValue(); }
        else if (axis == "start") {
            if (dev.startButton.ReadValue() != 0) {
                return 1;
            } else {
                return 0;
            }
        }

        
        ArborDebug.LogError( "Error: Unknown Control Axis Specified: [" + axis +"]" ); 
        return -1;
    }

    /// <summary>
    /// Buttons use wasPressedThisFrame, a one-frame edge. Stick axes are level checks instead: they
    /// report true on every frame their component is non-zero, and the right stick has no magnitude
    /// check. An axis not listed leaves val at 0 and returns false at the zero check without
    /// logging.
    /// </summary>
    static bool _GetControllerAxisDown(string axis, Gamepad dev) {
        axis = axis.ToLower();
        float val = 0;
        if (axis == "horizontal") {
            val = dev.leftStick.x.ReadValue();
        } else if (axis == "vertical") {
            val = dev.leftStick.y.ReadValue();
        } else if (axis == "right_horizontal") {
            return dev.rightStick.x.ReadValue() != 0;

        } else if (axis == "right_vertical") {
            return dev.rightStick.y.ReadValue() != 0;
        }
        else if (axis == "action1") { return dev.aButton.wasPressedThisFrame; }
        else if (axis == "action2") { return dev.bButton.wasPressedThisFrame; }
        else if (axis == "action3") { return dev.xButton.wasPressedThisFrame; }
        else if (axis == "action4") { return dev.yButton.wasPressedThisFrame; }

        else if (axis == "leftbumper") { return dev.leftShoulder.wasPressedThisFrame; }
        else if (axis == "rightbumper") { return dev.rightShoulder.wasPressedThisFrame; }
        else if (axis == "righttrigger") { return dev.rightTrigger.wasPressedThisFrame; }
        else if (axis == "lefttrigger") { return dev.leftTrigger.wasPressedThisFrame; }
        else if (axis == "start") {
            return dev.startButton.wasPressedThisFrame;
        }
        
        if(val == 0) {
            return false;
        } 

        if (axis == "horizontal" || axis == "vertical") {
            return true;
        }

        ArborDebug.LogError("Error: Unknown Control Axis Specified.");
        return false;
    }

    /// <summary>
    /// Buttons only: stick axes match no branch, so they log an error and return false.
    /// </summary>
    static bool _GetControllerAxisUp(string axis, Gamepad dev) {
        axis = axis.ToLower();
        if (axis == "action1") { return dev.aButton.wasReleasedThisFrame; }
        else if (axis == "action2") { return dev.bButton.wasReleasedThisFrame; }
        else if (axis == "action3") { return dev.xButton.wasReleasedThisFrame; }
        else if (axis == "action4") { return dev.yButton.wasReleasedThisFrame; }

        else if (axis == "leftbumper") { return dev.leftShoulder.wasReleasedThisFrame; }
        else if (axis == "rightbumper") { return dev.rightShoulder.wasReleasedThisFrame; }
        else if (axis == "righttrigger") { return dev.rightTrigger.wasReleasedThisFrame; }
        else if (axis == "lefttrigger") { return dev.leftTrigger.wasReleasedThisFrame; }
        else if (axis == "start") {
            return dev.startButton.wasReleasedThisFrame;
        }
        
        ArborDebug.LogError( "Error: Unknown Control Axis Specified.");
        return false;
    }
}



/// <summary>
/// Wraps UnityEngine.Random with a lazy one-time fixed seed, so the same order of calls draws the
/// same sequence on each run. The state is Unity's global one, so other code drawing from
/// UnityEngine.Random shifts what follows.
/// </summary>
public static class ArborRandom
{
    static bool initialized = false;

    /// <summary>
    /// internal so ArborInput.Awake can seed eagerly. Every accessor below also calls it when not
    /// yet initialized.
    /// </summary>
    internal static void Initialize() {
        if(initialized == true) {
            return;
        }

        UnityEngine.Random.InitState(494);
        initialized = true;
    
    }

    public static float value { 
        get { 
            if(initialized == false) { Initialize(); }
            return UnityEngine.Random.value; 
        } 
    }

    public static Vector3 onUnitSphere {
        
        get { 
            if(initialized == false) { Initialize(); }
            return UnityEngine.Random.onUnitSphere; 
        } 
    }

    public static Vector3 insideUnitSphere {
        get { 
            if(initialized == false) { Initialize(); }
            return UnityEngine.Random.insideUnitSphere; 
        } 
    }

    /// <summary>
    /// Drops z from a point on the unit sphere. The result is within the unit disc, but points
    /// gather more densely toward the rim.
    /// </summary>
    public static Vector2 insideUnitCircle {
        get {
            if(initialized == false) { Initialize(); }
            Vector3 pt = onUnitSphere;

            return new Vector2(pt.x,pt.y);
        }
    }
        

    /// <summary>
    /// Float overload: both bounds can be returned.
    /// </summary>
    public static float Range(float min, float max) {
        if(initialized == false) { Initialize(); }
        return UnityEngine.Random.Range(min,max);
    }

    /// <summary>
    /// Int overload: max is excluded, e.g. Range(0, 4) gives 0 to 3.
    /// </summary>
    public static int Range(int min, int max) {
        if(initialized == false) { Initialize(); }
        return UnityEngine.Random.Range(min, max);
    }

    // =====================
    // UTILITY AREA
    // =====================

    static Dictionary<string, int> discoverable_indexes = new Dictionary<string, int>();
    static bool discoverables_initialized = false;

    private static void InitializeDiscoverableSystemIfNecessary() {
        if(discoverables_initialized == true) { return; }
        discoverables_initialized = true;
    }

    /// <summary>
    /// Round-robin per category: returns the item at the stored index and advances it, wrapping to
    /// 0 once the index reaches the end. With three items, calls return items 0, 1, 2, 0. The index
    /// belongs to the category name, not the list, and an empty list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static T ChooseNextDiscoverable<T>(List<T> discoverable_collection, string discoverable_category) {
        InitializeDiscoverableSystemIfNecessary();

        if(discoverable_indexes.ContainsKey(discoverable_category) == false) {
            discoverable_indexes[discoverable_category] = 0;
        }

        int index = discoverable_indexes[discoverable_category];

        if(index >= discoverable_collection.Count) {
            index = 0;
        }

        T to_discover = discoverable_collection[index];
        discoverable_indexes[discoverable_category] = index + 1;
        return to_discover;
    }
}

/// <summary>
/// Holds names for one axis in the shared static axis_map. GetValue reads only keyboard-type axes
/// and returns 0 for any other device type.
/// </summary>
public class Axis
{
    public enum AxisType {
        Binary,
        Range
    }

    public static Dictionary<string,Axis> axis_map = new Dictionary<string, Axis>();
    public AxisType type;
    public string keyboard_axis_name, incontrol_axis_name;
    public AYDeviceType device_type;

    public Axis(string keyboard_axis_name, string incontrol_axis_name, AYDeviceType device_type) {
        this.device_type = device_type;
        this.keyboard_axis_name = keyboard_axis_name;
        this.incontrol_axis_name = incontrol_axis_name;
    }

    public float GetValue() {
        if(device_type == AYDeviceType.KEYBOARD) {
            return Input.GetAxis(keyboard_axis_name);
        }
        return 0f;
    }
}

public abstract class YDevice {
    public abstract float GetAxis(string s);
    public abstract bool GetAxisDown(string s);
    public abstract bool GetAxisUp(string s);
}

/// <summary>
/// GetAxis throws KeyNotFoundException for a name missing from axis_map. GetAxisDown and GetAxisUp
/// return true for every name, though GetAxisDown still indexes the map and throws on an unmapped
/// name.
/// </summary>
public class YKeyboardDevice : YDevice
{
    public override float GetAxis(string s) {
        return Input.GetAxis(Axis.axis_map[s].keyboard_axis_name);
    }

    public override bool GetAxisDown(string s) {
        Axis axis = Axis.axis_map[s];

        return true;
    }

    public override bool GetAxisUp(string s) {
        return true;
    }
}

public abstract class YIncontrolDevice : YDevice {
    private InputDevice _device;
}

public class AYInputManagerConfig
{
    public int max_players = 4;
    public bool ignore_keyboard;
    public AYInputManagerConfig(int max_players, bool ignore_keyboard)
    {
        this.max_players = max_players;
        this.ignore_keyboard = ignore_keyboard;
    }
}

// wraps an Input System gamepad 
// but then can also be a keyboard type
public class AYDevice2 {
    // if null then keyboard device
    public Gamepad dev;
    public int player_num;

    /// <summary>
    /// Set apart from dev, but GetDeviceForPlayer always pairs a null dev with true and a pad with
    /// false; ArborInput checks this flag, not dev, before touching dev.
    /// </summary>
    public bool is_keyboard;
    public AYDevice2(Gamepad dev, int player_num, bool is_keyboard) {
        this.dev = dev;
        this.player_num = player_num;
        this.is_keyboard = is_keyboard;
    }

    /// <summary>
    /// Shows "Keyboard" when dev is null, otherwise the device's name.
    /// </summary>
    public override string ToString() {
        string dev_str = "Keyboard";
        if(dev != null) {
            dev_str = dev.name;
        }
        return dev_str + " player_num: " + player_num;
    }
}

/// <summary>
/// The fields are private, but BinaryFormatter serializes all instance fields whatever their
/// access.
/// </summary>
[Serializable]
public class RecordingAxisEntry
{
    private string axis = "error";
    private int frame = -1;
    private float val;

    public RecordingAxisEntry(int frame, string axis, float val)
    {
        this.frame = frame;
        this.axis = axis;
        this.val = val;
    }
}

// base value types like Vector3 and Quaternion are ambiguous to which data types they're composed of
// this serializer guarantees the data being archived is made up of basic floats
[Serializable]
public struct Vector3Serializer
{
    /// <summary>
    /// Plain floats, and the struct itself lives in this assembly, so PositionMoment lists pass the
    /// binder in LoadObject.
    /// </summary>
    public float x, y, z;

    public void Fill(Vector3 v3)
    {
        x = v3.x;
        y = v3.y;
        z = v3.z;
    }

    /// <summary>
    /// Builds a new Vector3 from the stored floats each time it is read.
    /// </summary>
    public Vector3 V3 {
        get {
            return new Vector3(x, y, z);
        }
    }
}

[Serializable]
public struct QuaternionSerializer
{
    /// <summary>
    /// Stored as raw components, and Q rebuilds them without normalising.
    /// </summary>
    public float x, y, z, w;

    public void Fill(Quaternion q)
    {
        x = q.x;
        y = q.y;
        z = q.z;
        w = q.w;
    }

    public Quaternion Q {
        get {
            return new Quaternion(x,y,z,w);
        }
    }
}

public class YPlayerInfo {
    
}

/// <summary>
/// Binds a PlayerNumber to ArborInput's static queries by casting it to int. GetAxisDown here
/// returns false for every axis without consulting ArborInput.
/// </summary>
public class PlayerControllerContext
{
    PlayerNumber _player_number;
    public PlayerControllerContext(PlayerNumber _player_no) {
        _player_number = _player_no;
    }

    public float GetAxis(string axis) {
        return ArborInput.GetAxis(axis, (int)_player_number);
    }

    public bool GetAxisDown(string axis) {
        return false;
    }

    public bool GetAxisUp(string axis) {
        return ArborInput.GetAxisUp(axis, (int)_player_number);
    }
}

public class ArborMouse {
    public static UnityEngine.InputSystem.Mouse current {
        get;
    }

    void test() {
        
    }

    static ArborMouse _current;
}
