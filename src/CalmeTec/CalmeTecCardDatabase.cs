/*
 * Serializable card-type definitions keyed by id, each with tags and string attributes.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class CardTypeManifest
{
	public Dictionary<string, CardType> card_types = new Dictionary<string, CardType>{};
}

[System.Serializable]
public class CardType
{
	public string id = "???";
	public List<string> tags = new List<string>{};
	public Dictionary<string, string> attributes = new Dictionary<string, string>{};

	/// <summary>
	/// Null arguments keep the field defaults. The tag set is copied into a new list, but the
	/// attribute dictionary is kept as the caller's own instance, so later edits to it show
	/// through.
	/// </summary>
	public CardType(string _id, HashSet<string> _tags, Dictionary<string, string> _attributes)
	{
		if(_id != null)
		{
			id = _id;
		}

		if(_tags != null)
		{
			tags = _tags.ToList();
		}

		if(_attributes != null)
		{
			attributes = _attributes;
		}
	}
}
