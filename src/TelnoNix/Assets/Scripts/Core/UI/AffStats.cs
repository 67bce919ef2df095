/*
 * Menu choice, offered only while a player entity exists, that opens a 400 by 300 menu showing the
 * player's stat view.
 */
using UnityEngine;

public class AffStats : Affordance
{
	public string examine_message = "";

	public override string GetDisplayName()
	{
		return "Stats";
	}

	public override bool ShouldBeAvailable()
	{
		return Unit.GetEntityForPlayer() != null;
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		// Runs straight away when it is the only choice.
		return true;
	}

	public override void OnSelected()
	{
		ArborMenuConfig config = new ArborMenuConfig();
		// The menu name adds the player's display_name datum to a fixed prefix.
		config.name = "stats_" + Unit.GetEntityForPlayer().GetDatumString("display_name");
		ArborMenuGameObjectWrapperViewInfo stats_view = new ArborMenuGameObjectWrapperViewInfo(UnitStatView.Create(Unit.GetEntityForPlayer()).GetComponent<RectTransform>());
		config.content_view = stats_view;
		config.width = 400;
		config.height = 300;
		ArborUIManager.RequestMenu(config);
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
