/*
 * Opens target_url with Application.OpenURL when the required BouncyButton raises
 * OnClickDownAction. Clicks are gated by a static list of condition delegates shared by all URL
 * buttons, which is separate from the scene-button list.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BouncyButton))]
public class BouncyButtonClickToUrl : MonoBehaviour
{
	public string target_url = "www.gamestudio.example";
	private static List<DelegateBoolNoParam> _global_conditions = new List<DelegateBoolNoParam>();

	void OnEnable()
	{
		// Paired with the removal in OnDisable, so a disabled button keeps no handler.
		GetComponent<BouncyButton>().OnClickDownAction += _OnClick;
	}

	void OnDisable()
	{
		GetComponent<BouncyButton>().OnClickDownAction -= _OnClick;
	}

	
	public static void RegisterGlobalCondition(DelegateBoolNoParam cond)
	{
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

	private bool MayClick()
	{
		foreach (DelegateBoolNoParam cond in _global_conditions)
		{
			// A null entry is skipped, and the first false stops the loop and blocks the click.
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
			Application.OpenURL(target_url);
		}
	}
}
