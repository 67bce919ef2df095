/*
 * Menu choice on a stage-select node that makes it the selected node and then saves the map.
 */
using UnityEngine;

public class AffMapNodeTravel : Affordance
{
	public override string GetDisplayName()
	{
		return "Travel Here";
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
		// -1 means nothing is selected yet, so the previous id keeps its old value.
		if (StageNodeView.selected_stage_node_info_id != -1)
		{
			StageNodeView.previous_stage_node_info_id = StageNodeView.selected_stage_node_info_id;
		}
		StageNodeView.selected_stage_node_info_id = GetComponent<StageNodeView>().info.stage_node_id;
		StageSelectController2.PersistMap();
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
