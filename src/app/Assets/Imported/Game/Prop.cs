/*
 * Spawns a world prop from its row in the props sheet. The parent object carries the entity data
 * and a trigger collider. A billboarded sprite child draws it, and a tooltip is added when the row
 * has a display name.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Prop
{
	static int prop_no = 0;

	// x is the grid column, y the world z, as Item.Create takes them.
	public static GameObject Create(int id, int x, int y, string data)
	{
		Dictionary<int, Dictionary<string, string>> props = ArborConfig.ParseLargeDatabase("props", 20, 200);
		if (!props.ContainsKey(id))
		{
			ArborDebug.LogError("[Prop.Create] No prop with id [" + id + "] in sheet [props]");
			return null;
		}
		// Copying the row keeps the per-instance "data" key out of the dictionary that
		// ParseLargeDatabase returned.
		Dictionary<string, string> row = new Dictionary<string, string>(props[id]);
		row["data"] = data ?? "";

		// The static counter keeps names unique within a run: prop_0, prop_1, and so on.
		GameObject g = new GameObject("prop_" + prop_no++);
		g.transform.position = new Vector3(x, 0.4f, y);
		g.transform.SetParent(TDUtilities.GetGameplayContainerTransform());
		g.AddComponent<IsProp>();
		g.AddComponent<HasData>().SetEntity(EntityInfo.Create(g.name, row));

		GameObject visuals = new GameObject("visuals");
		visuals.transform.SetParent(g.transform, false);
		SpriteRenderer sr = visuals.AddComponent<SpriteRenderer>();
		if (row.ContainsKey("image_url") && row["image_url"] != "")
		{
			sr.sprite = ArborConfig.GetSprite(row["image_url"], "props");
		}
		visuals.AddComponent<ShouldBillboard>();

		// A trigger collider registers overlaps without physically blocking other colliders.
		g.AddComponent<BoxCollider>().isTrigger = true;
		string display_name = row.ContainsKey("display_name") ? row["display_name"] : "";
		// Props with no display name get no Selectable and so no tooltip.
		if (display_name != "")
		{
			g.AddComponent<Selectable>().SetTooltip(display_name, 0.5f).SetAnchoredToWorld(true);
		}
		return g;
	}
}
