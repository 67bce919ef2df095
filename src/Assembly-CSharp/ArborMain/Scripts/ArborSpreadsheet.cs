/*
 * Holds per-spreadsheet asset digests and offers static helpers that turn asset identifiers into
 * file-safe names and store or load JSON, bytes, sprites and clips in the persistent config folder
 * or from Resources. Every helper that takes a file or resource identifier first passes it through
 * sanitize_identifier, so a name written by one helper is found by the others. The instance
 * methods look up a sheet through ArborSheet.Get with this spreadsheet's id and forward to the
 * matching ArborSheet method; when the sheet is not loaded, each logs an error and returns a
 * fallback of its own. Static counters tally reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

using TMPro;

using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Transform;

using JsonFormatterPlus;

public class ArborSpreadsheet {
  /// <summary>
  /// Spreadsheets by id; GetSpreadsheet returns null for an unknown id, and Reset empties the map.
  /// </summary>
  public static Dictionary<string, ArborSpreadsheet> _spreadsheet_cache = new Dictionary<string, ArborSpreadsheet>();

  /// <summary>
  /// Asset key to digest string. The local and cloud getters return different placeholder strings
  /// for absent keys, so two missing digests never compare equal.
  /// </summary>
  private Dictionary<string, string> _local_asset_digests = new Dictionary<string, string>();
  private Dictionary<string, string> _cloud_asset_digests = new Dictionary<string, string>();

  bool ready = false;

  string spreadsheet_id = "";

  public static ArborSpreadsheet GetSpreadsheet(string _spreadsheet_id)
  {
    if(_spreadsheet_cache.ContainsKey(_spreadsheet_id))
    {
      return _spreadsheet_cache[_spreadsheet_id];
    }
    return null;
  }

  /// <summary>
  /// A null key is treated as missing rather than passed to the dictionary.
  /// </summary>
  public string GetLocalDigestForAsset(string asset_key)
  {
    if(asset_key == null || !_local_asset_digests.ContainsKey(asset_key))
    {
      return "_local_digest_missing_";
    }

    return _local_asset_digests[asset_key];
  }

  /// <summary>
  /// A null digest is ignored, so any existing entry is kept.
  /// </summary>
  public void SetLocalDigestForAsset(string asset_key, string digest)
  {
    if(digest == null)
    {
      return;
    }
    _local_asset_digests[asset_key] = digest;
  }

  /// <summary>
  /// Builds a flat JSON object by hand, adding a comma before every entry after the first, since
  /// the string is longer than "{" once an entry is written. Entries whose digest is the literal
  /// text "null" with its quotes are left out. Example: a-&gt;x and b-&gt;y give {"a":"x","b":"y"}.
  /// </summary>
  public string GetLocalDigestJsonRepresentation()
  {
    string json = "{";
    foreach(string key in _local_asset_digests.Keys)
    {
      if(_local_asset_digests[key] == "\"null\"")
      {
        continue;
      }
      if(json.Length > 1)
      {
        json += ",";
      }
      json += "\"" + key + "\":\"" + _local_asset_digests[key] + "\"";
    }
    json += "}";
    return json;
  }

  public string GetCloudDigestForAsset(string asset_key)
  {
    if(!_cloud_asset_digests.ContainsKey(asset_key))
    {
      return "_cloud_digest_missing_";
    }

    return _cloud_asset_digests[asset_key];
  }

  public static void Reset()
  {
    _spreadsheet_cache.Clear();
  }

  /// <summary>
  /// Reports the project's configuration state, not anything stored on this spreadsheet.
  /// </summary>
  public bool IsReady()
  {
    return ArborConfig.IsInitialized();
  }

  public static string sanitize_identifier(string identifier)
  {
    if(identifier == null)
      return null;
    if(identifier == "")
      return "";

    char[] invalid_chars = { '/', ':', '<', '>', '|', '\\', '~', '#', '%', '{', '^', '`', '[', ']'};
    foreach(char c in invalid_chars)
    {
      identifier = identifier.Replace(c, '_');
    }

    // If the extension check throws, the error is logged and the name is returned with only the
    // character replacements applied.
    try
    {
      if(Path.GetExtension(identifier).ToLowerInvariant() == ".mp3")
      {
        identifier = identifier + ".ogg";
      }
    }
    catch(Exception)
    {
      ArborDebug.LogError("Issue sanitizing identifier [" + identifier + "]");
    }

    return identifier;
  }

  public static int disk_json_retrieval_ops = 0;
  public static int resources_json_retrieval_ops = 0;
  public static int json_persist_ops = 0;
  static TimeSpan json_str_accumulation = new TimeSpan();
  static TimeSpan json_bytes_accumulation = new TimeSpan();

  /// <summary>
  /// Looks first in persistentDataPath/config, then in Resources under the name minus its last five
  /// characters, which assumes a .json suffix: "abc-items.json" loads resource "abc-items". When
  /// neither exists, it writes "{}" to the config path and returns it, so later calls read that
  /// file and DictFromJson turns it into an empty grid.
  /// </summary>
  public static string GetJsonFromDiskIfPossible(string identifier)
  {
    identifier = sanitize_identifier(identifier);
    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    string json_text_data = null;
    if(File.Exists(local_path))
    {
      json_text_data = File.ReadAllText(local_path);
      ++disk_json_retrieval_ops;
    }
    else
    {
      TextAsset localized_resource = null;
      localized_resource = Resources.Load<TextAsset>(identifier.Substring(0, identifier.Length-5));
      // Counts Resources attempts, not successful loads.
      ++resources_json_retrieval_ops;
      if(localized_resource != null)
      {
        json_text_data = localized_resource.text;
      }
      else
      {
        json_text_data = "{}";
        File.WriteAllText(local_path, json_text_data);
      }
    }

    return json_text_data;
  }

  /// <summary>
  /// Minifies before compressing. The gzip stream is opened with leaveOpen set to true and is
  /// disposed before ToArray, which flushes the gzip trailer while keeping the memory stream
  /// readable.
  /// </summary>
  private static byte[] CompressJson(string j)
  {
    j = JsonFormatter.Minify(j);
    using(var memoryStream = new MemoryStream())
    {
      using(var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
      {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(j);
        gzipStream.Write(bytes, 0, bytes.Length);
      }
      return memoryStream.ToArray();
    }
  }

  private static string DecompressJson(byte[] j)
  {
    using(GZipStream gzipStream = new GZipStream(new MemoryStream(j), CompressionMode.Decompress))
    {
     const int size = 4096;
     byte[] buffer = new byte[size];
     using (MemoryStream memoryStream = new MemoryStream())
     {
        int count = 0;
        // Reads 4096-byte chunks until Read returns 0, then decodes the whole output as UTF-8.
        do
        {
          count = gzipStream.Read(buffer, 0, size);
          if(count > 0)
          {
            memoryStream.Write(buffer, 0, count);
          }
        }while(count > 0);
        return System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
      }
    }
  }

  /// <summary>
  /// Writes the bytes when given and the text otherwise, overwriting any existing file. In the
  /// editor it also makes sure the project's Resources folder exists.
  /// </summary>
  public static void PersistJsonToDisk(string identifier, string data_str, byte[] data_b = null)
  {
    identifier = sanitize_identifier(identifier);
    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    if(data_b != null)
    {
      File.WriteAllBytes(local_path, data_b);
    }
    else
    {
      File.WriteAllText(local_path, data_str);
    }
    ++json_persist_ops;
    if(Application.isEditor)
    {
      string resources_dir = Application.dataPath + "/Resources";
      if (!System.IO.Directory.Exists(resources_dir))
      {
        System.IO.Directory.CreateDirectory(resources_dir);
       }
    }
  }

  public static void PersistBytesDataToDisk(string identifier, byte[] data)
  {
    identifier = sanitize_identifier(identifier);
    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    File.WriteAllBytes(local_path, data);
    if(Application.isEditor)
    {
      string resources_dir = Application.dataPath + "/Resources";
      if (!System.IO.Directory.Exists(resources_dir))
      {
        System.IO.Directory.CreateDirectory(resources_dir);
       }
    }
  }

  public static int byte_persist_ops = 0;
  public static int write_resources_sprite_ops = 0;
  public static int retrieval_resources_sprite_ops = 0;

  /// <summary>
  /// Raw bytes take priority. Otherwise the sprite's whole texture, not just the sprite's
  /// rectangle, is encoded as PNG, then tex is tried; with all three null, nothing is written.
  /// </summary>
  public static void PersistSpriteDataToDisk(string identifier, Sprite s, Texture2D tex, byte[] raw_data = null)
  {
    identifier = sanitize_identifier(identifier);
    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    if(raw_data != null)
    {
      File.WriteAllBytes(local_path, raw_data);
    }
    else
    {
      if(s != null)
      {
        File.WriteAllBytes(local_path, s.texture.EncodeToPNG());
      }
      else if(tex != null)
      {
        File.WriteAllBytes(local_path, tex.EncodeToPNG());
      }
    }

    if(Application.isEditor)
    {
      string resources_dir = Application.dataPath + "/Resources";
      if (!System.IO.Directory.Exists(resources_dir))
      {
        System.IO.Directory.CreateDirectory(resources_dir);
       }
    }
  }

  /// <summary>
  /// Loads only from Resources under the sanitized name and does not read the config folder; the
  /// counter rises only on a hit.
  /// </summary>
  public static Sprite GetSpriteFromDiskIfPossible(string identifier)
  {
    identifier = sanitize_identifier(identifier);
    string resource_path_identifier = identifier;
    Sprite r = Resources.Load<Sprite>(resource_path_identifier);
    if(r != null)
    {
      ++retrieval_resources_sprite_ops;
    }
    return r;
  }

  public static int byte_disk_retrieval_ops = 0;
  public static int byte_resources_retrieval_ops = 0;

  /// <summary>
  /// Returns null when the file is absent; the path is logged on every call.
  /// </summary>
  public static byte[] GetBytesFromDiskIfPossible(string identifier)
  {
    identifier = sanitize_identifier(identifier);

    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    ArborDebug.Log("Loading filepath [" + local_path + "]");
    if(File.Exists(local_path))
    {
      ++byte_disk_retrieval_ops;
      return File.ReadAllBytes(local_path);
    }
    return null;
  }

  public static bool DoesDataExist(string identifier)
  {
    identifier = sanitize_identifier(identifier);
    string local_path = ArborConfig.persistentDataPath() + "/config/" + identifier;
    return File.Exists(local_path);
  }

  /// <summary>
  /// Like the sprite loader, reads only from Resources and returns null on a miss.
  /// </summary>
  public static AudioClip GetAudioClipFromDiskIfPossible(string identifier)
  {
    identifier = sanitize_identifier(identifier);
    AudioClip r = Resources.Load<AudioClip>(identifier);
    return r;
  }

  /// <summary>
  /// Each wrapper below resolves the sheet with this spreadsheet's id. A missing sheet is logged
  /// and gives an empty string here, nothing for DBSet, a textureless zero-size sprite for
  /// DBSprite, null for GetSprite and GetClip, and the empty clip for DBClip.
  /// </summary>
  public string QueryDB(string key, string sheet_name)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(key + " " + sheet_name + " ArborConfig QueryDB : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return "";
    }
    return sheet.QueryDB(key);
  }

  public void DBSet(string key, string sheet_name, string val)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(key + " " + sheet_name + " " + val + " ArborConfig QueryDB : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return;
    }
    sheet.DBSet(key, val);
  }

  public Sprite DBSprite(string key, string sheet_name)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(key + " " + sheet_name + " ArborConfig QueryDB : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return Sprite.Create(null, new Rect(0, 0, 0, 0), new Vector2(0.0f, 0.0f), 100.0f);
    }
    return sheet.DBSprite(key);
  }

  public Sprite GetSprite(string link, string sheet_name)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(sheet_name + " " + spreadsheet_id + " ArborConfig GetSprite : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return null;
    }
    return sheet.GetSprite(link);
  }

  public AudioClip DBClip(string key, string sheet_name)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(spreadsheet_id + " " + sheet_name + " ArborConfig DBClip : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return ArborAudioManager2.GetEmptyAudioClip();
    }
    return sheet.DBClip(key);
  }

  public AudioClip GetClip(string link, string sheet_name)
  {
    ArborSheet sheet = ArborSheet.Get(sheet_name, spreadsheet_id);
    if(sheet == null)
    {
      ArborDebug.LogError(spreadsheet_id + " " + sheet_name + " ArborConfig GetClip : Desired sheet does not exist or is not yet ready. Please wait until the sheet is ready and try again. Use ArborConfig.IsInitializing to check.");
      return null;
    }
    return sheet.GetClip(link);
  }
}
