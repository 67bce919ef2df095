/*
 * Reads rectangular regions of a loaded spreadsheet, carries the outcome of a config refresh, and
 * turns A1-style range text into numeric column and row bounds. ArborSpreadsheetQuery holds cell
 * dictionaries keyed by an outer index and then an inner index. It shifts every lookup by an
 * anchor, so callers address cells relative to the region's corner while errors report absolute
 * positions. NumericQuery parses text such as "B3:D10" into two corners, counting columns from
 * A=1. ArborConfigRefreshResult is a plain record whose ToString emits a JSON-style summary with
 * each asset list reduced to its count.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArborSpreadsheetQuery {

	public int GetImageCount()
	{
		return image_data.Count;
	}

	#pragma warning disable 0649
	/// <summary>
	/// The outer key is the first coordinate (x plus anchor.x) and the inner key is the second;
	/// missing entries read as empty.
	/// </summary>
	Dictionary<int,Dictionary<int,string>> data = new Dictionary<int,Dictionary<int,string>>(); // of colum, then rows... 

	Dictionary<int,Dictionary<int,Sprite>> image_data = new Dictionary<int,Dictionary<int,Sprite>>();
	Dictionary<int,Dictionary<int,AudioClip>> audio_data = new Dictionary<int,Dictionary<int,AudioClip>>();

	Dictionary<int,Dictionary<int,string>> yarn_data = new Dictionary<int,Dictionary<int,string>>();

	#pragma warning disable 0649
	Vector2Int anchor = Vector2Int.zero;
	Vector2Int dims = Vector2Int.zero;

	#pragma warning restore 0649

	/// <summary>
	/// Private, so instances come only through Create; the dictionaries are stored by reference,
	/// not copied.
	/// </summary>
	ArborSpreadsheetQuery(Dictionary<int,Dictionary<int,string>> _data, Dictionary<int,Dictionary<int,Sprite>> _image_data, Dictionary<int,Dictionary<int,AudioClip>> _audio_data, Dictionary<int,Dictionary<int,string>> _yarn_data, Vector2Int _anchor, Vector2Int _dims)
	{
		data = _data;
		image_data = _image_data;
		audio_data = _audio_data;
		yarn_data = _yarn_data;
		anchor = _anchor;
		dims = _dims;
	}

	public static ArborSpreadsheetQuery Create(Dictionary<int,Dictionary<int,string>> _data, Dictionary<int,Dictionary<int,Sprite>> _image_data, Dictionary<int,Dictionary<int,AudioClip>> _audio_data, Dictionary<int,Dictionary<int,string>> _yarn_data, Vector2Int _anchor, Vector2Int _dims)
	{
		return new ArborSpreadsheetQuery(_data, _image_data, _audio_data, _yarn_data, _anchor, _dims);
	}

	/// <summary>
	/// Counts every stored entry across all inner dictionaries, including cells outside the
	/// anchored region, so it can exceed GetNumRawCells.
	/// </summary>
	public int GetNumFilledCells()
	{
		int num_cells = 0;

		foreach(int key in data.Keys)
		{
			num_cells += data[key].Count;
		}

		return num_cells;
	}

	/// <summary>
	/// Area of the region from dims, empty cells included; for example, dims (3,4) gives 12.
	/// </summary>
	public int GetNumRawCells(){
		return GetWidth() * GetHeight();
	}

	public int GetWidth(){
		return dims.x;
	}

	public int GetHeight(){
		return dims.y;
	}

	public string GetString(int x, int y){
		return _Get(x, y).Trim();
	}

	/// <summary>
	/// Blank or whitespace-only cells give 0 silently because _Get trims them to empty. Unparseable
	/// text such as "abc" also gives 0, but logs the absolute cell position (anchor plus offset).
	/// </summary>
	public float GetFloat(int x, int y){
		string val = _Get(x, y);
		if(val == ""){
			return 0;
		}
		float num;
		if (float.TryParse(val, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out num)){
			return num;
		}

		ArborDebug.LogError("[ArborConfig Error] Failed to parse value [" + val + "] at " + (anchor.x+x) + "," + (anchor.y+y) + " in spreadsheet.");
		return 0;
	}

	public Sprite GetSprite(int x, int y){
		return _GetIm(x, y);
	}

	/// <summary>
	/// Lists each stored cell as outer key, inner key and raw text, using absolute keys rather than
	/// anchored offsets.
	/// </summary>
	public override string ToString(){
		string ss = "";

		foreach(int row_key in data.Keys){
			foreach(int col_key in data[row_key].Keys){
				ss += row_key + "," + col_key + " : " + data[row_key][col_key] + "\n";
			}
		}

		ss += "\n";

		return ss;
	}

	string _Get(int x, int y){

		// Both levels are checked, so a missing column or a missing cell yields an empty string
		// instead of a KeyNotFoundException.
		if(!data.ContainsKey(x + anchor.x) || !data[x + anchor.x].ContainsKey(y + anchor.y))
		{
			return "";
		}

		return data[x + anchor.x][y + anchor.y].Trim();

	}

	Sprite _GetIm(int x, int y){

		if(!image_data.ContainsKey(x + anchor.x) || !image_data[x + anchor.x].ContainsKey(y + anchor.y))
		{
			return null;
		}

		return image_data[x + anchor.x][y + anchor.y];

	}


	AudioClip _GetClip(int x, int y){

		if(!audio_data.ContainsKey(x + anchor.x) || !audio_data[x + anchor.x].ContainsKey(y + anchor.y))
		{
			return null;
		}

		return audio_data[x + anchor.x][y + anchor.y];

	}

}

/// <summary>
/// Used as a return argument to Initialize callback for errors, pops and such
/// </summary>
public class ArborConfigRefreshResult
{
	public bool did_refresh;
	public string resulting_version = "";
	public string message = "";

	public string relevant_url = "";

	public List<string> new_assets = new List<string>();
	public List<string> updated_assets = new List<string>();
	public List<string> deleted_assets = new List<string>();

	public ArborConfigRefreshResult(bool _did_refresh, string _resulting_version, string _message, string _url, List<string> _new_assets, List<string> _updated_assets, List<string> _deleted_assets)
	{
		did_refresh = _did_refresh;
		resulting_version = _resulting_version;
		message = _message;
		relevant_url = _url;
		new_assets = _new_assets;
		updated_assets = _updated_assets;
		deleted_assets = _deleted_assets;
	}

	override public string ToString()
	{
		string msg = "";

		msg += "{\"did_refresh\":" + did_refresh + ",";
		msg += "\"resulting_version\":\"" + resulting_version + "\",";
		msg += "\"message\":\"" + message + "\",";
		msg += "\"relevant_url\":\"" + relevant_url + "\",";

		msg += "\"new_assets\":" + new_assets.Count + ",";
		msg += "\"updated_assets\":" + updated_assets.Count + ",";
		msg += "\"deleted_assets\":" + deleted_assets.Count;

		msg += "}";

		return msg;
	}

}

public class NumericQuery {

	public string error;

	public int column_a = 1;
	public int row_a = 1;
	public int column_b = 1;
	public int row_b = 1;

	public NumericQuery(int col_a, int r_a, int col_b, int r_b){
		column_a = col_a;
		row_a = r_a;
		column_b = col_b;
		row_b = r_b;
	}

	/// <summary>
	/// Expects exactly one colon; otherwise error is set and all four bounds keep their default of
	/// 1.
	/// </summary>
	public NumericQuery(string text_query){

		string[] parts = text_query.Trim().Split(':');

		if (parts.Length != 2){
			error = "Spreadsheet query improper format [" + text_query + "]";
			return;
		}
			
		column_a = GetColumnFromString(parts[0]);
		column_b = GetColumnFromString(parts[1]);

		row_a = GetRowFromString(parts[0]);
		row_b = GetRowFromString(parts[1]);
	}

	/// <summary>
	/// Counts letters anywhere in s but reads that many characters from the start, right to left,
	/// as base-26 digits with A=1. For example, "AB12" has two letters: B gives 2*1 and A gives
	/// 1*26, so the column is 28.
	/// </summary>
	static int GetColumnFromString(string s){

		int num_letters = 0;

		for(int j = 0; j < s.Length; j++)
		{
			if (char.IsLetter(s[j]))
			{
				num_letters++;
			}
		}

		int col = 0;
		int ss = 0;

		for(int i = num_letters - 1; i > -1; i--)
		{
			int val = (System.Char.ToUpper(s[i]) - 64) * (int) Mathf.Pow(26, ss);
			col += val;
			ss++;
		}


		return col;

	}

	/// <summary>
	/// Parses from the first digit to the end, so "AB12" gives 12; a part with no digit leaves an
	/// empty string, which int.Parse rejects with a FormatException.
	/// </summary>
	static int GetRowFromString(string s){

		int first_number = 0;

		for(first_number = 0; first_number < s.Length; first_number++)
		{
			if (char.IsDigit(s[first_number]))
			{
				break;
			}
		}

		string s2 = s.Substring(first_number, s.Length - first_number);

		return int.Parse(s2, System.Globalization.CultureInfo.InvariantCulture);

	}

}
