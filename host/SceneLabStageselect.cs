// The episode map scene: the player's `map_unit` and the `boss_map_unit` (each with a `character` sprite), the camera rig, and MapCanvas with its `top_buttons`.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		static GameObject MapIcon(string name)
		{
			var icon = new GameObject(name, typeof(HasDesiredPosition));
			icon.SetActive(false);
			icon.AddComponent<LerpToDesiredPosition>();
			icon.AddComponent<MapUnit>();
			Child(Child(icon, "visuals"), "character", typeof(SpriteRenderer), typeof(UnitCharacterVisuals));
			Child(icon, "shadow", typeof(SpriteRenderer));
			return icon;
		}

		static void BuildLabStageselect()
		{
			// Map nodes lie on the x/y plane; the camera keeps its own z (10 back), so its lerp is 3D; arrow keys and the screen edge pan it over that plane.
			GameObject camera = ModesCamera(typeof(HasDesiredPosition), typeof(HasDesiredZoom), typeof(LerpToDesiredZoom), typeof(LerpToDesiredPosition), typeof(HasVelocity), typeof(DesiredPositionIsNearestMapMarkerIfNotMoving),
				typeof(ChangeDesiredPositionWithArrowKeys), typeof(ChangeDesiredPositionWithCursorAtEdgeOfScreen));
			camera.GetComponent<LerpToDesiredPosition>().mode_2d = false;
			camera.GetComponent<ChangeDesiredPositionWithArrowKeys>().up_arrow_keys_is_z_axis = false;
			camera.GetComponent<ChangeDesiredPositionWithArrowKeys>().velocity = 0.25f;
			camera.SetActive(true);

			GameObject map_unit = MapIcon("map_unit");
			map_unit.AddComponent<GoToSelectedMapIcon>();
			map_unit.SetActive(true);
			MapIcon("boss_map_unit").SetActive(true);

			GameObject canvas = UICanvas("MapCanvas");
			canvas.SetActive(false);
			canvas.AddComponent<MapCanvas>();
			GameObject top_buttons = Child(canvas, "top_buttons", typeof(RectTransform));
			UIButton(top_buttons, "episode_button").transform.Find("Text").GetComponent<Text>().text = "Episode";
			UIButton(top_buttons, "lab_button").transform.Find("Text").GetComponent<Text>().text = "Base";
			UIButton(top_buttons, "home_button").transform.Find("Text").GetComponent<Text>().text = "Leave Map";
			canvas.SetActive(true);
		}
	}
}
