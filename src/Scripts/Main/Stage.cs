/*
 * Loads stages laid out as grids in config sheets named "stage_<id>". Each non-empty cell holds a
 * comma-separated datum, and StageDatum turns it into a tile or marker object under the stage
 * root. Layouts are parsed once per stage and cached until the next load; per-stage settings come
 * from the "stages" database. DoLoad clears the gameplay container and waits for the old objects
 * to go. It then builds the cells, waits one frame and calls each registered stage-loaded
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Stage
{
	const int FIRST_ROW = 5;
	const int MAX_COLUMNS = 100;
	const int MAX_ROWS = 200;

	static string current_stage_id = "-1";
	static List<Action<StageDatum>> stage_loaded_callbacks = new List<Action<StageDatum>>();
	/// <summary>
	/// Parsed layouts by stage id. DoLoad clears this, so a changed sheet is read again on the next
	/// load.
	/// </summary>
	static Dictionary<string, StageLayout> layouts = new Dictionary<string, StageLayout>();

	class StageLayout
	{
		/// <summary>
		/// Non-empty cells only, each at (column, 0, -row) with its raw datum.
		/// </summary>
		public List<KeyValuePair<Vector3Int, string>> cells = new List<KeyValuePair<Vector3Int, string>>();
		public int width;
		public int depth;
	}

	static string LayoutSheet(string stage_id)
	{
		return "stage_" + stage_id;
	}

	public static bool DoesStageExist(string stage_id)
	{
		// A stage exists exactly when a sheet named stage_<id> is in the config.
		return stage_id != null && ArborConfig.GetAllSheetNames().Contains(LayoutSheet(stage_id));
	}

	public static List<string> GetAllStageIDs()
	{
		List<string> ids = new List<string>();
		foreach(string sheet_name in ArborConfig.GetAllSheetNames())
		{
			if(sheet_name.StartsWith("stage_", StringComparison.Ordinal))
			{
				ids.Add(sheet_name.Substring("stage_".Length));
			}
		}
		// An ordinal sort compares ids as text, so "10" comes before "2".
		ids.Sort(StringComparer.Ordinal);
		return ids;
	}

	public static string GetCurrentStageID()
	{
		return current_stage_id;
	}

	public static void SetCurrentStageID(string stage_id)
	{
		current_stage_id = stage_id;
	}

	public static string GetMetadata(string key, string stage_id)
	{
		Dictionary<string, Dictionary<string, string>> stages = ArborConfig.ParseLargeDatabaseSTR("stages", 100, 500);
		if(stage_id == null || !stages.ContainsKey(stage_id) || !stages[stage_id].ContainsKey(key))
		{
			return "";
		}
		return stages[stage_id][key];
	}

	public static void RegisterStageLoadedCallback(Action<StageDatum> callback)
	{
		if(!stage_loaded_callbacks.Contains(callback))
		{
			stage_loaded_callbacks.Add(callback);
		}
	}

	public static void UnregisterStageLoadedCallback(Action<StageDatum> callback)
	{
		stage_loaded_callbacks.Remove(callback);
	}

	static StageLayout GetLayout(string stage_id)
	{
		if(layouts.ContainsKey(stage_id))
		{
			return layouts[stage_id];
		}
		if(!DoesStageExist(stage_id))
		{
			return null;
		}
		ArborSpreadsheetQuery query = ArborConfig.Query(1, FIRST_ROW, MAX_COLUMNS, FIRST_ROW + MAX_ROWS - 1, LayoutSheet(stage_id));
		if(query == null)
		{
			return null;
		}
		StageLayout layout = new StageLayout();
		for(int row = 0; row < query.GetHeight(); ++row)
		{
			for(int x = 0; x < query.GetWidth(); ++x)
			{
				string datum = query.GetString(x, row);
				if(datum == "")
				{
					continue;
				}
				// Rows go down the sheet and toward negative z; e.g. a datum in column 3 of the
				// second row becomes cell (3, 0, -1).
				layout.cells.Add(new KeyValuePair<Vector3Int, string>(new Vector3Int(x, 0, -row), datum));
				// Width and depth track the furthest non-empty cell, so empty trailing rows and
				// columns do not count. E.g. a last datum at column 9, row 14 gives 10 by 15.
				layout.width = Mathf.Max(layout.width, x + 1);
				layout.depth = Mathf.Max(layout.depth, row + 1);
			}
		}
		layouts[stage_id] = layout;
		return layout;
	}

	// (width, depth) of the current stage in cells; it spans x 0..width-1 and z 0..-(depth-1).
	public static Vector2Int GetCurrentStageDimensions()
	{
		StageLayout layout = GetLayout(current_stage_id);
		return layout == null ? Vector2Int.zero : new Vector2Int(layout.width, layout.depth);
	}

	// The mean position of the current stage's cells, and an orthographic size that fits the whole stage.
	public static CentroidResult GetStageCentroid()
	{
		StageLayout layout = GetLayout(current_stage_id);
		if(layout == null || layout.cells.Count == 0)
		{
			return null;
		}
		Vector3 sum = Vector3.zero;
		foreach(var cell in layout.cells)
		{
			sum += (Vector3)cell.Key;
		}
		// Takes half of whichever extent is larger on screen: the depth as is, or the width scaled
		// by height/width. E.g. a 20x10 stage on 1920x1080 gives max(10, 11.25) * 0.5 = 5.625.
		float fit = Mathf.Max(layout.depth, layout.width * (float)Screen.height / Screen.width) * 0.5f;
		return new CentroidResult(sum / layout.cells.Count, fit);
	}

	// Clears the gameplay world, builds the stage's cells under gameplay_gameobjects, then tells the listeners.
	public static IEnumerator DoLoad(string stage_id)
	{
		if(!DoesStageExist(stage_id))
		{
			ArborDebug.LogError("[Stage.DoLoad] No stage [" + stage_id + "]: sheet [" + LayoutSheet(stage_id) + "] is missing.");
			yield break;
		}

		Transform container = TDUtilities.GetGameplayContainerTransform();
		List<GameObject> old_objects = new List<GameObject>();
		// Goes backwards over the children. Destroy only takes effect at the end of the frame, so
		// the indices stay valid.
		for(int i = container.childCount - 1; i >= 0; --i)
		{
			old_objects.Add(container.GetChild(i).gameObject);
			GameObject.Destroy(container.GetChild(i).gameObject);
		}
		// let the old stage's markers unregister before the new ones register
		do
		{
			yield return null;
		}
		while(old_objects.Exists(g => g != null));

		// Clearing the cache here makes this load read the layout sheet again.
		layouts.Clear();
		// Set before the cells are built, so code run by their markers, such as IsEnemySpawn's
		// error messages, reports the new stage id.
		current_stage_id = stage_id;
		StageLayout layout = GetLayout(stage_id);
		if(layout == null)
		{
			yield break;
		}

		GameObject root = new GameObject("stage_" + stage_id);
		root.transform.SetParent(TDUtilities.GetGameplayContainerTransform(), false);

		Dictionary<string, string> data = new Dictionary<string, string>();
		Dictionary<string, Dictionary<string, string>> stages = ArborConfig.ParseLargeDatabaseSTR("stages", 100, 500);
		if(stages.ContainsKey(stage_id))
		{
			data = new Dictionary<string, string>(stages[stage_id]);
		}
		data["id"] = stage_id;
		StageDatum datum = new StageDatum(data, root.transform);

		foreach(var cell in layout.cells)
		{
			// spawn_now is false here, so units, towers, props and items become spawn markers
			// rather than being created at once.
			datum.CreateAndParseStageObject2(cell.Value, cell.Key, false);
		}
		ArborDebug.Log("[Stage.DoLoad] Built stage [" + stage_id + "]: " + layout.cells.Count + " cells, " + layout.width + "x" + layout.depth);

		// markers spawn their units, doors and items in Start
		yield return null;

		// A copy of the list lets callbacks register or unregister while it is walked. A failing
		// callback is logged without stopping the rest.
		foreach(Action<StageDatum> callback in new List<Action<StageDatum>>(stage_loaded_callbacks))
		{
			try
			{
				callback(datum);
			}
			catch(Exception e)
			{
				ArborDebug.LogError("[Stage.DoLoad] A stage-loaded callback failed: " + e);
			}
		}
	}
}

// A loaded stage: its id and "stages" row, and the parser that turns cell datums into tiles, markers and spawns.
public class StageDatum
{
	Dictionary<string, string> data;
	Transform root;
	/// <summary>
	/// Shared across all stages, so object names stay distinct between loads.
	/// </summary>
	static int num_cells_created = 0;

	public StageDatum(Dictionary<string, string> _data, Transform _root)
	{
		data = _data;
		root = _root;
	}

	public string GetDatum(string key)
	{
		return data.ContainsKey(key) ? data[key] : null;
	}

	// "t:1,s,p" -> ["t:1", "s", "p"]
	public static string[] ParsePieces(string datum)
	{
		if(datum == null)
		{
			return new string[0];
		}
		List<string> pieces = new List<string>();
		foreach(string piece in datum.Split(','))
		{
			if(piece.Trim() != "")
			{
				pieces.Add(piece.Trim());
			}
		}
		return pieces.ToArray();
	}

	// "u:12?enemy" -> ["u", "12?enemy"]; "s" -> ["s"]
	public static string[] ParseShortcodePieces(string piece)
	{
		// A split limit of 2 keeps later colons in the argument; e.g. "u:12:x" gives ["u",
		// "12:x"]. Only the code is lowercased.
		string[] parts = piece.Trim().Split(new char[] { ':' }, 2);
		parts[0] = parts[0].Trim().ToLowerInvariant();
		return parts;
	}

	public static string ParseShortcodeArgument(string[] shortcode_pieces)
	{
		return shortcode_pieces.Length > 1 ? shortcode_pieces[1].Trim() : "";
	}

	// Builds one cell at pos (x, y, world z). With spawn_now (waves), units, towers, props and items are created
	// at once instead of through spawn markers, and no cell object is made for them.
	public void CreateAndParseStageObject2(string datum, Vector3Int pos, bool spawn_now)
	{
		string[] pieces = ParsePieces(datum);
		bool is_tile = false;
		foreach(string piece in pieces)
		{
			string code = ParseShortcodePieces(piece)[0];
			// A cell is a tile if any piece is t, s or p. Tiles get the stage_object prefab; other
			// cells get an empty object.
			is_tile |= code == "t" || code == "s" || code == "p";
		}

		GameObject cell = null;
		foreach(string piece in pieces)
		{
			string[] shortcode = ParseShortcodePieces(piece);
			string arg = ParseShortcodeArgument(shortcode);
			// With spawn_now, pieces that spawn directly make no object. The cell is created only
			// for the first piece that needs a marker, so a cell made only of spawns leaves
			// nothing behind.
			if(spawn_now && SpawnNow(shortcode[0], arg, pos))
			{
				continue;
			}
			if(cell == null)
			{
				cell = is_tile ? GameObject.Instantiate(PrefabBank.GetPrefab("stage_object")) : new GameObject();
				// Names carry the cell's x and world z plus a running counter, e.g. tile_3_-1_57.
				cell.name = (is_tile ? "tile_" : "marker_") + pos.x + "_" + pos.z + "_" + num_cells_created++;
				if(root != null)
				{
					cell.transform.SetParent(root, false);
				}
				// Set after parenting, so the cell sits at world position pos whatever the root's
				// transform is.
				cell.transform.position = pos;
			}
			AddMarker(cell, shortcode[0], arg);
		}
	}

	static void AddMarker(GameObject g, string code, string arg)
	{
		switch(code)
		{
			case "t": g.AddComponent<HasTileArt>().SetData(arg); break;
			case "s": g.AddComponent<IsSolid>(); break;
			case "p": g.AddComponent<IsPlaceable>(); break;
			case "ps": g.AddComponent<IsPlayerSpawn>(); break;
			case "es": g.AddComponent<IsEnemySpawn>(); break;
			case "u": g.AddComponent<IsUnitSpawn>().SetData(arg); break;
			case "tw": g.AddComponent<IsTowerSpawn>().SetData(arg); break;
			case "pr": g.AddComponent<IsPropSpawn>().SetData(arg); break;
			case "i": g.AddComponent<IsItemSpawn>().SetData(arg); break;
			case "d": g.AddComponent<IsDoorSpawn>().SetData(arg); break;
			case "de": g.AddComponent<IsDoorEntry>().SetData(arg); break;
			case "tag": g.AddComponent<IsTagged>().SetData(arg); break;
			case "bg": g.AddComponent<IsBackgroundSpawn>().SetData(arg); break;
			case "toast": g.AddComponent<HasToast>().SetData(arg); break;
			case "base": g.AddComponent<IsBase>().SetData(arg); break;
			default: ArborDebug.LogError("[StageDatum] Unknown shortcode [" + code + "] at " + g.name); break;
		}
	}

	static bool SpawnNow(string code, string arg, Vector3Int pos)
	{
		string[] args = arg.Trim().Split('?');
		int id;
		// Only a numeric first argument spawns now; anything else falls back to a marker. E.g.
		// "12?boss" parses id 12.
		if(!int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
		{
			return false;
		}
		switch(code)
		{
			case "u":
				// The extra ?-separated fields are read lowercased. The second defaults to enemy
				// when absent or empty, and the next two default to null.
				args = arg.Trim().ToLowerInvariant().Split('?');
				// Units and towers get -pos.z, which is the sheet row again. Props and items get
				// pos.z unchanged.
				UnitLuaProxy._Create(id, pos.x, -pos.z, false,
					args.Length > 1 && args[1] != "" ? args[1] : "enemy",
					args.Length > 2 && args[2] != "" ? args[2] : null,
					args.Length > 3 && args[3] != "" ? args[3] : null, null);
				return true;
			case "tw": TowerLuaProxy._Create(id, pos.x, -pos.z, false, "player"); return true;
			case "pr": PropLuaProxy._Create(id, pos.x, pos.z, arg); return true;
			case "i": ItemLuaProxy._Create(id, pos.x, pos.z, 1, arg); return true;
		}
		return false;
	}
}

/// <summary>
/// The stage centre and the orthographic size that fits the stage, as returned by
/// Stage.GetStageCentroid.
/// </summary>
public class CentroidResult
{
	public Vector3 centroid_pos;
	public float ortho_cam_size;

	public CentroidResult(Vector3 _centroid_pos, float _ortho_cam_size)
	{
		centroid_pos = _centroid_pos;
		ortho_cam_size = _ortho_cam_size;
	}
}
