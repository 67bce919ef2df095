// The `title` scene: TitleManager, the title screen's layers (ScreenLayersArtManager reads the `title_screen` sheet),
// the title button (a click anywhere on the screen) and the version button.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>A menu scene's camera: orthographic, looking down +z at a 19.2 x 10.8 view.</summary>
		static Camera MenuSceneCamera()
		{
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 5.4f;
			camera.transform.position = new Vector3(0f, 0f, -10f);
			return camera;
		}

		static void BuildTitle()
		{
			MenuSceneCamera();
			MenuCanvas();
			Inactive<ScreenLayersArtManager>("ScreenLayersArtManager", art => art.mat = Resources.Load<Material>("ArborBGLayer")).SetActive(true);
			new GameObject("TitleManager").AddComponent<TitleManager>();
			GameObject canvas = UICanvas("Canvas");
			Button title_button = UIButton(canvas, "title_button");
			title_button.GetComponent<Image>().color = Color.clear;
			Rect(title_button.gameObject, new Vector2(1920f, 1080f), Vector2.zero);
			title_button.gameObject.AddComponent<TitleButton>();
			Button version_button = UIButton(canvas, "version_button");
			version_button.transform.Find("Text").GetComponent<Text>().text = "Version";
			Rect(version_button.gameObject, new Vector2(160f, 50f), new Vector2(-860f, -500f));
			version_button.gameObject.AddComponent<VersionButton>();
		}
	}
}
