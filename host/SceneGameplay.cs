// The `gameplay` scene: the camera rig (Main Camera under a parent holding the desired position/zoom and their
// input, smoothing and stage limits; the camera's colour inversion), the gameplay object container, the door fade panel,
// the StageManager, the cursor's drag-pan and clicked destination, and the universal backdrop behind the stage.
// The `lab_background_battle` lab scene is the same with TestLabBackgroundBattleController (the viewer battle).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static void BuildGameplay()
		{
			// Looking down the stage's +z at the pitch the intro's orbit ends on.
			var rig = new GameObject("GameplayCamera");
			rig.SetActive(false);
			rig.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1.3f, 1f));
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			camera.transform.SetParent(rig.transform, false);
			camera.GetComponent<Camera>().orthographic = true;
			camera.GetComponent<Camera>().orthographicSize = 7f;
			foreach (System.Type t in new[] { typeof(HasDesiredPosition), typeof(HasDesiredZoom), typeof(ChangeDesiredPositionWithArrowKeys),
				typeof(ChangeDesiredZoomWithScrollwheel), typeof(LerpToDesiredPosition), typeof(LerpToDesiredZoom), typeof(LimitDesiredPositionToWithinCurrentStage) })
				rig.AddComponent(t);
			rig.GetComponent<LerpToDesiredPosition>().mode_2d = false;
			rig.GetComponent<ChangeDesiredPositionWithArrowKeys>().velocity = 0.15f;
			// CameraEffect: GameplayManager inverts the camera's colours through this material on a defeat.
			camera.AddComponent<CameraEffect>().invert_mat = new Material(Shader.Find("invert_colors")) { name = "invert_colors" };
			rig.SetActive(true);

			new GameObject("gameplay_gameobjects");

			// Canvas/AreaTransitionPanel: the black panel a door fades through.
			GameObject canvas = UICanvas("Canvas");
			GameObject panel = Child(canvas, "AreaTransitionPanel", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
			panel.GetComponent<Image>().color = Color.black;
			panel.GetComponent<CanvasGroup>().alpha = 0f;
			panel.GetComponent<CanvasGroup>().blocksRaycasts = false;

			Manager<StageManager>("StageManager");
			Manager<CursorManager>("CursorManager");

			// UniversalBackground: a quad (no collider) that shows db_img `universal_background_png` 50 ahead of the camera rig.
			GameObject backdrop = GameObject.CreatePrimitive(PrimitiveType.Quad);
			Object.DestroyImmediate(backdrop.GetComponent<Collider>());
			backdrop.name = "UniversalBackground";
			backdrop.GetComponent<Renderer>().material = new Material(Shader.Find("Unlit/Texture")) { name = "universal_background" };
			backdrop.AddComponent<UniversalBackground>();
		}

		static void BuildLabBackgroundBattle()
		{
			BuildGameplay();
			new GameObject("TestLabBackgroundBattleController", typeof(TestLabBackgroundBattleController));
		}
	}
}
