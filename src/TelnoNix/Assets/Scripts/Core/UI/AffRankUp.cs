/*
 * Menu choice that opens a 400 by 600 rank-up menu for the entity on this object, listing a
 * materials header with a requirements view, a stats header with that entity's stat view, and a
 * confirm entry. Confirming publishes an EventRankUpIntention holding the entity's key on the
 * event bus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AffRankUp : Affordance
{
	public string examine_message = "";

	public override string GetDisplayName()
	{
		return "Rank Up";
	}

	public override bool ShouldBeAvailable()
	{
		return true;
	}

	public override bool ShouldExecuteWithoutMenuIfOnlyAffordance()
	{
		return false;
	}

	public override void OnSelected()
	{
		ArborMenuConfig config = new ArborMenuConfig();
		config.name = "Rank Up!";

		List<ArborMenuViewInfo> vl = new List<ArborMenuViewInfo>();

		ArborMenuSimpleStringViewInfo label_req_materials = new ArborMenuSimpleStringViewInfo("Required Material");
		label_req_materials.desired_dims = new Vector2(0, 60);
		vl.Add(label_req_materials);
		ArborMenuGameObjectWrapperViewInfo vwi1 = new ArborMenuGameObjectWrapperViewInfo(ReqView.Create(new InventoryRequirementsInfo() { required_resources = new Deck() }).GetComponent<RectTransform>());
		vl.Add(vwi1);

		//Stats
		ArborMenuSimpleStringViewInfo stats_view = new ArborMenuSimpleStringViewInfo("Stats");
		stats_view.desired_dims = new Vector2(0, 60);
		vl.Add(stats_view);

		// Needs a HasData component on this object; the entity read here is the one the confirm
		// delegate later names.
		HasData data = transform.GetComponent<HasData>();
		EntityInfo info = data.GetEntity();
		ArborMenuGameObjectWrapperViewInfo vwi3 = new ArborMenuGameObjectWrapperViewInfo(UnitStatView.Create(info).GetComponent<RectTransform>());
		vl.Add(vwi3);

		//Accept
		ArborMenuSimpleStringViewInfo confirm = new ArborMenuSimpleStringViewInfo("Confirm Rank Up!", delegate ()
		{
			Debug.Log("rank up pls");
			// Only the entity key goes on the bus.
			ArborEventBus.Publish(new EventRankUpIntention(info.GetEntityKey()));
		});
		confirm.desired_dims = new Vector2(0, 60);
		vl.Add(confirm);

		ArborVerticalListViewInfo vert_list = new ArborVerticalListViewInfo(vl);

		config.content_view = vert_list;
		// Naming the stack after this object's name gives each object its own rank-up menu stack.
		config.stack_name = "rankup_" + this.gameObject.name;
		config.height = 600.0f;
		config.width = 400.0f;
		ArborUIManager.RequestMenu(config);
	}

	public override bool ShouldCloseAfterSelected()
	{
		return true;
	}
}
/// <summary>
/// Event published when rank-up is confirmed, naming the entity only by its key.
/// </summary>
public class EventRankUpIntention
{
	public string entity_key;
	public EventRankUpIntention(string _entity_key)
	{
		entity_key = _entity_key;
	}
}
