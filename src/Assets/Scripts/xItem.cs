/*
 * Keeps a lazily loaded item database and item inventories stored as JSON on entities. Every
 * database accessor first calls Initialize, which parses the item and item-aesthetic tables once
 * into two static dictionaries keyed by item id. Inventory helpers read an entity's "inventory"
 * datum, deserialize it with JsonUtility into an InventorySerializer, apply or query a change, and
 * write any change back as JSON on each call. Create spawns an item prefab in the world, giving it
 * entity data, a unique name, collection rules and a sprite looked up from the aesthetic table.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using System.Globalization;

// MASTER ITEM CLASS =============================================================

public class Item {

	// CONFIGURATION VARIABLES ===================================================
	private static Dictionary<int, Dictionary<string,string>> _item_data = new Dictionary<int, Dictionary<string,string>>();
	private static Dictionary<int, Dictionary<string,string>> _item_aesthetic_data = new Dictionary<int, Dictionary<string,string>>();
	private static bool initialized = false;
	private static int item_no = 0;

	[System.Serializable]
	public class InventoryItemSerializer {
		public int item_id;
		public int quantity;
		public string map_parameters;
		public InventoryItemSerializer( int id, int q, string parames ) {
			item_id = id;
			quantity = q;
			map_parameters = parames;
		}
	}

	[System.Serializable]
	public class InventorySerializer {
		public List<InventoryItemSerializer> items = new List<InventoryItemSerializer>();
		/// <summary>
		/// Adds q to every slot with this id and drops any slot that falls to zero or below;
		/// removals are gathered first because removing from a List inside its own foreach throws.
		/// Example: slot (5, 3) with AddItem(5, -3, "") reaches 0 and is removed, while AddItem(9,
		/// -2, "") with no slot for 9 adds nothing.
		/// </summary>
		public void AddItem( int id, int q, string p ) {
			HashSet<InventoryItemSerializer> to_delete = new HashSet<InventoryItemSerializer>();
			bool added_new_to_existing = false;
			foreach( InventoryItemSerializer i in items ) {
				if( i.item_id == id ) {
					i.quantity += q;
					added_new_to_existing = true;
					if( i.quantity <= 0 ) {
						to_delete.Add( i );
					}
				}
			}
			if( !added_new_to_existing ) {
				if( q > 0 ) { // Dont add new negative quantity slots
					items.Add( new InventoryItemSerializer( id, q, p ));
				}
			}
			foreach(InventoryItemSerializer i in to_delete) {
				items.Remove(i);
			}
		}
		/// <summary>
		/// Returns the quantity of the first slot with this id, or 0 if none.
		/// </summary>
		public int GetItemCount(int id) {
			foreach(InventoryItemSerializer item in items) {
				if(item.item_id == id) {
					return item.quantity;
				}
			}
			return 0;
		}
	}

	public static bool DoesItemExist( int item_id ) {
		Initialize();
		return _item_data.ContainsKey(item_id);
	}

	/// <summary>
	/// An id missing from the table throws from the dictionary indexer; DoesItemExist can be
	/// checked first.
	/// </summary>
	public static Dictionary<string,string> GetData( int item_id ) {
		Initialize();
		return _item_data[item_id];
	}

	public static Dictionary<string,string> GetAestheticData( int item_id ) {
		Initialize();
		// Unlike GetData, a missing id is logged and an empty dictionary is returned.
		if( !_item_aesthetic_data.ContainsKey( item_id )) {
			ArborDebug.LogError( "[Item.GetAestheticData] item_id not present in item aesthetic database [" + item_id + "]");
			return new Dictionary<string, string>();
		}
		return _item_aesthetic_data[item_id];
	}

	public static void ChangeItemInInventory( EntityInfo unit_data, int item_id, int change_quantity ) {
		if(unit_data == null) {
			return;
		}
		// Each call is a full read-modify-write of the JSON datum, and a null deserialization
		// result is treated as an empty inventory.
		InventorySerializer inv = JsonUtility.FromJson<InventorySerializer>(unit_data.GetDatumString("inventory"));
		if(inv == null) {
			inv = new InventorySerializer();
		}
		inv.AddItem(item_id, change_quantity, "");
		string json = JsonUtility.ToJson(inv);
		unit_data.SetDatum("inventory", json);
	}

	public static void ClearInventory( HasData unit_data ) {
		unit_data.SetDatum("inventory", "{}");
	}

	public static int GetItemCount( EntityInfo unit_data, int item_id ) {
		if(unit_data == null || !unit_data.HasDatum("inventory")) {
			return 0;
		}
		InventorySerializer inv = JsonUtility.FromJson<InventorySerializer>(unit_data.GetDatumString("inventory"));
		if(inv == null) {
			inv = new InventorySerializer();
		}
		return inv.GetItemCount(item_id);
	}

	// convenience value to just "get count from player"
	public static int GetItemCount(int item_id) {
		return GetItemCount( Unit.GetEntityForPlayer(), item_id );
	}

	// convenience value to just "get count from player"
	public static int GetPlayerCurrency() {
		EntityInfo player = Unit.GetEntityForPlayer();
		if(player == null) {
			return 0;
		}
		return GetItemCount(player, 7);
	}

	// returns true if inventory has no items, false otherwise
	public static bool IsInventoryEmpty( EntityInfo unit_data ) {
		if(!unit_data.HasDatum("inventory")) {
			return true;
		}
		InventorySerializer inv = JsonUtility.FromJson<InventorySerializer>(unit_data.GetDatumString("inventory"));
		if(inv == null) {
			inv = new InventorySerializer();
		}
		return inv.items.Count <= 0;
	}

	/// <summary>
	/// Runs once per process, guarded by the static flag; both tables are loaded together so they
	/// stay in step.
	/// </summary>
	private static void Initialize() {
		if( initialized == true ) {
			return;
		}
		_item_data = ArborConfig.ParseLargeDatabase("items",702,900);
		_item_aesthetic_data = ArborConfig.ParseLargeDatabase("item_aesthetics",702,900);
		initialized = true;
	}

	public static GameObject Create(int item_id, int x, int y, int quantity = 1, string data = "") {
		Initialize();

		// Visible geometry
		GameObject newObject = GameObject.Instantiate<GameObject>(PrefabBank.GetPrefab("item"));
		// Grid x maps to world x and grid y to world z, with the item raised 0.4 on the vertical
		// axis.
		newObject.transform.position = new Vector3 (x, 0.4f, y);
		newObject.transform.SetParent (TDUtilities.GetGameplayContainerTransform());

		// HasData
		string name = "item_" + item_no;
		item_no++;
		// Here, and at the aesthetic lookup below, an unknown item_id throws from the dictionary
		// indexer.
		newObject.GetComponent<HasData>().SetEntity(EntityInfo.Create(name, _item_data[item_id]));

		// Unity naming
		newObject.name = name;

		// Set the quantity.
		newObject.GetComponent<IsItem>().SetQuantity(quantity);

		// Set collection policies
		newObject.GetComponent<IsItem>().SetDontCollectTeamMask("enemy");
		newObject.GetComponent<IsItem>().SetAllowedCollectorGameObjectNames("player");

		// Set the aesthetic
		Sprite new_sprite = ArborConfig.GetSprite(_item_aesthetic_data[item_id]["standard"], "item_aesthetics");
		SpriteRenderer spr = newObject.transform.Find("visuals").Find("object").GetComponent<SpriteRenderer>();
		spr.sprite = new_sprite;

		return newObject;
	}

	/// <summary>
	/// Parses each item's tags blob on every call. With value null an item matches if the tag
	/// exists; otherwise the tag's value must equal value exactly. Item ids are returned as
	/// strings.
	/// </summary>
	public static List<string> Query( string tag, string value = null ) {
		Initialize();
		List<string> res = new List<string>();

		foreach( int key in _item_data.Keys ) {
			Dictionary<string,string> item = TDUtilities.ProcessTagsBlob(_item_data[key]["tags"]);
			if( value != null ) {
				// looking for existence of tag with value equal to assigned value.
				if( item.ContainsKey( tag ) ) {
					if( item[tag] == value ) {
						res.Add( key.ToString() );
					}
				}
			} else {
				// Looking for existence of a tag.
				if( item.ContainsKey( tag ) ) {
					res.Add( key.ToString() );
				}
			}
		}
		return res;
	}

	public static string GetTagDatum( string item_id, string tag_datum ) {
		Initialize();
		// Int32.Parse with the invariant culture throws on a non-numeric id; a numeric but unknown
		// id is logged and yields "".
		if(!_item_data.ContainsKey(Int32.Parse(item_id,CultureInfo.InvariantCulture))) {
			ArborDebug.LogError("[Item.GetTagDatum] Failed to find item with id [" + item_id + "]");
			return "";
		}
		Dictionary<string,string> item = TDUtilities.ProcessTagsBlob(_item_data[Int32.Parse(item_id,CultureInfo.InvariantCulture)]["tags"]);
		if( item.ContainsKey( tag_datum ) ) {
			return item[tag_datum];
		} else {
			ArborDebug.LogError("[Item.GetTagDatum] Item [" + item_id + "] does not have tag datum [" + tag_datum + "]");
			return "";
		}
	}
}
