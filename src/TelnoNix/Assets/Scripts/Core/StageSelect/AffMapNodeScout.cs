/*
 * Menu choice on a stage-select node that marks the node's stage info as cleared; it runs directly
 * when it is the only choice.
 */
using UnityEngine;

public class AffMapNodeScout : Affordance
{
	public override string GetDisplayName()
	{
		return "Scout Here";
	}

	public override bool ShouldBeAvailable()
	{
		return true;
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		return true;
	}

	public override void OnSelected()
	{
		GetComponent<StageNodeView>().info.cleared = true;
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
