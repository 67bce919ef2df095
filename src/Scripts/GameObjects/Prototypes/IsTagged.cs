using System.Collections.Generic;
using UnityEngine;

//provides a generic key-value inspection interface for game objects
//Optimized for Bash objects, but can be used anywhere. Does not use ::tag unfortunately because 
//that system doesn't play nice with bash at all.
public class IsTagged : MonoBehaviour {

	//begin static
	private static uint _num_tags_issued = 0;
	//contains every object tagged
	private static HashSet<IsTagged> _tagged = new HashSet<IsTagged>();
	//contains a mapping from positions to data
	private static Dictionary<int, Dictionary<int, IsTagged> > _position_to_tagged = new Dictionary<int, Dictionary<int, IsTagged> >();
	
	
	
	//i don't think you need to pay attention to multiple tags at once. this could be changed if need be.
	public static List<IsTagged> GetTagged(string key, string value) {
		List<IsTagged> res = new List<IsTagged>();
		//some objects may be destroyed. don't start working with them
		HashSet<IsTagged> to_discard = new HashSet<IsTagged>();
		foreach (IsTagged tagged in _tagged) {
			if (tagged == null) {
				to_discard.Add(tagged);
			}
			if (!tagged._key_value_data.ContainsKey(key)) {
				continue;
			}
			if (tagged._key_value_data[key] != value) {
				continue;
			}
			res.Add(tagged);
		}

		foreach (var d in to_discard) {
			_tagged.Remove(d);
		}

		return res;
	}
	
	//end static
	
	//add data with format: tag1=value1?tag2=value2?tag3?tag4?tag5
	//if a value is not present for a key in the string, its value gets set to 1
	public void SetData(string s) {
		//strip spaces
		string lower_s = s.Trim().ToLowerInvariant();
		
		foreach (string pair in lower_s.Split('?')) {
			//assume no value
			string key_as_string = "";
			string value_as_string = "";
			string[] key_val_pair = pair.Split('=');
			if (key_val_pair.Length == 0)
				continue;
			if (key_val_pair.Length > 3 || key_val_pair.Length == 1) {
				key_as_string = key_val_pair[0];
				value_as_string = "1";
			}
			else {
				key_as_string = key_val_pair[0];
				value_as_string = key_val_pair[1];
			}
			_key_value_data[key_as_string] = value_as_string;
		}
		Vector2Int position = GetPosition();
		_key_value_data["x"] = position.x.ToString();
		_key_value_data["y"] = position.y.ToString();
		_key_value_data["id"] = (_num_tags_issued++).ToString();

		ArborDebug.Log("Created tag with id " + _key_value_data["id"]);
		
		if (Application.isEditor) {
			_InitDebugDataView();
		}
	}

	private void _InitDebugDataView() {
		debug_data_view.Clear();
		foreach (string key in _key_value_data.Keys) {
			debug_data_view.Add(new TaggedDebuggingStruct(key, _key_value_data[key]));
		}
	}

	//some basic getters
	public string GetDatum(string key) {
		if (!_key_value_data.ContainsKey(key)) {
			return null;
		}
		return _key_value_data[key];
	}
	
	private Vector2Int GetPosition() {
		return new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.y));
	}
	
	//loads up position -> this mapping if that mapping doesn't exist
	//allows efficient searching of tagged objects
	void Awake() {
		_tagged.Add(this);
		

		Vector2Int p = GetPosition();
		if (!_position_to_tagged.ContainsKey(p.x)) {
			_position_to_tagged.Add(p.x, new Dictionary<int, IsTagged>());
		}
		_position_to_tagged[p.x][p.y] = this;
	}
	
	void OnDestroy() {
		//this is actually a more complicated problem because of how markers (archive, refresh, etc) 
		//are handled.
		_tagged.Remove(this);
		Vector2Int pos = GetPosition();
		_position_to_tagged[pos.x][pos.y] = null;
	}

	Dictionary<string, string> _key_value_data = new Dictionary<string, string>();
	//hack until the Unity debugger properly supports dictionaries
	public List<TaggedDebuggingStruct> debug_data_view = new List<TaggedDebuggingStruct>();
}

[System.Serializable]
public class TaggedDebuggingStruct {
	public string key;
	public string value;

	public TaggedDebuggingStruct(string _key, string _value) {
		key = _key;
		value = _value;
	}
}
