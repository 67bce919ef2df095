/*
 * Serializable player data: a card identified by type and grade, decks that map keys to cards, and
 * an inventory holding premium currency and one deck per key.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;


[System.Serializable]
public class CardInfo : IEquatable<CardInfo>
{
	public string card_type_id;
	public int grade;
	public int exp;

	public CardInfo(string _type_id, int _grade)
	{
		card_type_id = _type_id;
		grade = _grade;
	}

	/// <summary>
	/// Adds the id hash to grade times 7; for example, grade 3 adds 21. exp is left out, consistent
	/// with Equals.
	/// </summary>
	public override int GetHashCode()
	{
		return card_type_id.GetHashCode() + (grade.GetHashCode() * 7);
	}

	/// <summary>
	/// Cards are equal when type id and grade match. exp does not count, so cards that differ only
	/// in exp collide as set members or dictionary keys.
	/// </summary>
	public override bool Equals(object obj)
	{
		CardInfo other = obj as CardInfo;
		return card_type_id == other.card_type_id && grade == other.grade;
	}

	public bool Equals(CardInfo other)
	{
		return card_type_id == other.card_type_id && grade == other.grade;
	}
}

[System.Serializable]
public class Deck
{
	public Dictionary<string, CardInfo> deck = new Dictionary<string, CardInfo>{};
}

[System.Serializable]
public class UserInventory
{
	public int premium_currency = 0;
	public Dictionary<string, Deck> character_inventories = new Dictionary<string, Deck>{};
}
