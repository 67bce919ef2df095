/*
 * On Start, shows a toast whose condition holds only while the current scene is stage_select;
 * Update does nothing.
 */
using UnityEngine;


public class StageSelectController : MonoBehaviour {
    void Start () {
        Sprite node_sprite = ArborConfig.Query ("D5:D5", "characters").GetSprite (0, 0);

        ToastBlock.CreateWithCondition ("...?!", Screen.height * 0.3f, (_) => {
            return SceneTransitionManager.GetCurrentSceneName () == "stage_select";
        }, node_sprite, null);
    }

    void Update () {

    }
}
