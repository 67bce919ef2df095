/*
 * Menu choice that opens character selection, passing true, and is offered in any scene other than
 * cutscene and gameplay; it is never run without the menu.
 */
using UnityEngine;

public class AffRequestCharacterSelect : Affordance
{
	public override string GetDisplayName()
	{
		return "Change Character";
	}

	public override bool ShouldBeAvailable()
	{
		string scene = SceneTransitionManager.GetCurrentSceneName();
		return scene != "cutscene" && scene != "gameplay";
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		return false;
	}

	public override void OnSelected()
	{
		SystemCharacterSelect.RequestCharacterSelect(true);
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
