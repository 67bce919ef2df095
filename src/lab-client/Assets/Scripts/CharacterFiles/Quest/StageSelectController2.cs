/*
 * Builds, saves and runs the stage map for the selected character on the stage-select scene. One
 * persistent controller rebuilds the map each time that scene loads with an empty
 * StageNodeInfo.id_to_info. It either restores the saved ChapterMapInfo or grows a random node
 * graph (DoLoop, then CreateLoops) and saves it, then spawns node views and plays a camera intro.
 * Reaching an uncleared node with a stage opens an Explore menu. DoStage runs that stage, records
 * the result and either visits the base or wipes the run after a game over.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// JSON snapshot kept in player prefs: the node registry keyed by node id, the boss node id (-1
/// until set) and the node ids the map unit stands on now and stood on before.
/// </summary>
[Serializable]
public class ChapterMapInfo
{
	public Dictionary<int,StageNodeInfo>node_data = new Dictionary<int, StageNodeInfo>();
	public int boss_node_id=-1;
	public int player_map_unit_position;
	public int player_map_unit_previous_position;
}

public class StageSelectController2:MonoBehaviour
{
	/// <summary>
	/// Nodes of the current map: DoLoop fills it, ConstructViews spawns a view per entry and
	/// IsNodePositionAcceptable tests new positions against it; ConstructMap replaces the set
	/// rather than clearing it.
	/// </summary>
	static HashSet<StageNodeInfo>existing_nodes = new HashSet<StageNodeInfo>();
	static public StageNodeInfo first_node=null;
	static public StageNodeInfo boss_node = null;
	static StageSelectController2 instance;
	public GameObject stage_node_prefab;
	Subscription<EventMapUnitArrivedAtNode> sub_map_unit_reached_node;

	/// <summary>
	/// A second copy destroys itself; the survivor persists across scene loads and alone holds the
	/// event subscriptions and the sceneLoaded hook.
	/// </summary>
	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;

		ArborGameObject.DontDestroyOnLoad(gameObject);
		sub_map_unit_reached_node = ArborEventBus.Subscribe<EventMapUnitArrivedAtNode>(_OnEventMapUnitArrivedAtNode);
		ArborEventBus.Subscribe<EventCharacterWasSelected>(_OnEventCharacterWasSelected);
		ArborEventBus.Subscribe<EventBackButtonIntent>(_OnEventBackButtonIntent);
		SceneManager.sceneLoaded += _OnSceneLoaded;
	}

	/// <summary>
	/// With the registry empty, the next stage-select load calls ConstructMap, which reads the map
	/// saved under the newly selected character's id.
	/// </summary>
	void _OnEventCharacterWasSelected(EventCharacterWasSelected e)
	{
		StageNodeInfo.id_to_info.Clear();
	}

	/// <summary>
	/// Acts only on stage select while no dialogue runs, so back presses during a base visit are
	/// left to SystemBase. StopAllCoroutines also halts the camera intro and any DoStage this
	/// component is running.
	/// </summary>
	void _OnEventBackButtonIntent(EventBackButtonIntent e)
	{
		if (SceneTransitionManager.GetCurrentSceneName() == "lab_stageselect" && !CharacterStatusCanvas.IsRunningDialogue())
		{
			StopAllCoroutines();
			ArborEventBus.Publish(new EventBackButtonClickedStageSelect());
		}
					
	}

	void OnDestroy()
	{
		ArborEventBus.Unsubscribe(sub_map_unit_reached_node);
	}

	void Update()
	{
		
	}

	/// <summary>
	/// Empties the registry, marks both map-unit ids unset (-1) and destroys the spawned views;
	/// existing_nodes stays filled until ConstructMap replaces it.
	/// </summary>
	void ResetMap()
	{
		StageNodeInfo.id_to_info.Clear();
		StageNodeView.selected_stage_node_info_id = -1;
		StageNodeView.previous_stage_node_info_id = -1;
		foreach (StageNodeInfo info in existing_nodes)
		{
			if(info!=null) 
				if(info.view!=null)
					Destroy(info.view.gameObject);
		}
		first_node=null;
		boss_node = null;
	}

	/// <summary>
	/// Without a save under this character's key, a 15-node critical path with side branches is
	/// grown from the origin, extra edges are added from branch ends, and the result is saved; with
	/// a save, the registry and map-unit ids come straight from JSON.
	/// </summary>
	void ConstructMap()
	{
		ResetMap();
		int num_nodes = 15;
		existing_nodes = new HashSet<StageNodeInfo>();
		Vector3 starting_offset = Vector3.zero;
		Vector3 starting_momentum = (new Vector3(UnityEngine.Random.onUnitSphere.x, UnityEngine.Random.onUnitSphere.y, 0)).normalized * 3;

		string persisted_nodes_key = "__episode_map__" + Character.GetSelectedCharacterID() + "_A";

		if (!ArborPlayerPrefs.HasKey(persisted_nodes_key))
		{
			DoLoop(null, "critical", starting_momentum, num_nodes, 0);
			CreateLoops(first_node);
			PersistMap();
		}
		else
		{
			ChapterMapInfo chapter_info = JsonConvert.DeserializeObject<ChapterMapInfo>(ArborPlayerPrefs.GetJsonObject(persisted_nodes_key).ToString());

			StageNodeInfo.id_to_info = chapter_info.node_data;
			StageNodeView.selected_stage_node_info_id = chapter_info.player_map_unit_position;
			StageNodeView.previous_stage_node_info_id = chapter_info.player_map_unit_previous_position;
			
			List<int> sorted_keys = new List<int>(StageNodeInfo.id_to_info.Keys);
			sorted_keys.Sort();
			// Keys are sorted because dictionary order is not guaranteed; the lowest id is taken
			// as the start node, and a saved map with no nodes throws here.
			first_node = StageNodeInfo.id_to_info[sorted_keys[0]];
			boss_node = StageNodeInfo.id_to_info[chapter_info.boss_node_id];

			foreach (int key in StageNodeInfo.id_to_info.Keys)
			{
				existing_nodes.Add(StageNodeInfo.id_to_info[key]);
			}
		}
	}

	/// <summary>
	/// boss_node must already be set, since its id is read unguarded. An unset current position
	/// (-1) is written as 0, while the previous position is written as is.
	/// </summary>
	static public void PersistMap()
	{
		string persisted_nodes_key = "__episode_map__" + Character.GetSelectedCharacterID() + "_A";
		ChapterMapInfo chapter_info = new ChapterMapInfo();
		chapter_info.node_data = StageNodeInfo.id_to_info;
		chapter_info.boss_node_id = boss_node.stage_node_id;
		chapter_info.player_map_unit_previous_position = StageNodeView.previous_stage_node_info_id;
		if (StageNodeView.selected_stage_node_info_id != -1)
		{
			chapter_info.player_map_unit_position = StageNodeView.selected_stage_node_info_id;
		}
		else
		{
			chapter_info.player_map_unit_position = 0;
		}

		string json = JsonConvert.SerializeObject(chapter_info);
		ArborPlayerPrefs.SetJsonObject(persisted_nodes_key, JObject.Parse(json));
		
	}

	public AnimationCurve camera_intro_ease;
	/// <summary>
	/// Eases the desired zoom along camera_intro_ease, with progress equal to elapsed time over
	/// duration; with duration 1, at 0.25 s the curve is read at 0.25. The last pass may read
	/// progress above 1, so the final line snaps to the exact target.
	/// </summary>
	IEnumerator LerpCameraToZoom (float desired_zoom_level, float duration_sec)
	{
		HasDesiredZoom zoom = Camera.main.GetComponent<HasDesiredZoom>();
		float initial_zoom_level = zoom.GetDesiredZoom();
		float initial_time = Time.time;
		float progress = (Time.time - initial_time) / duration_sec;
		while (progress < 1)
		{
			progress = (Time.time - initial_time) / duration_sec;
			zoom.SetDesiredZoom(Mathf.Lerp(initial_zoom_level, desired_zoom_level, camera_intro_ease.Evaluate(progress)));
			yield return null;
		}
		zoom.SetDesiredZoom(desired_zoom_level);
	}

	/// <summary>
	/// Same timing as LerpCameraToZoom, but LerpUnclamped lets curve values outside 0..1 overshoot
	/// the path before the final snap.
	/// </summary>
	IEnumerator LerpTransformToPosition (Transform t, Vector3 initial_pos, Vector3 desired_pos, float duration_sec)
	{
		float initial_time = Time.time;
		float progress = (Time.time - initial_time) / duration_sec;
		while (progress < 1)
		{
			progress = (Time.time - initial_time) / duration_sec;
			t.position = Vector3.LerpUnclamped(initial_pos, desired_pos, camera_intro_ease.Evaluate(progress));
			yield return null;
		}
		t.position = desired_pos;
	}

	Coroutine build_map_coroutine;
	/// <summary>
	/// Reacts only to stage select and stops any earlier build first, so two intros never run at
	/// once on this component.
	/// </summary>
	void _OnSceneLoaded (Scene scene, LoadSceneMode a)
	{
		if (scene.name != "lab_stageselect")
		{
			return;
		}
		if (build_map_coroutine != null)
		{
			StopCoroutine(build_map_coroutine);
		}
		build_map_coroutine = StartCoroutine(_DoOnSceneLoaded());
	}
	IEnumerator _DoOnSceneLoaded()
	{
		StageNodeInfo.accessibility_from_start_cache.Clear();

		if (SceneTransitionManager.GetCurrentSceneName() != "lab_stageselect")
		{
			yield break;
		}
		Debug.Log("erase episode data views? " + StageNodeInfo.id_to_info.Count);

		// The registry is empty on the first entry, after a character change or after a game-over
		// reset; otherwise the map already in memory is reused.
		if (StageNodeInfo.id_to_info.Count <= 0)
		{
			ConstructMap();
		}

		GameObject boss_map_unit = GameObject.Find("boss_map_unit");
		Vector3 boss_position = new Vector3(boss_node.map_x_pos, boss_node.map_y_pos, 0);
		boss_map_unit.transform.position = boss_position;
		boss_map_unit.GetComponent<HasDesiredPosition>().SetDesiredPosition(boss_position);
		string boss_unit_id = Character.GetCharacterMetadatum("boss_unit_id", Character.GetSelectedCharacterID());
		// A missing or empty boss_unit_id falls back to unit 12; the value is parsed with the
		// invariant culture, and non-numeric text would throw.
		if (boss_unit_id == null || boss_unit_id == "")
		{
			ArborDebug.LogError("[StageSelectController2._DoOnSceneLoaded] Failed to find boss_unit_id metadatum for character id [" + Character.GetSelectedCharacterID() + "]. Spawning default boss unit 12.");
			boss_unit_id = "12";
		}
		boss_map_unit.GetComponent<MapUnit>().SetUnitID(int.Parse(boss_unit_id, CultureInfo.InvariantCulture));
		ConstructViews();
		// Following stays off while the camera is placed 10 back and 1.5 above the boss view and
		// zooms from 2.5 to 4.5 over 1 s; it is turned back on after the pan.
		Camera.main.GetComponent<LerpToDesiredPosition>().enabled = false;
		Camera.main.transform.position = boss_node.view.transform.position + Vector3.back * 10 + Vector3.up * 1.5f;
		Camera.main.orthographicSize = 2.5f;
		yield return StartCoroutine(LerpCameraToZoom(4.5f, 1));
		while (CharacterStatusCanvas.IsRunningDialogue())
		{
			yield return null;
		}

		List<string> quips = new List<string>(){"Bring it!", "Muhahaha!", "Don't you dare...", "Whatever...", "Good luck :P", "How sad...", "Wah waaah", "Embarassing."};
		DebugMiniText.Create(boss_map_unit.transform.position + Vector3.up * 2.25f, quips[UnityEngine.Random.Range(0, quips.Count)], Color.white, Color.white, 1.5f, 80);
		yield return new WaitForSeconds(1);
		// The zoom-out to 6.5 runs alongside the 1.5 s pan to the map unit; only the pan is
		// awaited.
		StartCoroutine(LerpCameraToZoom(6.5f, 1.5f));
		yield return StartCoroutine(LerpTransformToPosition(Camera.main.transform,
							Camera.main.transform.position,
							GameObject.Find("map_unit").transform.position + (Vector3.back * 10),
							1.5f));
		if(Camera.main == null || Camera.main.GetComponent<LerpToDesiredPosition>() == null) {
			yield break;
		}
		Camera.main.GetComponent<LerpToDesiredPosition>().enabled = true;
		Camera.main.GetComponent<HasDesiredPosition>().SetDesiredPosition(GameObject.Find("map_unit").transform.position + (Vector3.back * 10));
		yield return new WaitForSeconds(1);
		// Reached only if the camera and its follow component still exist after the pan.
		first_node.cleared = true;
		if(Camera.main != null && Camera.main.GetComponent<LerpToDesiredPosition>() != null) {
			Camera.main.GetComponent<LerpToDesiredPosition>().enabled = true;
		}
	}

	/// <summary>
	/// One prefab per node, bound through StageNodeView.Init. Unset map-unit ids default to the
	/// start node, as does a selected id missing from the registry; any other selection moves
	/// map_unit onto that node's view.
	/// </summary>
	void ConstructViews()
	{
		foreach (StageNodeInfo info in existing_nodes)
		{
			GameObject node_view = Instantiate(stage_node_prefab);
			node_view.GetComponent<StageNodeView>().Init(info);
			node_view.GetComponent<Selectable>().time_to_tooltip_sec = 0.1f;
		}

		if(StageNodeView.selected_stage_node_info_id == -1)
		{
			StageNodeView.selected_stage_node_info_id = first_node.stage_node_id;
		}
		if(StageNodeView.previous_stage_node_info_id == -1)
		{
			StageNodeView.previous_stage_node_info_id = first_node.stage_node_id;
		}

		if(StageNodeView.selected_stage_node_info_id != first_node.stage_node_id)
		{
			if(!StageNodeInfo.id_to_info.ContainsKey(StageNodeView.selected_stage_node_info_id))
			{
				StageNodeView.selected_stage_node_info_id = first_node.stage_node_id;
			}

			GameObject.Find("map_unit").transform.position = StageNodeInfo.id_to_info[StageNodeView.selected_stage_node_info_id].view.transform.position;
		}

	}
	
	/// <summary>
	/// Places one node after previous_node and recurses with one fewer remaining. When the count
	/// runs out on the critical branch, the last node placed becomes an uncleared boss, so with 15
	/// nodes the boss is the fifteenth critical node. The 1000-node cap forces that ending early.
	/// </summary>
	void DoLoop(StageNodeInfo previous_node, string branch_id, Vector3 momentum, int node_count_remaining, int depth)
	{
		if(existing_nodes.Count > 1000)
		{
			// stop runaway stack infinity recursive bs
			node_count_remaining = -1;
		}
		if(node_count_remaining <= 0)
		{
			if(branch_id == "critical" && previous_node != null)
			{
				boss_node = previous_node;
				previous_node.cleared = false;
				previous_node.node_type = "boss";
			}
			return;
		}
		Vector3 previous_position = new Vector3(0,0,0);
		if(previous_node!=null)
		previous_position = new Vector3(previous_node.map_x_pos, previous_node.map_y_pos, 0);
		Vector3 new_position = GetAcceptableNewPosition(previous_position, momentum, previous_node);

		StageNodeInfo new_node = new StageNodeInfo();
		// The first node placed is the start node, pinned to the origin and already cleared. Each
		// later node has a 60% chance of being a battle with stage s1 to s14 (the int upper bound
		// is excluded); otherwise it is a cleared node with no stage.
		if(first_node == null) {
			first_node = new_node;
			new_position = Vector3.zero;
			first_node.first_node_in_map = true;
			first_node.cleared = true;
		}  else {

		if(UnityEngine.Random.Range(0.0f,1.0f) > 0.4f)
		{
			new_node.stage_id = "s"+UnityEngine.Random.Range(1,15);
			new_node.node_type = "battle";
			new_node.cleared = false;
		}
		else
		{
			new_node.cleared = true;
			new_node.stage_id = null;
		}
		}
		new_node.Init();
		new_node.map_x_pos = new_position.x;
		new_node.map_y_pos = new_position.y;
		new_node.branch_id = branch_id;

		existing_nodes.Add(new_node);
		if(previous_node!=null) previous_node.children.Add(new_node.stage_node_id);
		if(previous_node!=null) new_node.parents.Add(previous_node.stage_node_id);
		// The new heading blends the step just taken with the old heading, scaled to length 3: a
		// step of (2,0) after heading (0,1) gives (2,1) normalised, about (2.68,1.34).
		momentum = (new_position - previous_position + momentum.normalized).normalized * 3;



		// Each of the three checks opens a side branch with chance prob: 20%, or 60% for the first
		// three critical nodes (depth 0 to 2). Only nodes with more than 8 remaining may branch:
		// the first seven of 15 critical nodes. Side branches get 1 to 4 nodes and a random
		// numeric id, and so never branch again.
		float prob = 0.2f;
		if(depth <= 2)
		{
			// Gurantee a good level of branching near the start.
			prob = 0.6f;
		}

		if(UnityEngine.Random.Range(0.0f,1.0f) > 1-prob && node_count_remaining > 8)
			DoLoop(new_node, UnityEngine.Random.Range(0, int.MaxValue)+"", momentum, UnityEngine.Random.Range(1,5), depth+1);

		if(UnityEngine.Random.Range(0.0f,1.0f) > 1-prob && node_count_remaining > 8)
			DoLoop(new_node, UnityEngine.Random.Range(0, int.MaxValue)+"", momentum, UnityEngine.Random.Range(1,5), depth+1);

		if(UnityEngine.Random.Range(0.0f,1.0f) > 1-prob && node_count_remaining > 8)
			DoLoop(new_node, UnityEngine.Random.Range(0, int.MaxValue)+"", momentum, UnityEngine.Random.Range(1,5), depth+1);

		DoLoop(new_node, branch_id, momentum, node_count_remaining-1, depth+1);
	}

	/// <summary>
	/// Walks child ids depth-first from current. At a leaf off the critical path it asks
	/// GetClosestStageNodeInfoToPoint for a node, given the leaf's branch id; if that node is
	/// within 10 units, both nodes' edge lists are updated. The boss leaf gets no extra edge.
	/// </summary>
	void CreateLoops(StageNodeInfo current)
	{
		if(current.children == null || current.children.Count <= 0)
		{
			if(current.branch_id != "critical")
			{
				StageNodeInfo potential_loop_mate = StageNodeInfo.GetClosestStageNodeInfoToPoint(new Vector3(current.map_x_pos, current.map_y_pos, 0), current.branch_id);
				if(potential_loop_mate != null && Vector3.Distance(new Vector3(current.map_x_pos, current.map_y_pos, 0), new Vector3(potential_loop_mate.map_x_pos, potential_loop_mate.map_y_pos, 0)) <= 10)
				{
					current.children.Add(potential_loop_mate.stage_node_id);
					potential_loop_mate.parents.Add(current.stage_node_id);
				}
				return;
			}
		}
		foreach(int child_id in current.children)
		{
			CreateLoops(StageNodeInfo.id_to_info[child_id]);
		}
	}

	/// <summary>
	/// The first candidate is momentum plus a random spread of up to 4, capped at length 2. Each
	/// retry scales a new spread by deviation_scale/10 with no cap: try 1 spreads at most 0.4, try
	/// 10 at most 4. After 100000 tries it logs and returns the last candidate.
	/// </summary>
	Vector3 GetAcceptableNewPosition(Vector3 previous_position, Vector3 momentum, StageNodeInfo previous_node)
	{
		Vector3 spread_from_momentum = new Vector3(UnityEngine.Random.onUnitSphere.x, UnityEngine.Random.onUnitSphere.y, 0) * 4;
		Vector3 new_offset_from_previous = momentum + spread_from_momentum;

		if(new_offset_from_previous.magnitude > 2)
		{
			new_offset_from_previous = new_offset_from_previous.normalized * 2;
		}


		List<StageNodeInfo> exempt_nodes = new List<StageNodeInfo>();
		if(previous_node != null) 
			exempt_nodes.Add(previous_node);
		float deviation_scale = 1;
		while(!IsNodePositionAcceptable(previous_position + new_offset_from_previous, previous_position, existing_nodes, exempt_nodes))
		{
			spread_from_momentum = new Vector3(UnityEngine.Random.onUnitSphere.x, UnityEngine.Random.onUnitSphere.y, 0) * 4;
			spread_from_momentum= spread_from_momentum * deviation_scale * 1.0f/10;
			new_offset_from_previous = momentum + spread_from_momentum;
			deviation_scale += 1;

			if(deviation_scale > 100000)
			{
				ArborDebug.LogError("Emergency break B!");
				break;
			}
		}
		return previous_position + new_offset_from_previous;
	}

	void CustomizeNode(StageNodeInfo node_info)
	{
		switch(UnityEngine.Random.Range(0,10))
		{
			case 0:
			case 2:
			case 3:
			case 4:
			node_info.stage_id = "test";
			break;
			case 6:
			node_info.crafting_item_quantity = 2;
			break;
			case 5:
			node_info.lives_present = 1;
			break;
		}
	}

	/// <summary>
	/// Three tests, any failure rejects. pos must be at least 2.5 from every node, exempt ones
	/// included, and at least 1.5 from every edge with both ends non-exempt. The new edge from
	/// previous_pos must also pass at least 1.5 from every non-exempt node: with previous (0,0) and
	/// pos (6,0), a node at (3,1) lies 1 away and rejects it.
	/// </summary>
	bool IsNodePositionAcceptable(Vector3 pos, Vector3 previous_pos, HashSet<StageNodeInfo> existant_nodes, List<StageNodeInfo> exempt_nodes)
	{
		float min_distance_between_nodes = 2.5f;
		float distance_from_line = 1.5f;

		// Node "pos" must beat other nodes by this distance
		foreach (StageNodeInfo other in existant_nodes)
		{
			if( Vector3.Distance(pos, new Vector3(other.map_x_pos, other.map_y_pos, 0) ) < min_distance_between_nodes )
			{
				return false;
			}
		}

		// Node "pos" must beat the entire path of any other pair of nodes by this distance
		foreach (StageNodeInfo other in existant_nodes)
		{
			if(exempt_nodes.Contains(other))
			{
				continue;
			}

			foreach(int other_other_id in other.children)
			{
				StageNodeInfo other_other = StageNodeInfo.id_to_info[other_other_id];
				if(!exempt_nodes.Contains(other_other))
				{
					if(ArborMath.DistanceFromPointToLineSegment(pos, other.GetPos(), other_other.GetPos()) < distance_from_line) {
						return false;
					}
				}
			}
		}

		// Node "pose" must beat the path from the previous node by a certain distance
		int failsafe = 100000;
		foreach (StageNodeInfo other in existant_nodes)
		{
			if(exempt_nodes.Contains(other)) {
				continue;
			}
			if(ArborMath.DistanceFromPointToLineSegment(other.GetPos(), pos, previous_pos) < distance_from_line)
			{
				return false;
			}
			failsafe--;
			if(failsafe < 0)
			{
				ArborDebug.LogError("Emergency break A!");
				break;
			}
		}

		return true;
	}

	/// <summary>
	/// Any open stage menu closes on each arrival; a new one opens only for an uncleared node with
	/// a non-blank stage id.
	/// </summary>
	void _OnEventMapUnitArrivedAtNode(EventMapUnitArrivedAtNode e)
	{
		if(ArborUIManager.NumMenusInStack("stage_info") > 0) {
			ArborUIManager.CloseMenuStack("stage_info");
		}
		string stage_id = e.node.info.stage_id;

		if (stage_id != null && stage_id.Trim() != "" && !e.node.info.cleared)
		{
			StartCoroutine(__OnEventMapUnitArrivedAtNode(e));
		}
	}

	/// <summary>
	/// Yields once, then builds a menu with the stage name from Stage metadata and an Explore
	/// button that closes this stack and starts DoStage on the node.
	/// </summary>
	IEnumerator __OnEventMapUnitArrivedAtNode (EventMapUnitArrivedAtNode e)
	{
		yield return new WaitForSeconds(0);

		StageNodeInfo info = e.node.info;
		string stage_title = Stage.GetMetadata("stage_name", info.stage_id);

		
		List<ArborMenuViewInfo> view_infos = new List<ArborMenuViewInfo>();

		ArborMenuSimpleStringViewInfo title = new ArborMenuSimpleStringViewInfo(stage_title, null);
		title.desired_dims = new Vector2(400, 160);
		ArborMenuSimpleStringViewInfo action = new ArborMenuSimpleStringViewInfo("Explore", () => {
			ArborUIManager.CloseMenuStack("stage_info");
			StartCoroutine(DoStage(info));
		});
		action.desired_dims = new Vector2(400, 80);

		
		view_infos.Add(title);
		view_infos.Add(action);

		ArborVerticalListViewInfo list_info = new ArborVerticalListViewInfo(view_infos, false);
		// The panel sits at x = 35% of the canvas width, e.g. 672 on a 1920-wide canvas.
		ArborMenuConfig config = new ArborMenuConfig
		{
			position = new Vector2(ArborUIManager.GetCanvasSizeDelta().x * 0.35f, 0),
			width = 400,
			height = 290,
			content_view = list_info,
			stack_name = "stage_info",
			name = "Area"
		};

		ArborUIManager.RequestMenu(config);
	}

	/// <summary>
	/// The stage-end status is compared lower-cased and trimmed. Victory advances the stored
	/// progression and moves the map unit onto this node, defeat moves it back to the previous
	/// node, and any other status changes neither. Unless a game over arrives during defeat
	/// handling, the player then visits the base and returns to stage select.
	/// </summary>
	IEnumerator DoStage(StageNodeInfo info)
	{	
		string episode_progression_key = "_episode_progression__" + Character.GetSelectedCharacterID();
		if (!ArborPlayerPrefs.HasKey(episode_progression_key))
		{
			ArborPlayerPrefs.SetInt(episode_progression_key, 1);
		}

		int progression_stage_num = ArborPlayerPrefs.GetInt(episode_progression_key, 1);

		GameplayManager.LoadGameplay(new LoadGameplayConfig {
	    	desired_stage=info.stage_id
	    });


		EventGameplayStageEnd stage_result = null;
		Subscription<EventGameplayStageEnd> stage_end_sub = ArborEventBus.Subscribe<EventGameplayStageEnd>((EventGameplayStageEnd _result) => {
			stage_result = _result;
		});

		while(stage_result == null)
		{
			yield return null;
		}

		ArborEventBus.Unsubscribe(stage_end_sub);

		bool did_gameover = false;
		if(stage_result.gameplay_stage_end_status.ToLowerInvariant().Trim() == "victory") {
			int progression_stage = ArborPlayerPrefs.GetInt(episode_progression_key, 1);
			ArborPlayerPrefs.SetInt(episode_progression_key, progression_stage+1);

			string victory_cutscene_id = Stage.GetMetadata("victory_cutscene", Stage.GetCurrentStageID()+"");
			if(victory_cutscene_id != null && victory_cutscene_id != "")
			{
				yield return StartCoroutine(ArborCutsceneManager.DoPlayCutscene(victory_cutscene_id, "bgm_victory"));
			}


			// previous takes the old selection when one is set and selected becomes this node, so
			// a later defeat can step the unit back once.
			if(StageNodeView.selected_stage_node_info_id != -1)
			{
				StageNodeView.previous_stage_node_info_id = StageNodeView.selected_stage_node_info_id;
			}
			StageNodeView.selected_stage_node_info_id = info.stage_node_id;
			

			string discord_invite_link = ArborConfig.DB("discord_server_invite", "db_mod_info");
			// The invite popup appears after a win while the visited flag is unset and an invite
			// is configured; "Maybe later" leaves the flag unset.
			if(!ArborPlayerPrefs.HasKey("visited_discord") && discord_invite_link != null && discord_invite_link != "") {
				// Discord popup:
				ArborMenuSimpleStringViewInfo discord_welcome = new ArborMenuSimpleStringViewInfo("We hope you're enjoying the game!\n\n We're a small team, and would love to hear your ideas! Want to say hi in our discord server?", null);
				ArborMenuSimpleStringViewInfo discord_link = new ArborMenuSimpleStringViewInfo("Visit Discord", () => {
					ArborWebGLUtilities.DoOpenTab(discord_invite_link);
					ArborPlayerPrefs.SetBool("visited_discord", true);
					ArborUIManager.CloseMenuStack("discord_reminder");
				});
				ArborMenuSimpleStringViewInfo nothanks = new ArborMenuSimpleStringViewInfo("Maybe later", () => {
					ArborUIManager.CloseMenuStack("discord_reminder");
				});
				nothanks.desired_dims = new Vector2(0, 70);
				discord_link.desired_dims = new Vector2(0, 70);
				ArborVerticalListViewInfo discord_view = new ArborVerticalListViewInfo(new List<ArborMenuViewInfo>(){discord_welcome, discord_link, nothanks}, false);
				ArborMenuConfig discord_popup = new ArborMenuConfig
			{
				stack_name = "discord_reminder",
				content_view = discord_view,
				block_all_other_ui = true
			};
				ArborUIManager.RequestMenu(discord_popup);

				yield return null;
				yield return new WaitForSeconds(1);
				while(ArborUIManager.NumMenusInStack("discord_reminder") > 0)
				{
					yield return null;
				}
			}

			// Saves the new map-unit ids; the node's cleared flag is saved after returning to
			// stage select.
			PersistMap();
		}
		else if(stage_result.gameplay_stage_end_status.ToLowerInvariant().Trim() == "defeat")
		{
			ArborAnalyticsManager.SendAnalyticsPacket("gameplay_end", "{\"result\":\"defeat\",\"stage\":\""+Stage.GetCurrentStageID()+"\"}");
			string defeat_cutscene_id = Stage.GetMetadata("defeat_cutscene", Stage.GetCurrentStageID()+"");
			// did_gameover is read right after the results screen, so only an EventDidGameOver
			// published during the defeat cutscene or results screen counts for this run.
			ArborEventBus.Subscribe<EventDidGameOver>((EventDidGameOver e_gameover) => {
				did_gameover = true;
			});
			if(defeat_cutscene_id != null && defeat_cutscene_id.Trim() != "") {
				yield return StartCoroutine(ArborCutsceneManager.DoPlayCutscene(defeat_cutscene_id, "bgm_defeat"));
			}

			// reserted to where we were
			StageNodeView.selected_stage_node_info_id = StageNodeView.previous_stage_node_info_id;

			// results screen
			yield return StartCoroutine(ResultsScreenManagerLuaProxy.DoLaunch());
		}

		// A game over deletes this character's saved map and progression, empties the in-memory
		// map, removes an intro-dialogue flag and unsets both map-unit ids, then shows the
		// game-over screen instead of the base.
		if(did_gameover)
		{
			if(ArborPlayerPrefs.HasKey("__episode_map__"+Character.GetSelectedCharacterID() + "_A"))
			{
				ArborPlayerPrefs.DeleteKey("__episode_map__"+Character.GetSelectedCharacterID() + "_A");
			}
			if(ArborPlayerPrefs.HasKey(episode_progression_key))
			{
				ArborPlayerPrefs.DeleteKey(episode_progression_key);
			}
			ResetMap();

			string dialogueId = Character.GetCharacterMetadatum("episode_begin_yarn_dialogue_id", -1);
			ArborPlayerPrefs.DeleteKey("__episode_map_intro_dialogue__"+dialogueId);
			StageNodeView.selected_stage_node_info_id = -1;
			StageNodeView.previous_stage_node_info_id = -1;

			yield return StartCoroutine(GameOverScreenManager.DoLaunch("", false, true));
		}
		else
		{
			// The base visit is awaited before fading back to stage select; on a win the node is
			// then marked cleared after 2 s and the map saved again.
			yield return ArborCoroutine.ArborStartCoroutineAlt(SystemBase.DoRequestBase(true));

			SceneTransitionManager.RequestSceneTransitionFade("lab_stageselect");
			while(SceneTransitionManager.GetCurrentSceneName() != "lab_stageselect")
			{
				yield return null;
			}
			if(stage_result.gameplay_stage_end_status.ToLowerInvariant().Trim() == "victory") {
				yield return new WaitForSeconds(2);
				info.cleared = true;
				PersistMap();
			}

			
			yield return null;
		}

		StageNodeInfo.accessibility_from_start_cache.Clear();
	}

}
