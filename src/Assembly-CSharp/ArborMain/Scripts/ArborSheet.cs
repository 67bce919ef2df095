/*
 * Holds one sheet of a spreadsheet as a column-major grid of trimmed cell strings parsed from
 * JSON, and answers lookups on it. The constructor parses the JSON and collects comma-separated
 * tags from cell B1 into a shared tag map. For sheets whose name starts with db_ or kv_, it then
 * builds a key-to-value cache from columns A and C, and finally it reads row 4 as headers. Query
 * cuts a rectangle out of the grid and pairs each non-empty cell with any sprite, audio clip or
 * Yarn text held in the static caches under the same key, sanitized when the cell is an http(s)
 * link. The DB methods resolve a key through the key-value cache to such an asset. The static
 * dictionaries are shared by every sheet and are emptied together by Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;

using JsonFormatterPlus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using ArborJSON;

using TMPro;

using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;

public class ArborSheet {

  /// <summary>
  /// Key-to-value map filled by InitDBCache for db_ and kv_ sheets and by DBSet; it stays empty for
  /// other sheets, so their DB lookups take the missing-key path.
  /// </summary>
  Dictionary<string, string> kv_cache = new Dictionary<string, string>();

  /// <summary>
  /// Cells by column, then by row, both counted from 1 as DictFromJson numbers them; only cells
  /// present in the JSON have entries.
  /// </summary>
  Dictionary<int, Dictionary<int, string>> data = new Dictionary<int, Dictionary<int, string>>();

  public static int atlas_edit_ops = 0;

  /// <summary>
  /// Loaded sheets keyed by the string GetSheetUniqueIdentifier builds, so a lookup must use the
  /// same spreadsheet id and sheet name that formed the key.
  /// </summary>
  public static Dictionary<string, ArborSheet> _sheet_cache = new Dictionary<string, ArborSheet>();

  /// <summary>
  /// Compiles every cached Yarn text into a fresh program on each call, so the cost grows with the
  /// Yarn cache and nothing is kept between calls.
  /// </summary>
  public static List<YarnProgram> GetYarnPrograms()
  {
    List<YarnProgram> local_programs = new List<YarnProgram>();

    foreach(string specific_yarn_text in _yarn_cache.Values)
    {
      YarnProgram p = ArborYarnDialogueLoader.ProcessYarnText(specific_yarn_text);
      local_programs.Add(p);
    }

    return local_programs;
  }

  /// <summary>
  /// Asset caches shared by all sheets and looked up by cell or DB text; the DB methods and
  /// GetSprite, GetClip and GetYarn always pass that text through sanitize_identifier first, while
  /// Query does so only for http(s) links.
  /// </summary>
  public static Dictionary<string, Sprite> _image_cache = new Dictionary<string, Sprite>();
  public static Dictionary<string, AudioClip> _audio_cache = new Dictionary<string, AudioClip>();
  public static Dictionary<string, string> _yarn_cache = new Dictionary<string, string>();

  /// <summary>
  /// Lower-cased tags per sheet name, gathered by the constructor from cell B1.
  /// </summary>
  public static Dictionary<string, HashSet<string>> _sheet_tags = new Dictionary<string, HashSet<string>>();

  public static Dictionary<string, string> image_atlas_manifest_mappings = new Dictionary<string, string>();
  public static Dictionary<string, Texture2D> image_atlas_texture_mappings = new Dictionary<string, Texture2D>();

  public string GetName()
  {
    return sheet_name;
  }

  /// <summary>
  /// Empties all seven static dictionaries at once, including the loaded sheets; each sheet's
  /// key-value cache and grid belong to the instance and are not touched here.
  /// </summary>
  public static void Reset()
  {
    _image_cache.Clear();
    _sheet_tags.Clear();
    _audio_cache.Clear();
    _yarn_cache.Clear();
    _sheet_cache.Clear();
    image_atlas_manifest_mappings.Clear();
    image_atlas_texture_mappings.Clear();
  }

  /// <summary>
  /// With no spreadsheet id, the project's spreadsheet_id metadata is used. A miss logs a warning
  /// plus every cached sheet key and returns null, so callers must check the result. Example:
  /// Get("items", "abc") looks up "abc-items.json".
  /// </summary>
  public static ArborSheet Get(string _sheet_name, string _spreadsheet_id = null)
  {
    if(_spreadsheet_id == null)
    {
      _spreadsheet_id = ArborConfig.GetMetadataStringOfProject("spreadsheet_id");
    }
    string sheet_unique_identifier = GetSheetUniqueIdentifier(_sheet_name, _spreadsheet_id);

    if(_sheet_cache.ContainsKey(sheet_unique_identifier))
    {
      return _sheet_cache[sheet_unique_identifier];
    }
    ArborDebug.LogWarning("[ArborSheet.Get] Failed to obtain sheet with name [" + _sheet_name + "]");
    ArborDebug.Log("Available sheets [" + sheet_unique_identifier + "]:");
    foreach(string sheet_id in _sheet_cache.Keys)
    {
      ArborDebug.Log(sheet_id);
    }

    return null;
  }

  string spreadsheet_id = "";

  string sheet_name = "";

  public ArborSheet(string _sheet_id, string json_data_str)
  {
    // Strips the project spreadsheet id prefix and the .json suffix, so an id built from another
    // spreadsheet keeps its prefix in sheet_name. Example: "abc-db_items.json" with project id
    // "abc" gives "db_items", which InitDBCache then treats as a DB sheet.
    sheet_name = _sheet_id.Replace(ArborConfig.GetMetadataStringOfProject("spreadsheet_id") + "-", "");
    sheet_name = sheet_name.Replace(".json", "");
    data = DictFromJson(json_data_str);

    // Tags come from column 2, row 1 (B1) as a comma-separated list; blank entries are dropped and
    // each kept tag is trimmed and lower-cased, so " Boss, ,ITEM" adds "boss" and "item".
    if(data.ContainsKey(2) && data[2].ContainsKey(1))
    {
      string raw_tags = data[2][1];
      foreach(string tag in raw_tags.Split(new char[] { ',' }))
      {
        string procced_tag = tag;
        if(procced_tag != null && procced_tag.Trim() != "")
        {
          if(!_sheet_tags.ContainsKey(sheet_name))
          {
            _sheet_tags[sheet_name] = new HashSet<string>();
          }
          _sheet_tags[sheet_name].AddIfMissing(procced_tag.Trim().ToLowerInvariant());
        }
      }
    }
    // Both caches read data and sheet_name, so they must run after those are set above.
    InitDBCache();
    InitHeaderCache();
  }

  List<string> _headers = new List<string>();

  void InitHeaderCache()
  {
    // Reads the range A4:BK4 and adds one header string per column of that range, in order, to
    // _headers.
    NumericQuery numericquery = new NumericQuery("A4:BK4");
    ArborSpreadsheetQuery query = this.Query(numericquery.column_a, numericquery.row_a, numericquery.column_b, numericquery.row_b);
    for(int column = 0; column < query.GetWidth(); ++column)
    {
      _headers.Add(query.GetString(column, 0));
    }
  }

  void InitDBCache()
  {
    // Only db_ and kv_ sheets get a key-value cache; the comparison is ordinal, so the prefix is
    // case-sensitive.
    if(!sheet_name.StartsWith("db_", StringComparison.Ordinal) && !sheet_name.StartsWith("kv_", StringComparison.Ordinal))
    {
      return;
    }
    // GetKeyValueValidRowCount returns the absolute row where its scan stopped, not a count.
    // Example: keys in A5..A7 followed by blanks give 17, so the range below is A5:C22 and the
    // loop visits 17 rows from row 5, covering rows 5..21.
    int valid_count = GetKeyValueValidRowCount();

    NumericQuery numericquery = new NumericQuery("A5:C" + (valid_count+5));
    ArborSpreadsheetQuery query = this.Query(numericquery.column_a, numericquery.row_a, numericquery.column_b, numericquery.row_b);
    for(int row = 0; row < valid_count; ++row)
    {
      // Rows with a blank key or a blank value in column C are skipped, so a later duplicate key
      // overwrites an earlier one but an empty value never does.
      string key = query.GetString(0, row).Trim();
      if(key == "")
        continue;

      string val = query.GetString(2, row).Trim();
      if(val == "")
        continue;

      string cache_lookup_key = val;

      // Removes the sanitized form of the asset base URL plus "assets/" wherever it occurs in the
      // value; values without that exact text are stored unchanged.
      cache_lookup_key = cache_lookup_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");

      kv_cache[key] = cache_lookup_key;
    }
  }

  public List<string> GetHeaders()
  {
    return _headers;
  }


  /// <summary>
  /// Adds or replaces the entry in the in-memory cache only; the cell grid is not changed.
  /// </summary>
  public void DBSet(string key, string val)
  {
    kv_cache[key] = val;
  }

  /// <summary>
  /// Joins the id and name with a dash, turns slashes and colons into underscores and appends
  /// .json. Example: GetSheetUniqueIdentifier("items", "a:b") gives "a_b-items.json".
  /// </summary>
  public static string GetSheetUniqueIdentifier(string sheet_name, string spreadsheet_id)
  {
    return (spreadsheet_id + "-" + sheet_name).Replace("/", "_").Replace(":", "_") + ".json";
  }

  /// <summary>
  /// Expects a JSON object whose "v" member lists rows, each a list of cells, and returns the cells
  /// by column, then by row, both counted from 1, with values trimmed. Example: {"v":[["a","
  /// b"],["c"]]} gives [1][1]="a", [2][1]="b" and [1][2]="c". Unparsable text is logged and, like a
  /// missing "v", yields an empty dictionary.
  /// </summary>
  public static Dictionary<int, Dictionary<int, string>> DictFromJson(string json_text_data)
  {
    Dictionary<int, Dictionary<int, string>> spreadsheet_values = new Dictionary<int, Dictionary<int, string>>();


    ArborJSON.JSONNode json_data = null;
    try
    {
      json_data = ArborJSON.JSON.Parse(json_text_data);
    }
    catch(Exception e)
    {
      ArborDebug.LogError("[ArborConfig] Failed to parse json data for dict [" + json_text_data + "] Error message : [" + e.Message + "]");
    }

    if(json_data == null || !json_data.HasKey("v"))
    {
      return spreadsheet_values;
    }

    int row = 1;
    foreach(KeyValuePair<string, ArborJSON.JSONNode> kvp in json_data["v"])
    {
      ArborJSON.JSONNode subnode = kvp.Value;

      int column = 1;
      foreach(KeyValuePair<string, ArborJSON.JSONNode> subnode_kvp in subnode)
      {
        ArborJSON.JSONNode curnode = subnode_kvp.Value;
        if(!spreadsheet_values.ContainsKey(column))
        {
          spreadsheet_values[column] = new Dictionary<int, string>();
        }
        string val = ((string)curnode).Trim();
        spreadsheet_values[column][row] = val;

        column += 1;
      }

      row += 1;
    }

    return spreadsheet_values;
  }

  /// <summary>
  /// Uses the same row and column numbering as DictFromJson but parses with Newtonsoft.Json; line
  /// info is dropped, and a duplicated property keeps its first value instead of raising an error.
  /// </summary>
  public static Dictionary<int, Dictionary<int, string>> DictFromJson2(string json_text_data)
  {
    Dictionary<int, Dictionary<int, string>> spreadsheet_values = new Dictionary<int, Dictionary<int, string>>();

    JObject json_data = null;

    JsonLoadSettings jls = new JsonLoadSettings();
    jls.LineInfoHandling = LineInfoHandling.Ignore;
    jls.DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Ignore;

    try
    {
      using (StringReader sr = new StringReader(json_text_data))
      using (JsonTextReader jtr = new JsonTextReader(sr))
      {
        // JObject.Load fails when the root is not an object; the failure is caught and logged, and
        // the method returns an empty result below.
        json_data = JObject.Load(jtr, jls);
      }
    }
    catch(Exception e)
    {
      ArborDebug.LogError("[ArborConfig] Failed to parse json data for dict [" + json_text_data + "] Error message : [" + e.Message + "]");
    }

    if(json_data == null || json_data.GetValue("v") == null)
    {
      return spreadsheet_values;
    }

    int row = 1;
    foreach(JToken subnode in json_data["v"])
    {
      int column = 1;
      foreach(JToken curnode in subnode)
      {
        if(!spreadsheet_values.ContainsKey(column))
        {
          spreadsheet_values[column] = new Dictionary<int, string>();
        }
        string val = ((string)curnode).Trim();
        spreadsheet_values[column][row] = val;

        column += 1;
      }

      row += 1;
    }

    return spreadsheet_values;
  }

  /// <summary>
  /// Scans column A from row 5 to at most row 1004 for the end of the key list. Each empty or
  /// missing cell adds to a run counter, any non-empty cell resets it, and ten empties in a row
  /// stop the scan. Returns the row where the scan ended, 1005 when no such run occurs, and 0 for
  /// sheets that are not db_ or kv_.
  /// </summary>
  public int GetKeyValueValidRowCount()
  {
    if(!sheet_name.StartsWith("db_", StringComparison.Ordinal) && !sheet_name.StartsWith("kv_", StringComparison.Ordinal))
    {
      return 0;
    }

    int valid_count = 0;
    int break_count = 10;
    int kv_start_point = 5;

    int row = kv_start_point;
    for(; row < 1000 + kv_start_point; ++row)
    {
      if(!data.ContainsKey(1) || !data[1].ContainsKey(row) || data[1][row] == "")
      {
        valid_count += 1;
        if(valid_count >= break_count)
        {
          break;
        }
      }
      else
      {
        valid_count = 0;
      }
    }

    return row;
  }

  /// <summary>
  /// Bounds are inclusive and use the same 1-based column and row numbers as data, so Query(1, 5,
  /// 3, 7) covers A5:C7 with width 3 and depth 3. Only non-empty cells are copied, but a column
  /// gets an inner map in all four results as soon as any cell of it exists, even an empty one.
  /// </summary>
  public ArborSpreadsheetQuery Query(int column_a, int row_a, int column_b, int row_b)
  {
    int width = (column_b - column_a) + 1;
    int depth = (row_b - row_a) + 1;

    Dictionary<int, Dictionary<int, string>> source_data = this.data;

    Dictionary<int, Dictionary<int, string>> subset_string_data = new Dictionary<int, Dictionary<int, string>>();
    Dictionary<int, Dictionary<int, Sprite>> subset_image_data = new Dictionary<int, Dictionary<int, Sprite>>();
    Dictionary<int, Dictionary<int, AudioClip>> subset_audio_data = new Dictionary<int, Dictionary<int, AudioClip>>();
    Dictionary<int, Dictionary<int, string>> subset_yarn_data = new Dictionary<int, Dictionary<int, string>>();

    for(int column = column_a; column <= column_b; ++column)
    {
      for(int row = row_a; row <= row_b; ++row)
      {
        // Only register a kvp if there was a value at this point.
        if(source_data.ContainsKey(column) && source_data[column].ContainsKey(row))
        {
          if(!subset_string_data.ContainsKey(column))
          {
            subset_string_data[column] = new Dictionary<int, string>();
          }

          if(!subset_image_data.ContainsKey(column))
          {
            subset_image_data[column] = new Dictionary<int, Sprite>();
          }

          if(!subset_audio_data.ContainsKey(column))
          {
            subset_audio_data[column] = new Dictionary<int, AudioClip>();
          }

          if(!subset_yarn_data.ContainsKey(column))
          {
            subset_yarn_data[column] = new Dictionary<int, string>();
          }
          // assign string data. we want this subset to be able to identify its string copy.
          string smaller_string_subset = source_data[column][row];
          if(smaller_string_subset == "")
            continue;
          subset_string_data[column][row] = smaller_string_subset;

          if(smaller_string_subset.Length >= 6 && smaller_string_subset.Substring(0, 6) == "https:" ||
             smaller_string_subset.Length >= 5 && smaller_string_subset.Substring(0, 5) == "http:")
          {
            smaller_string_subset = ArborSpreadsheet.sanitize_identifier(smaller_string_subset);
          }

          // The same text may match several caches and each match is recorded; a cell with no
          // match appears only in the string result.
          if(_image_cache.ContainsKey(smaller_string_subset))
          {
            subset_image_data[column][row] = _image_cache[smaller_string_subset];
          }

          if(_audio_cache.ContainsKey(smaller_string_subset))
          {
            subset_audio_data[column][row] = _audio_cache[smaller_string_subset];
          }

          if(_yarn_cache.ContainsKey(smaller_string_subset))
          {
            subset_yarn_data[column][row] = _yarn_cache[smaller_string_subset];
          }
        }
      }
    }

    // The result carries the requested top-left corner and size, so a range larger than the filled
    // data still reports its full width and depth.
    return ArborSpreadsheetQuery.Create(subset_string_data, subset_image_data, subset_audio_data, subset_yarn_data, new Vector2Int(column_a, row_a), new Vector2Int(width, depth));
  }

  /// <summary>
  /// Logs an error and returns an empty string when the key is absent, so callers cannot tell a
  /// missing key from a value set to "" through DBSet.
  /// </summary>
  public string QueryDB(string key)
  {
    if(kv_cache == null)
    {
      ArborDebug.LogError("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "] that isn't a db. Please follow format guide for special db_* sheets.");
      return "";
    }
    if(!kv_cache.ContainsKey(key))
    {
      ArborDebug.LogError("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist.");
      return "";
    }

    return kv_cache[key];
  }

  /// <summary>
  /// Resolves the key to its stored link, sanitizes it and returns the cached sprite. A null key, a
  /// missing key or an uncached link each fall back to the default_error_image sprite, and the last
  /// case also logs every cached image key.
  /// </summary>
  public Sprite DBSprite(string key)
  {
    if(key == null)
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist.");
      return SpriteBank.GetSprite("default_error_image");
    }
    if(kv_cache == null)
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "] that isn't a db. Please follow format guide for special db_* sheets.");
      return SpriteBank.GetSprite("default_error_image");
    }
    if(!kv_cache.ContainsKey(key))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist.");
      return SpriteBank.GetSprite("default_error_image");
    }

    string resource_link = ArborSpreadsheet.sanitize_identifier(kv_cache[key]);

    if(!_image_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB sprite, but there was no sprite cached for this link. Key [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");

      ArborDebug.Log("Here's the cached image stuff we have :");
      foreach(string imagekey in _image_cache.Keys)
      {
        ArborDebug.Log("[" + imagekey + "]");
      }
      return SpriteBank.GetSprite("default_error_image");
    }
    return _image_cache[resource_link];
  }

  /// <summary>
  /// Resolves the key the same way as DBSprite but against the audio cache, falling back to
  /// ArborAudioManager2's empty clip; the missing-key warning is written only in the editor.
  /// </summary>
  public AudioClip DBClip(string key)
  {
    if(key == null)
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "] that isn't a db. Please follow format guide for special db_* sheets.");
      return ArborAudioManager2.GetEmptyAudioClip();
    }
    if(kv_cache == null)
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "] that isn't a db. Please follow format guide for special db_* sheets.");
      return ArborAudioManager2.GetEmptyAudioClip();
    }
    if(!kv_cache.ContainsKey(key))
    {
      if(Application.isEditor)
        ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist.");
      return ArborAudioManager2.GetEmptyAudioClip();
    }

    string resource_link = ArborSpreadsheet.sanitize_identifier(kv_cache[key]);

    if(!_audio_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB clip, but there was no audio clip cached for this link. Key [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");

      ArborDebug.Log("Here's the cached audio stuff we have :");
      foreach(string audiokey in _audio_cache.Keys)
      {
        ArborDebug.Log("[" + audiokey + "]");
      }
      return ArborAudioManager2.GetEmptyAudioClip();
    }
    return _audio_cache[resource_link];
  }

  /// <summary>
  /// Resolves the key the same way against the Yarn cache and returns an empty string on each kind
  /// of miss.
  /// </summary>
  public string DBYarn(string key)
  {
    if(kv_cache == null)
    {
      ArborDebug.LogError("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "] that isn't a db. Please follow format guide for special db_* sheets.");
      return "";
    }
    if(!kv_cache.ContainsKey(key))
    {
      if(Application.isEditor)
        ArborDebug.LogWarning("[ArborSheet] Attempted to get DB value called [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist.");
      return "";
    }

    string resource_link = ArborSpreadsheet.sanitize_identifier(kv_cache[key]);

    if(!_yarn_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to get DB yarn, but there was no yarn file cached for this link. Key [" + key + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");

      ArborDebug.Log("Here's the cached yarn stuff we have :");
      foreach(string yarn_key in _yarn_cache.Keys)
      {
        ArborDebug.Log("[" + yarn_key + "]");
      }
      return "";
    }
    return _yarn_cache[resource_link];
  }


  /// <summary>
  /// Silent check with the same key resolution as DBClip, so true means DBClip will return a cached
  /// clip rather than the fallback.
  /// </summary>
  public bool DBHasClip(string key)
  {
    if(kv_cache == null)
    {
      return false;
    }
    if(!kv_cache.ContainsKey(key))
    {
      return false;
    }

    string resource_link = ArborSpreadsheet.sanitize_identifier(kv_cache[key]);
    return _audio_cache.ContainsKey(resource_link);
  }

  /// <summary>
  /// Silent check with the same key resolution as DBYarn, so true means DBYarn will return cached
  /// text rather than "".
  /// </summary>
  public bool DBHasYarn(string key)
  {
    if(kv_cache == null)
    {
      return false;
    }
    if(!kv_cache.ContainsKey(key))
    {
      return false;
    }

    string resource_link = ArborSpreadsheet.sanitize_identifier(kv_cache[key]);
    return _yarn_cache.ContainsKey(resource_link);
  }

  /// <summary>
  /// Looks up the link itself rather than a DB key, after sanitizing it the way the DB methods do;
  /// a miss logs all cached image keys and returns the error sprite.
  /// </summary>
  public Sprite GetSprite(string link)
  {
    if(link == null)
    {
      return SpriteBank.GetSprite("default_error_image");
    }
    string resource_link = ArborSpreadsheet.sanitize_identifier(link);

    if(!_image_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to GetSprite(), but there was no sprite cached for this link. Key [" + resource_link + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");
      Debug.LogWarning("Here's what we have...");
      foreach(string key in _image_cache.Keys)
      {
        ArborDebug.LogWarning("KEY : [" + key + "]");
      }
      return SpriteBank.GetSprite("default_error_image");
    }
    return _image_cache[resource_link];
  }

  /// <summary>
  /// Unlike DBClip, a miss returns null, so callers must check for it.
  /// </summary>
  public AudioClip GetClip(string link)
  {
    string resource_link = ArborSpreadsheet.sanitize_identifier(link);

    if(!_audio_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to GetClip(), but there was no audio clip cached for this link. Key [" + resource_link + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");
      return null;
    }
    return _audio_cache[resource_link];
  }

  /// <summary>
  /// A miss returns null here, not the empty string that DBYarn gives.
  /// </summary>
  public string GetYarn(string link)
  {
    string resource_link = ArborSpreadsheet.sanitize_identifier(link);

    if(!_yarn_cache.ContainsKey(resource_link))
    {
      ArborDebug.LogWarning("[ArborSheet] Attempted to GetYarn(), but there was no Yarn string cached for this link. Key [" + resource_link + "] from sheet [" + sheet_name + "]. The key doesn't exist. Here's the link : [" + resource_link + "]");
      return null;
    }
    return _yarn_cache[resource_link];
  }
}
