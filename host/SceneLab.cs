// The developer lab scenes, started with `--scene <name>`: `lab_3d_environment` (the area editor: LabGameplayController,
// LabCardManager, a unit counter and the coroutine test hook), `lab_beatemup` (LabBeatemupController: a default area and a gamepad-driven unit) and `lab_wave_generator`.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>The scene named by --scene, loaded once the first scene has built the persistent managers (as the editor plays an open scene).</summary>
		public static string start_scene;

		/// <summary>After the first frame (the persistent managers have run Start and kept themselves), the --scene scene loads.</summary>
		static void LoadStartSceneAfterFirstFrame()
		{
			int frames = 0;
			Action load = null;
			load = () => { if (++frames == 2) { Loop.frame_start -= load; SceneManager.LoadScene(start_scene); } };
			Loop.frame_start += load;
		}

		/// <summary>A scene camera, and the `GameplayCamera` rig that GameplayCamera.Create takes over (it removes the scene camera).</summary>
		static void LabCameras()
		{
			new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0f, 0f, -10f);
			var rig = new GameObject("GameplayCamera");
			rig.SetActive(false);
			GameObject camera = Child(rig, "Main Camera", typeof(Camera));
			camera.tag = "MainCamera";
			camera.GetComponent<Camera>().orthographic = true;
			foreach (var t in new[] { typeof(HasDesiredPosition), typeof(HasDesiredZoom), typeof(LerpToDesiredPosition), typeof(LerpToDesiredZoom),
				typeof(ChangeDesiredPositionWithArrowKeys), typeof(ChangeDesiredZoomWithScrollwheel), typeof(LimitDesiredPositionToWithinCurrentStage) })
				rig.AddComponent(t);
			rig.GetComponent<LerpToDesiredPosition>().mode_2d = false;
			rig.SetActive(true);
		}

		static void BuildLab3DEnvironment()
		{
			LabCameras();
			new GameObject("LabGameplayController", typeof(LabGameplayController), typeof(LabCardManager));
			// Debug widgets of the lab: a navigator counter and the coroutine test hook (E).
			UIText(UICanvas("DebugCanvas"), "unit_count_text", "", typeof(DEBUG_UnitCountText));
			new GameObject("TEMP_lab_coroutines", typeof(TEMP_lab_coroutines));
			// The test and throw-away widgets: Space opens the player unit's rank-up menu; a touch logger that moves `tap_sphere`; a physics logger;
			// the audio-path holder; a camera test that circles a target (Space moves it a quarter round).
			new GameObject("DISPOSE_upgrade_tester", typeof(DISPOSE_upgrade_tester));
			new GameObject("tap_sphere");
			new GameObject("DISPOSE_touchmanager", typeof(DISPOSE_touchmanager));
			new GameObject("TEMP_physics_testing_manager", typeof(TEMP_physics_testing_manager));
			new GameObject("TEMP_try_load_audio", typeof(TEMP_try_load_audio));
			Inactive<Test3DCamera>("Test3DCamera", t => t.target = GameObject.Find("LabGameplayController").transform).SetActive(true);
		}

		static void BuildLabBeatemup()
		{
			LabCameras();
			new GameObject("LabBeatemupController", typeof(LabBeatemupController));
		}

		static void BuildLabWaveGenerator()
		{
			new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0f, 0f, -10f);
		}
	}
}
