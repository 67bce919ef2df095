/*
 * Registers a click handler on this object's Button that requests a faded scene transition to the
 * "title" scene.
 */
using UnityEngine;
using UnityEngine.UI;


public class ReturnToTitleScreenButton : MonoBehaviour
{
	private void Start() {
		GetComponent<Button>().onClick.AddListener(_OnClick);
	}

	private void _OnClick() {
		SceneTransitionManager.RequestSceneTransitionFade("title", null, true);
	}
}
