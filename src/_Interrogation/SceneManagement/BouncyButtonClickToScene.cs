/*
 * Requests a fading scene change to scene_name when the sibling BouncyButton raises
 * OnClickDownAction. A click only goes through if no condition in a static list returns false, and
 * that list is shared by every instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class BouncyButtonClickToScene : MonoBehaviour
{
	public string scene_name;
	private static List<DelegateBoolNoParam> _global_conditions = new List<DelegateBoolNoParam>();

	public static void RegisterGlobalCondition(DelegateBoolNoParam cond)
	{
		// Duplicates are ignored, so a delegate is stored once and one Unregister call removes it
		// fully.
		if (!_global_conditions.Contains(cond))
		{
			_global_conditions.Add(cond);
		}
	}

	public static void UnregisterGlobalCondition(DelegateBoolNoParam cond)
	{
		if (_global_conditions.Contains(cond))
		{
			_global_conditions.Remove(cond);
		}
	}


	void OnEnable()
	{
		GetComponent<BouncyButton>().OnClickDownAction += _OnClick;
	}

	void OnDisable()
	{
		GetComponent<BouncyButton>().OnClickDownAction -= _OnClick;
	}

	private bool MayClick()
	{
		foreach (DelegateBoolNoParam cond in _global_conditions)
		{
			// Null entries are skipped, and a single false vetoes the click.
			if (cond != null && cond() == false)
			{
				return false;
			}
		}
		return true;
	}


	private void _OnClick()
	{
		if (MayClick())
		{
			SceneTransitionManager.RequestSceneTransitionFade(scene_name);
		}
	}
}
