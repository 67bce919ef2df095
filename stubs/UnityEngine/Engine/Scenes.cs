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
		public bool IsValid() { return handle != 0; }
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { { dont_destroy_scene, "DontDestroyOnLoad" } };
		internal const int dont_destroy_scene = -1;
		internal static int active_scene_handle = 1;
		static int next_handle = 2;
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Stand-in only: the host registers what a scene holds.</summary>
		public static void RegisterSceneBuilder(string scene_name, Action builder) { builders[scene_name] = builder; }

		public static Scene GetActiveScene() { return new Scene(active_scene_handle); }
		public static Scene GetSceneByName(string n) { return new Scene(names.FirstOrDefault(p => p.Value == n && p.Key > 0).Key); }

		public static void LoadScene(string scene_name) { LoadScene(scene_name, LoadSceneMode.Single); }
		public static void LoadScene(string scene_name, LoadSceneMode mode) { pending.Add((scene_name, mode, null)); }
		/// <summary>
		/// Unloads at once and hands back an operation that is already complete; Unity's
		/// UnloadSceneAsync unloads over later frames and returns an operation that finishes then.
		/// </summary>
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
