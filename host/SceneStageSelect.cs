// The stage list scene: StageCanvas with its stage buttons (inspector `stage_item_prefab`), the `selected_stage_info_pane` with `stage_text`, the `go_button`, a back button to mode select, and StageSelectController.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>
		/// Built on the first load of this scene and kept, so later loads reuse the same prefab
		/// object.
		/// </summary>
		static GameObject stage_item_prefab;

		static void BuildStageSelect()
		{
			if (stage_item_prefab == null)
				stage_item_prefab = NewPrefab("stage_item", typeof(RectTransform), typeof(Image), typeof(Button), typeof(StageButton2));
			ModesCamera().SetActive(true);
			GameObject canvas = UICanvas("Canvas");
			GameObject stages = Child(canvas, "StageCanvas", typeof(RectTransform));
			stages.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
			// StageCanvas is added while its object is inactive, so its stage_item_prefab and the
			// info pane's stage_text and go_button are in place before the object is activated.
			stages.SetActive(false);
			stages.AddComponent<StageCanvas>().stage_item_prefab = stage_item_prefab;
			GameObject pane = Child(stages, "selected_stage_info_pane", typeof(RectTransform), typeof(Image));
			UIText(pane, "stage_text");
			UIButton(pane, "go_button").transform.Find("Text").GetComponent<Text>().text = "Go!";
			stages.SetActive(true);
			Button back = UIButton(canvas, "stage_list_back_button");
			back.transform.Find("Text").GetComponent<Text>().text = "Back";
			Rect(back.gameObject, new Vector2(160f, 50f), new Vector2(-860f, 500f));
			// Back returns to mode_select through ClickForSceneTransition. StageSelectController
			// is created only after the whole canvas exists.
			back.gameObject.AddComponent<ClickForSceneTransition>().scene_name = "mode_select";
			new GameObject("StageSelectController", typeof(StageSelectController));
		}
	}
}
