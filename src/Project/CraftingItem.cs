using System.Collections.Generic;
using UnityEngine;

public static class CraftingItem
{
	// Drops one random crafting part at (x, world z); null when the items sheet has none.
	public static GameObject SpawnCraftingItem(int x, int z)
	{
		List<int> part_ids = new List<int>();
		foreach (KeyValuePair<int, Dictionary<string, string>> item in ArborConfig.ParseLargeDatabase("items", 702, 900))
		{
			if (item.Value.ContainsKey("tags") && TDUtilities.ProcessTagsBlob(item.Value["tags"]).ContainsKey("crafting"))
			{
				part_ids.Add(item.Key);
			}
		}
		if (part_ids.Count == 0)
		{
			return null;
		}
		return Item.Create(part_ids[Random.Range(0, part_ids.Count)], x, z, 1);
	}
}
