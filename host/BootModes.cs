// The mode screens' part of the first scene: the episode map's StageSelectController2 and the mailbox (persistent), and
// the prefabs the character select, stage list and map instantiate.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>Called before BuildServices (which makes PrefabBank from bank_prefabs).</summary>
		static void BuildModes()
		{
			// PB:character_select_item: `icon/icon` is the portrait button.
			GameObject select_item = NewPrefab("character_select_item", typeof(RectTransform));
			select_item.GetComponent<RectTransform>().sizeDelta = new Vector2(256f, 256f);
			GameObject icon = Child(Child(select_item, "icon", typeof(RectTransform)), "icon", typeof(RectTransform), typeof(Image), typeof(Button));
			var portrait = icon.AddComponent<CharacterSelectItemButton>();
			portrait.ease_in = Ease("out");
			portrait.ease_bounce = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.3f, 1.2f), new Keyframe(1f, 1f));
			portrait.normal_bounce_animation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
			bank_prefabs.Add(("character_select_item", select_item));

			// The episode map: a node (sprite, `outline`, collider for clicks, Travel affordance) and the camera intro ease.
			GameObject node = NewPrefab("stage_node", typeof(SpriteRenderer), typeof(BoxCollider), typeof(StageNodeView), typeof(Selectable), typeof(BouncyButton), typeof(AffMapNodeTravel));
			node.GetComponent<SpriteRenderer>().sprite = Blank("stage_node");
			node.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.2f);
			node.GetComponent<StageNodeView>().line_renderer_material = new Material(Shader.Find("Sprites/Default")) { name = "map_line" };
			Child(node, "outline", typeof(SpriteRenderer));
			Inactive<StageSelectController2>("StageSelectController2", c =>
			{
				c.stage_node_prefab = node;
				c.camera_intro_ease = Ease("inout");
			}).SetActive(true);

			Manager<ArborMailManager>("ArborMailManager");
		}

		/// <summary>A menu scene's `Main Camera`: orthographic, 10 back from the x/y plane.</summary>
		static GameObject ModesCamera(params System.Type[] components)
		{
			var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			camera.SetActive(false);
			camera.GetComponent<Camera>().orthographic = true;
			camera.GetComponent<Camera>().orthographicSize = 5f;
			camera.transform.position = new Vector3(0f, 0f, -10f);
			foreach (var t in components) camera.AddComponent(t);
			return camera;
		}
	}
}
