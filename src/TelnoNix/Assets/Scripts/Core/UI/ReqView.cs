/*
 * Builds an unparented Unity UI panel that lists required cards, one row per card type and grade
 * with its count. When there is nothing to list, the panel has a single "None" row. The caller
 * must parent and place the returned view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ReqView
{
	const float width = 400f;
	const float row_height = 60f;

	public static GameObject Create(InventoryRequirementsInfo info = null)
	{
		List<string> rows = new List<string>();
		if (info != null && info.required_resources != null && info.required_resources.deck != null)
		{
			// Null cards are skipped, and cards sharing a type id and grade collapse into one row,
			// so three grade-1 cards of one type show as x3.
			foreach (var group in info.required_resources.deck.Values.Where(c => c != null).GroupBy(c => new { c.card_type_id, c.grade }))
			{
				CardType card_type = ArborCardManager.GetCardType(group.Key.card_type_id);
				string display_name = group.Key.card_type_id;
				// Falls back to the raw type id when the type is unknown or its display_name is
				// missing or blank.
				if (card_type != null && card_type.attributes.ContainsKey("display_name") && card_type.attributes["display_name"].Trim() != "")
				{
					display_name = card_type.attributes["display_name"];
				}
				rows.Add(display_name + "  (grade " + group.Key.grade + ")  x" + group.Count());
			}
		}
		if (rows.Count == 0)
		{
			rows.Add("None");
		}

		GameObject view = new GameObject("req_view", typeof(RectTransform));
		RectTransform view_rt = view.GetComponent<RectTransform>();
		// The panel is exactly as tall as its rows, so two rows give 120 units.
		view_rt.sizeDelta = new Vector2(width, rows.Count * row_height);

		for (int i = 0; i < rows.Count; i++)
		{
			RectTransform row_rt = new GameObject("requirement_" + i, typeof(RectTransform)).GetComponent<RectTransform>();
			row_rt.SetParent(view_rt, false);
			row_rt.anchorMin = new Vector2(0.5f, 1f);
			row_rt.anchorMax = new Vector2(0.5f, 1f);
			row_rt.pivot = new Vector2(0.5f, 1f);
			row_rt.sizeDelta = new Vector2(width - 20f, row_height - 8f);
			// Rows hang from the panel's top centre: row i's top sits at -(60i+4) and each row is
			// 52 tall. That leaves a 4-unit margin at each end and 8 units between rows.
			row_rt.anchoredPosition = new Vector2(0f, -i * row_height - 4f);
			row_rt.gameObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);

			RectTransform text_rt = new GameObject("Text", typeof(RectTransform)).GetComponent<RectTransform>();
			text_rt.SetParent(row_rt, false);
			text_rt.sizeDelta = row_rt.sizeDelta - new Vector2(20f, 10f);
			Text text = text_rt.gameObject.AddComponent<Text>();
			text.text = rows[i];
			text.font = ArborUIManager.GetDefaultFont();
			text.color = Color.black;
			text.alignment = TextAnchor.MiddleLeft;
			// Best fit shrinks long names to fit the row instead of overflowing.
			text.resizeTextForBestFit = true;
		}
		return view;
	}
}
