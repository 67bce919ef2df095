// Stand-in for Unity: scenes. The host registers one builder per scene name; loading destroys the roots not kept with DontDestroyOnLoad, runs the builder and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		internal Scene(int handle) { this.handle = handle; }
		public string name { get { return SceneManager.names.TryGetValue(handle, out var n) ? n : ""; } }
		public int buildIndex { get { return SceneManager.BuildIndex(name); } }
		public bool isLoaded { get { return SceneManager.names.ContainsKey(handle); } }
		public bool IsValid() { return handle != 0; }
		public int rootCount { get { return Loop.Roots(handle).Count(); } }
		public GameObject[] GetRootGameObjects() { return Loop.Roots(handle).ToArray(); }
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { { -1, "DontDestroyOnLoad" } };
		internal const int dont_destroy_scene = -1;
		internal static int active_scene_handle = 1;
		static int next_handle = 2;
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<string> build_order = new List<string>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Stand-in only: the host registers what a scene holds.</summary>
		public static void RegisterSceneBuilder(string scene_name, Action builder) { builders[scene_name] = builder; if (!build_order.Contains(scene_name)) build_order.Add(scene_name); }
		/// <summary>Stand-in only: whether a builder is registered for the scene.</summary>
		internal static int BuildIndex(string n) { return build_order.IndexOf(n); }

		public static int sceneCount { get { return names.Count - 1; } }
		public static int sceneCountInBuildSettings { get { return build_order.Count; } }
		public static Scene GetActiveScene() { return new Scene(active_scene_handle); }
		public static bool SetActiveScene(Scene s) { active_scene_handle = s.handle; return true; }
		public static Scene GetSceneByName(string n) { return new Scene(names.FirstOrDefault(p => p.Value == n && p.Key > 0).Key); }
		public static Scene GetSceneAt(int i) { return new Scene(names.Keys.Where(k => k > 0).ElementAt(i)); }

		public static void LoadScene(string scene_name) { LoadScene(scene_name, LoadSceneMode.Single); }
		public static void LoadScene(int build_index) { LoadScene(build_order[build_index]); }
		public static void LoadScene(string scene_name, LoadSceneMode mode) { pending.Add((scene_name, mode, null)); }
		public static AsyncOperation LoadSceneAsync(string scene_name, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			pending.Add((scene_name, mode, op));
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string scene_name)
		{
			var op = new AsyncOperation();
			Scene s = GetSceneByName(scene_name);
			if (s.IsValid()) Unload(s);
			op.Complete();
			return op;
		}

		static void Unload(Scene s)
		{
			foreach (var root in Loop.Roots(s.handle)) Loop.DestroyNow(root);
			names.Remove(s.handle);
			sceneUnloaded?.Invoke(s);
		}

		/// <summary>Loads a scene now (the host's first scene, and deferred loads at the start of a frame).</summary>
		public static void LoadNow(string scene_name, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (!builders.TryGetValue(scene_name, out var build))
			{
				Debug.LogError("Scene '" + scene_name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			Scene old = GetActiveScene();
			if (mode == LoadSceneMode.Single)
				foreach (var h in names.Keys.Where(k => k > 0).ToList()) Unload(new Scene(h));
			int handle = next_handle++;
			names[handle] = scene_name;
			int previous = active_scene_handle;
			active_scene_handle = handle;
			build();
			Scene s = new Scene(handle);
			if (mode == LoadSceneMode.Additive) active_scene_handle = previous;
			try { sceneLoaded?.Invoke(s, mode); } catch (Exception ex) { Loop.Report(ex); }
			if (mode == LoadSceneMode.Single)
				try { activeSceneChanged?.Invoke(old, s); } catch (Exception ex) { Loop.Report(ex); }
		}

		internal static void ProcessPendingLoad()
		{
			while (pending.Count > 0)
			{
				var p = pending[0];
				pending.RemoveAt(0);
				LoadNow(p.name, p.mode);
				p.op?.Complete();
			}
		}
	}
}
