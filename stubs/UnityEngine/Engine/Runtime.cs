// Stand-in for Unity: Time, Application, Debug, Screen, PlayerPrefs, JsonUtility and the stand-in's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine.StandIn
{
	/// <summary>What the host sets before it starts the game. Environment variables give the defaults.</summary>
	public static class Settings
	{
		static string Env(string key, string fallback) { string v = Environment.GetEnvironmentVariable(key); return string.IsNullOrEmpty(v) ? fallback : v; }
		/// <summary>Application.persistentDataPath.</summary>
		public static string data_path = Path.GetFullPath(Env("ARBOR_DATA", "arbor_data"));
		/// <summary>The folder Resources.Load reads (src/Assets/Resources).</summary>
		public static string resources_path = Env("ARBOR_RESOURCES", "");
		/// <summary>Application.dataPath (the game's own folder): the folder above Resources unless set.</summary>
		public static string assets_path = Env("ARBOR_ASSETS", "");
		/// <summary>The stand-in server; the hosts the game names are mapped onto it.</summary>
		public static string server = Env("ARBOR_SERVER", "http://127.0.0.1:5480").TrimEnd('/');
		/// <summary>Print Debug.Log lines (warnings and errors always print).</summary>
		public static bool print_logs = Env("ARBOR_QUIET", "") == "";
		public static TextWriter console = Console.Out;

		/// <summary>Maps a URL on one of the game's hosts to the stand-in server: https://host/path → server/host/path.</summary>
		public static string MapUrl(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || (u.Scheme != "http" && u.Scheme != "https" && u.Scheme != "ws" && u.Scheme != "wss")) return url;
			bool mapped = u.Host.EndsWith(".example") || u.Host == "api.stripe.com" || u.Host.EndsWith(".amazonaws.com");
			return mapped ? server + "/" + u.Host + u.PathAndQuery : url;
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.StandIn;

	public static class Time
	{
		public const float frame_seconds = 1f / 60f;
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Unity's default fixed step is 0.02 seconds; here it equals one frame, 1/60.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = frame_seconds;
		public static int frameCount { get; private set; }
		internal static void Advance()
		{
			frameCount++;
			// Each frame is exactly 1/60 second of game time, scaled by timeScale, whatever real
			// time passed, whereas Unity measures the real time between frames.
			deltaTime = frame_seconds * timeScale;
			time += deltaTime;
			unscaledTime += frame_seconds;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceivedThreaded;
		internal static void RaiseLog(string message, string stack, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(message, stack, type);
		}

		public static string persistentDataPath { get { Directory.CreateDirectory(Settings.data_path); return Settings.data_path; } }
		public static string dataPath { get { return Settings.assets_path != "" ? Settings.assets_path : Path.GetDirectoryName(Settings.resources_path.TrimEnd('/', '\\')); } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		/// <summary>
		/// The platform is always a Linux player and never the editor or mobile, whatever the host
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string identifier { get { return "com.arbor.esc"; } }
		public static string productName { get { return "esc"; } }
		public static string version { get { return "1.0"; } }
		public static string absoluteURL { get; set; } = "";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		/// <summary>Set once the game calls Quit; the host stops its loop.</summary>
		public static bool quit_requested;
		public static void Quit() { quit_requested = true; }
		/// <summary>
		/// The URL is only printed, whereas Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Settings.console.WriteLine("[OpenURL] " + url); }
		public static void ExternalEval(string script) { Settings.console.WriteLine("[ExternalEval] " + script); }
	}

	public static class Debug
	{
		static readonly object gate = new object();
		static void Emit(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
			{
				if (type == LogType.Log && !Settings.print_logs) { }
				else Settings.console.WriteLine(type == LogType.Log ? text : "[" + type.ToString().ToLower() + "] " + text);
			}
			Application.RaiseLog(text, type == LogType.Log ? "" : Environment.StackTrace, type);
		}
		public static void Log(object message) { Emit(message, LogType.Log); }
		public static void LogWarning(object message) { Emit(message, LogType.Warning); }
		public static void LogError(object message) { Emit(message, LogType.Error); }
		public static void LogException(Exception ex) { Emit(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace, LogType.Exception); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		/// <summary>
		/// The size is only stored, defaulting to 1920×1080; no window is resized.
		/// </summary>
		public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
	}

	public static class QualitySettings { public static int vSyncCount { get; set; } = 1; }

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return values;
			}
		}
		/// <summary>
		/// Every change writes the whole file at once, whereas Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		static void Set(string key, object v) { Values[key] = v; Save(); }
		public static void SetString(string key, string v) { Set(key, v); }
		public static string GetString(string key, string d = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : d; }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}

	public static class JsonUtility
	{
		class UnityFields : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type t)
			{
				var list = new List<MemberInfo>();
				// Public or SerializeField fields of any class are serialized, whereas Unity's
				// JsonUtility skips fields whose type lacks the Serializable attribute.
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					list.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
			{
				var p = base.CreateProperty(member, ms); p.Readable = true; p.Writable = true; return p;
			}
		}
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityFields(), ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
		public static string ToJson(object obj, bool pretty = false) { return JsonConvert.SerializeObject(obj, pretty ? Formatting.Indented : Formatting.None, settings); }
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
	}
}
