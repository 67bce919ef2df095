/*
 * Keeps the scrolling list of tower buttons for the current player and remembers the last clicked
 * world cell from the event bus. Start sets the static instance and subscribes, so it must run
 * before InitItemsTowerConstruction or any click. Each button publishes an EventCreateTower with
 * its tower id and the remembered cell, and the static button list is handed out through
 * GetTowerIcons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TowerSelectionGameplayPane : MonoBehaviour {

	public static TowerSelectionGameplayPane instance;
	public GameObject tower_pane_icon_prefab;

	private Subscription<EventWorldPositionClicked> sub_world_position_clicked;
	/// <summary>
	/// Starts at (999, 999) until the first click; HasTarget only reports true once IsPlaceableTile
	/// accepts the stored cell.
	/// </summary>
	private Vector2Int target_location = Vector2Int.one * 999;
	private static List<GameObject> tower_buttons = new List<GameObject>();

	public static bool HasTarget(){
		if(instance == null){
			return false;
		}
		return IsPlaceable.IsPlaceableTile(instance.target_location);
	}

    public static List<GameObject> GetTowerIcons(){
        return tower_buttons;
    }

	private void Start() {
		instance = this;
		sub_world_position_clicked = ArborEventBus.Subscribe<EventWorldPositionClicked>(_OnEventWorldPositionClicked);
	}

	private static void _OnEventWorldPositionClicked(EventWorldPositionClicked e){
		instance.target_location = e.pos;
	}

	public static void InitItemsTowerConstruction(){
		tower_buttons.Clear();

		RectTransform contents = instance.transform.Find("Scroll View").Find("Viewport").Find("Content").GetComponent<RectTransform>();
		List<int> available_towers = Character.GetCurrentPlayerTowers();

		// Destroy is deferred to the end of the frame, so removing the old buttons while iterating
		// the children is fine.
		foreach(Transform tower_gameobject in contents){
			Destroy(tower_gameobject.gameObject);
		}

		foreach(int tower_id in available_towers){
			
			Dictionary<string,string> tower_data = Tower.GetTowerData(tower_id);
			string availability_lua = tower_data["availability_lua"];

			Dictionary<string,string> tower_aesthetics = Tower.GetTowerAestheticData(tower_id);
			// Towers with no aesthetic row get no button at all, since the icon sprite comes from
			// its "standard" entry.
			if(tower_aesthetics == null){
				ArborDebug.LogWarning("[TowerSelectionGameplayPane.InitItemsTowerConstruction] Failed to locate aesthetic data for tower id ["+tower_id+"]");
				continue;
			}

			GameObject tower_tile = MonoBehaviour.Instantiate(instance.tower_pane_icon_prefab);
			tower_tile.GetComponent<CardButton>().SetData(tower_data);
			ArborDebug.Log(tower_aesthetics);
			ArborDebug.Log(tower_aesthetics.Count);
			Sprite tower_sprite = ArborConfig.GetSprite( tower_aesthetics["standard"] , "tower_aesthetics" );
			tower_tile.GetComponent<CardButton>().SetAestheticData(tower_sprite);
			tower_tile.transform.SetParent(contents, false);

			tower_tile.AddComponent<Selectable>().SetTooltip(tower_data["description"],0.5f);
			tower_buttons.Add(tower_tile);
			// The delegate captures this iteration's tower_id but reads instance.target_location
			// when clicked, so the most recent click picks the cell.
			tower_tile.GetComponent<Button>().onClick.AddListener(delegate {tc(tower_id,instance.target_location);});
		}
	}
	internal static void tc(int tid, Vector2Int pos){
		ArborEventBus.Publish(new EventCreateTower(new Vector2Int(Mathf.RoundToInt(pos.x),Mathf.RoundToInt(pos.y)),tid));
	}

	private void OnDestroy() {
		ArborEventBus.Unsubscribe(sub_world_position_clicked);
	}
}
