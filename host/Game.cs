// What the first scene holds and what each scene builder places: only the objects the game's scripts look up.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Host
{
	public static partial class Game
	{
		public static void Start()
		{
			if (Settings.resources_path == "") Settings.resources_path = FindResources();
			Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Settings.server);
			SceneManager.activeSceneChanged += (old_scene, new_scene) => Settings.console.WriteLine("[scene] " + new_scene.name);
			SceneManager.RegisterSceneBuilder("loading", BuildLoading);
			SceneManager.RegisterSceneBuilder("character_select", BuildCharacterSelect);
			SceneManager.RegisterSceneBuilder("stage_select", BuildStageSelect);
			SceneManager.RegisterSceneBuilder("lab_stageselect", BuildLabStageselect);
			SceneManager.RegisterSceneBuilder("cutscene", BuildCutsceneScene);
			SceneManager.RegisterSceneBuilder("title", BuildTitle);
			SceneManager.RegisterSceneBuilder("mode_select", BuildModeSelect);
			SceneManager.RegisterSceneBuilder("shop", BuildShop);
			SceneManager.RegisterSceneBuilder("gameplay", BuildGameplay);
			SceneManager.RegisterSceneBuilder("card_select", BuildCardSelect);
			SceneManager.RegisterSceneBuilder("lab_3d_environment", BuildLab3DEnvironment);
			SceneManager.RegisterSceneBuilder("lab_beatemup", BuildLabBeatemup);
			SceneManager.RegisterSceneBuilder("lab_wave_generator", BuildLabWaveGenerator);
			SceneManager.RegisterSceneBuilder("lab_background_battle", BuildLabBackgroundBattle);
			SceneManager.LoadNow("loading");
			if (start_scene != null) LoadStartSceneAfterFirstFrame();
		}

		static string FindResources()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "src", "Assets", "Resources");
					if (Directory.Exists(candidate)) return candidate;
				}
			throw new DirectoryNotFoundException("src/Assets/Resources not found above the working directory; set ARBOR_RESOURCES");
		}

		/// <summary>A blank placeholder sprite (missing art).</summary>
		public static Sprite Blank(string name, int width = 4, int height = 4)
		{
			var sprite = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		static GameObject prefab_container;
		/// <summary>Prefabs for PrefabBank, by id (filled by the Build* methods before PrefabBank is made).</summary>
		public static readonly System.Collections.Generic.List<(string id, GameObject prefab)> bank_prefabs = new System.Collections.Generic.List<(string, GameObject)>();

		/// <summary>A prefab: a GameObject under an inactive container, so its scripts don't run until it is instantiated.</summary>
		public static GameObject NewPrefab(string name, params Type[] components)
		{
			if (prefab_container == null)
			{
				prefab_container = new GameObject("_Prefabs");
				prefab_container.SetActive(false);
				UnityEngine.Object.DontDestroyOnLoad(prefab_container);
			}
			// Parented before its components are added, so none of their Awakes run on the prefab itself.
			var go = new GameObject(name, Array.FindAll(components, t => t == typeof(RectTransform)));
			go.transform.SetParent(prefab_container.transform, false);
			foreach (Type t in components) if (t != typeof(RectTransform)) go.AddComponent(t);
			return go;
		}

		/// <summary>A child object under parent, with the given components.</summary>
		public static GameObject Child(GameObject parent, string name, params Type[] components)
		{
			var go = new GameObject(name, components);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Manager<T>(string name) where T : Component
		{
			var go = new GameObject(name);
			go.AddComponent<T>();
			return go;
		}

		/// <summary>The first scene: the persistent managers (each keeps itself with DontDestroyOnLoad).</summary>
		static void BuildLoading()
		{
			BuildUI();
			BuildInput();
			Manager<ArborDebug>("ArborDebug");
			var sprite_bank = new GameObject("SpriteBank");
			sprite_bank.SetActive(false);
			sprite_bank.AddComponent<SpriteBank>().sprites.Add(new SpriteBankEntry { id = "default_error_image", s = Blank("default_error_image") });
			sprite_bank.SetActive(true);
			Manager<ArborWeb>("ArborWeb");
			var audio = new GameObject("ArborAudioManager2");
			audio.AddComponent<AudioSource>();
			audio.AddComponent<AudioSource>();
			audio.AddComponent<ArborAudioManager2>();
			BuildMenus();
			BuildModes();
			BuildResults();
			BuildGameplayPrefabs();
			BuildCombatPrefabs();
			BuildServices();
			BuildCutscene();
			BuildGameplayManagers();
			// The loading screen starts the config load; a scene opened directly (--scene) has none, so the manager starts it itself.
			Inactive<ArborConfigManager>("ArborConfigManager", m => m.automatically_initialize = start_scene != null).SetActive(true);
		}
	}
}
