using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json.Linq;
using ArborJSON;
using Debug = UnityEngine.Debug;


public partial class ArborConfig{
	// Command Line parameters
	private static List<string> command_line_datums = new List<string>();
	/// <summary>
	/// returns only a copy, so don't bother trying to modify the command line.
	/// </summary>
	/// <returns></returns>
	public static List<string> GetCommandLineDatums() {
		// This is a new list on each call; changing it leaves the stored datums untouched.
		return new List<string>(command_line_datums);
	}/*end GetCommandLineDatums*/


	/// <summary>
	/// Gets whether or not the given string datum exists on the command line.
	/// </summary>
	/// <returns><c>true</c>, if command line datum exists was doesed, <c>false</c> otherwise.</returns>
	/// <param name="datum">Datum.</param>
	public static bool DoesCommandLineDatumExist(string datum) {
		// Stored datums are trimmed and lowercased, so the query is normalised the same way. Only
		// whole arguments match, not prefixes, and a null datum throws.
		return command_line_datums.Contains(datum.Trim().ToLowerInvariant());
	}/*end DoesCommandLineDatumExist*/
	

	/// <summary>
	/// Gets the config version.
	/// </summary>
	/// <returns>The config version.</returns>
	public static string GetConfigVersion() {
		// DateTime.Parse throws FormatException if the stored version is not a parseable date. The
		// result is formatted with the current culture, not the invariant one used to parse it.
		string json = ArborSpreadsheet.GetJsonFromDiskIfPossible("__version__.json");
		if(json == null) {
			ArborDebug.LogError("[ArborConfig.GetConfigVersion] Failed to retrieve __version__.json");
			return "<unknown_version>";
		}

		// json wil look like this
		// {
		//  version : timestamp
		// }
		ArborJSON.JSONNode json_object = ArborJSON.JSON.Parse(json);
		string version = json_object["version"].Value;
		DateTime time = DateTime.Parse(version, CultureInfo.InvariantCulture);
		return time.ToString();
	}/*end GetConfigVersion*/


	/// <summary>
	/// Gets the engine version.
	/// </summary>
	/// <returns>The engine version.</returns>
	public static string GetEngineVersion() {
		string json = ArborSpreadsheet.GetJsonFromDiskIfPossible("__engine_version__.json");
		if(json == null) {
			ArborDebug.LogError("[ArborConfig.GetConfigVersion] Failed to retrieve __engine_version__.json");
			return "<unknown_e_version>";
		}

		ArborJSON.JSONNode json_object = ArborJSON.JSON.Parse(json);
		string version = json_object["version"].Value;
		DateTime time = DateTime.Parse(version, CultureInfo.InvariantCulture);
		return time.ToString();
	}/*end GetEngineVersion*/


	/// <summary>
	/// Gets url base by either returning the default one, or by looking at the "pro-website" game meta data property and returning that.
	/// </summary>
	/// <returns>The url base.</returns>
	public static string GetUrlBase() {
		string default_url_base = "https://game-host.example/" + GetCurrentProjectShortcode() + "/";
		// When the running page's URL already contains the default host, the metadata website is
		// ignored.
		if(Application.absoluteURL != null && Application.absoluteURL.Contains("game-host.example")) {
			return default_url_base;
		}

		// This returns null and logs when metadata is not loaded or has no such key. The default
		// base is then used.
		string url = GetMetadataStringOfProject("pro-website");

		if(url != null && url != "") {
			// Callers append "assets/" directly, so the result always ends in exactly one added
			// slash. "site/abc" becomes "site/abc/", and "site/abc/" is left unchanged.
			if(url[url.Length-1] == '/') {
				return url;
			}
			return url + "/";
		}

		// use the default
		return default_url_base;
	}/*end GetUrlBase*/



	/// <summary>
	/// Call this on start of the game so we can get datums.
	/// </summary>
	public static void _InitCommandLineData() {
		// The list is cleared first so that re-initialising does not duplicate entries. The first
		// argument from GetCommandLineArgs is the program path.
		command_line_datums.Clear();

		string[] array_of_args = System.Environment.GetCommandLineArgs();
		foreach(string s in array_of_args) {
			command_line_datums.Add(s.Trim().ToLowerInvariant());
		}
	}/*end _InitCommandLineData*/



	/// <summary>
	/// Lets keep a locally cached version of persistant datapath so that it can be queried on the main thread or not without
	/// throwing exceptions.
	/// </summary>
	static string persistent_datapath = null;



	/// <summary>
	/// Gets persisten datapath roughly equivilant to Application.persistentDataPath but that can be run either on
	/// the main thread or another thread.
	/// </summary>
	/// <returns>The data path.</returns>
	public static string persistentDataPath() {
		// Only the first call reads the Unity property, so that first call must run on the main
		// thread. Later calls from other threads then return the cached string.
		if(persistent_datapath == null) {
			persistent_datapath = Application.persistentDataPath;
		}
		return persistent_datapath;
	}/*end persistentDataPath*/


	/// <summary>
	/// Gets the shortcode of the current project, taken from the last part of the application identifier, else from
	/// the product name, else defaulting to "esc".
	/// </summary>
	/// <returns>The current project shortcode.</returns>
	public static string GetCurrentProjectShortcode() {
		// The last identifier part is used only when there are exactly three parts and that part
		// is three characters long. For example, "com.studio.abc" gives "abc". Otherwise the
		// product name is used if it has three characters, else "esc".
		string[] identifier_parts = Application.identifier.Split('.');
		string shortcode = "";
		if(identifier_parts.Length == 3) {
			shortcode = identifier_parts[2];
		}

		if(shortcode == null || shortcode.Length != 3 || identifier_parts.Length < 3) {
			string product_name = Application.productName;
			if(product_name.Length == 3) {
				shortcode = product_name;
			}
			else {
				shortcode = "esc";
				ArborDebug.LogError("[ArborConfig.GetCurrentProjectShortcode] Failed to determine project shortcode. Forced to default to \"esc\"");
			}
		}

		return shortcode;
	}/*end GetCurrentProjectShortcode*/


	// ==================================================PER PROJECT META DATA
	static Dictionary<string, string> project_metadata_strings = new Dictionary<string, string>();
	static Dictionary<string, Texture2D> project_metadata_texture2d = new Dictionary<string, Texture2D>();
	static Dictionary<string, AudioClip> project_metadata_audio = new Dictionary<string, AudioClip>();

	/// <summary>
	/// This static initializer reads Application.persistentDataPath, which is a main-thread Unity
	/// API. The first use of ArborConfig must therefore happen on the main thread.
	/// </summary>
	readonly static string metadata_directory_path = Application.persistentDataPath + "/game_metadata";
	// =============================================END PER PROJECT META DATA





	/// <summary>
	/// Initializes default project metadata.
	/// </summary>
	/// <returns>The default project metadata.</returns>
	public static IEnumerator InitializeDefaultProjectMetadata() {
		// Only string entries count as initialized. A project whose metadata has only images or
		// audio would reload on every call.
		if(IsMetadataInitialized()) {
			yield break;
		}

		project_metadata_strings.Clear();
		project_metadata_texture2d.Clear();
		project_metadata_audio.Clear();

		// ensure metadata directory exists
		if(Directory.Exists(ArborConfig.metadata_directory_path) == false) {
			Directory.CreateDirectory(ArborConfig.metadata_directory_path);
		}



		// ==========================================
		// DEFAULT INITIALIZATION , LOAD FROM ONLINE,ELSE LOAD CACHED
		#region DEFAULT_INIT
		ArborDebug.Log("INIT METADATA");


		string url = "https://metadata-cdn.example/game_metadata.json";
		// The loop is entered only if a fresh ArborWebResult starts with error set. A retry is
		// used up only when a download fails and no cached copy exists; five such failures leave
		// metadata empty.
		int remaining_retries = 5;
		ArborWebResult download_result = new ArborWebResult();
		while(download_result.error && remaining_retries > 0) {
			string result = "";
			// the metadata is loaded from a global game_metadata.json for all the projects
			string file_path = ArborConfig.metadata_directory_path + "/game_metadata.json";

			yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(url, 
			                                                                 null, 
			                                                                 null,
			                                                                 null,
			                                                                 download_result,
			                                                                 5, 
			                                                                 20,
			                                                                 false,
			                                                                 true,
			                                                                 false),null,"");
			if(download_result.error == false) {
				result = download_result.text;
				File.WriteAllText(file_path, result);
			}
			else {
				ArborDebug.LogError("[ArborConfig.InitializeDefaultProjectMetadata] Error downloading metadata [" + download_result.text + "] from [" + url + "]");

				if(File.Exists(file_path)) {
					result = File.ReadAllText(file_path);
				}
				else {
					remaining_retries -= 1;
					continue;
				}
			}


			// A body of two characters or fewer, such as "{}", counts as failure. Metadata stays
			// empty, so IsMetadataInitialized is false and a later call tries again.
			if(result == null || result.Length <= 2) {
				ArborDebug.LogError("[ArborConfig.InitializeDefaultProjectMetadata] Failed to retrieve and load project metadata");
				yield break;
			}

			// JObject.Parse throws on malformed JSON, which ends this coroutine with an exception.
			var META_SYSTEM_JSON = JObject.Parse(result);

			// also get the shortcode
			string shortcode = ArborConfig.GetCurrentProjectShortcode();
			// The shared metadata file is keyed by project shortcode. A missing key aborts with
			// all three dictionaries empty.
			if(META_SYSTEM_JSON.ContainsKey(shortcode) == false) {
				Debug.LogError("[ArborConfig.InitializeDefaultProjectMetadata] Failed to find game shortcode key [" + shortcode + "] in metadata.");
				yield break;
			}
		   	
			JObject game_project_data = META_SYSTEM_JSON[shortcode].ToObject<JObject>();
			foreach(KeyValuePair<string, JToken> entry in game_project_data) {
				// entry.Key is the key
				string key = entry.Key;
				// entry.Value is the url or whatever
				string asset_url = entry.Value.ToObject<string>();
				// The kind of entry is decided by its last four characters, lowercased, so ".PNG"
				// matches. A value shorter than four characters throws
				// ArgumentOutOfRangeException. Anything that is not png, mp3 or ogg is kept as a
				// plain string.
				string extension = asset_url.Substring(asset_url.Length - 4, 4).ToLowerInvariant();

				ArborDebug.Log("Loading asset [" + asset_url + "] for game [" + shortcode + "]");

				if(extension == ".png") {
					string why_url = asset_url;
					Texture2D tex = null;

					// download
					var download_result2 = new ArborWebResult();
					yield return ArborCoroutine.ArborStartCoroutineAlt(
						           ArborWeb._Get(  why_url,
										 null,
										 null,
										 null,
										 download_result2,
										 5,
										 20,
						                 true,
						                 false,
										 true),null,"");
					string disk_url = ArborConfig.metadata_directory_path + "/" +  ArborSpreadsheet.sanitize_identifier(why_url);
					if(download_result2.error == false && download_result2.tex != null) {
						tex = download_result2.tex;

						// cache to disk
						File.WriteAllBytes(disk_url, download_result2.data);
					}
					else if(File.Exists(disk_url)) {
						// load it from disk
						byte[] loaded_data = File.ReadAllBytes(disk_url);
						// The 1x1 size is a placeholder. LoadImage resizes the texture to the
						// decoded image.
						tex = new Texture2D(1,1);
						tex.LoadImage(loaded_data);
					}

					if(tex != null) {
						project_metadata_texture2d[key] = tex;
					}
				}
				else if(extension == ".mp3" || extension == ".ogg") {
					// store audio for later
					extension = System.IO.Path.GetExtension(asset_url).ToLowerInvariant();
					UnityWebRequest download_request = null;
					ArborDebug.Log("Initialize metadata Audio : [" + asset_url + "]");
					if(extension == ".mp3") {
						continue;
					}
					if(extension == ".ogg") {
						download_request = UnityWebRequestMultimedia.GetAudioClip(asset_url, AudioType.OGGVORBIS);
					}

					ArborDebug.Log("Initialize metadata Audio 2 : [" + asset_url + "]");

					AudioClip loaded_clip = null;
					using(UnityWebRequest www = download_request) { 
						www.SendWebRequest();
						while (!www.isDone) { 
							yield return null; 
						} 



						if (www.isNetworkError || www.isHttpError) {
							ArborDebug.LogError("Issue loading clip at [" + asset_url + "] error : [" + www.error + "]");
						} else { 
							byte[] raw_data = www.downloadHandler.data; 
							try {
								loaded_clip = DownloadHandlerAudioClip.GetContent(www);
							}
							catch(Exception e) {
								ArborDebug.LogError("[ArborConfig.InitializeDefaultProjectMetadata] Failed to process downloaded audio clip [" + asset_url + "] msg [" + e.Message + "]");
							}
						}
					}



					// The clip is stored even when loading failed. The key then exists with a null
					// value, and GetMetadataAudioOfProject returns null without its warning.
					project_metadata_audio[key] = loaded_clip;
				}
				else {
					project_metadata_strings[key] = asset_url;
				}
			}

			// The loop exists only to retry the download; after one parsed file it stops.
			break;
		}

		ArborDebug.Log("INIT META INITIAL : " + IsMetadataInitialized().ToString());
		ArborDebug.Log("INIT METADATA END");
		#endregion
		// END DEFAULT INITIALIZATION , LOAD FROM ONLINE,ELSE LOAD CACHED
		// ============================================

	}/*end InitializeDefaultProjectMetadata*/



	/// <summary>
	/// Gets the metadata string of project, can also be used to retrieve asset links too. Will return null if the
	/// property does not exist.
	/// </summary>
	/// <returns>The metadata string of project.</returns>
	/// <param name="property_name">Property name.</param>
	public static string GetMetadataStringOfProject(string property_name) {
		// An empty dictionary is treated the same as uninitialized, and null is returned.
		if(project_metadata_strings == null || project_metadata_strings.Count <= 0) {
			ArborDebug.LogError("[ArborConfig] project metadata isn't initialized yet, or perhaps it failed to. Cannot get metadata property [" + property_name + "] of project [" + GetCurrentProjectShortcode() + "] We have this many metadata : " + project_metadata_strings.Count);
			return null;
		}

		if(!project_metadata_strings.ContainsKey(property_name)) {
			ArborDebug.LogError("[ArborConfig] project metadata for project [" + GetCurrentProjectShortcode() + "] doesn't have property named [" + property_name + "] We have this many metadata : " + project_metadata_strings.Count);
			foreach(string s in project_metadata_strings.Keys) {
				ArborDebug.LogError("We have : [" + s + "]");
			}
			return null;
		}



		return project_metadata_strings[property_name];
	}/*end GetMetadataStringOfProject*/
	

	/// <summary>
	/// Gets the metadata image of project. If the property does not exist this returns the default error image
	/// instead of throwing an exception.
	/// </summary>
	/// <returns>The metadata image of project.</returns>
	/// <param name="property_name">Property name.</param>
	public static Texture2D GetMetadataImageOfProject(string property_name) {
		if(!project_metadata_texture2d.ContainsKey(property_name)) {
			ArborDebug.LogError("[ArborConfig.GetMetadataImageOfProject] Failed to obtain metadata image for project [" + GetCurrentProjectShortcode() + "] [" + property_name + "]");
			foreach(string s in project_metadata_texture2d.Keys) {
				ArborDebug.LogError(" we have this [" + s + "]");
			}
			// This fallback depends on SpriteBank holding "default_error_image".
			return SpriteBank.GetSprite("default_error_image").texture;
		}

		return project_metadata_texture2d[property_name];
	}/*end GetMetadataImageOfProject*/



	/// <summary>
	/// Exists the metadata image of project.
	/// </summary>
	/// <returns>The metadata image of project.</returns>
	/// <param name="property_name">Property name.</param>
	public static bool ExistsMetadataImageOfProject(string property_name) {
		return project_metadata_texture2d.ContainsKey(property_name);
	}/*end ExistsMetadataImageOfProject*/


	/// <summary>
	/// Gets the metadata audio of project.
	/// </summary>
	/// <returns>The metadata audio of project.</returns>
	/// <param name="property_name">Property name.</param>
	public static AudioClip GetMetadataAudioOfProject(string property_name) {
		// A missing key logs a warning; a key stored with a null clip returns null silently.
		if(project_metadata_audio.ContainsKey(property_name)) {
			return project_metadata_audio[property_name];
		}
		else {
			ArborDebug.LogWarning("GetMetadataAudioOfProject FAIL to get [" + property_name + "]");
		}

		return null;
	}/*end GetMetadataAudioOfProject*/


	/// <summary>
	/// Debugs the dump audio metadata.
	/// </summary>
	public static void DebugDumpAudioMetadata() {
		foreach(string k in project_metadata_audio.Keys) {
			ArborDebug.Log("we have [" + k + "] = [" + project_metadata_audio[k] + "]");
		}
	}/*end DebugDumpAudioMetadata*/


	/// <summary>
	/// Builds the header list.
	/// </summary>
	/// <returns>The header list.</returns>
	/// <param name="query">Query.</param>
	/// <param name="x_range">X range.</param>
	/// <param name="y">The y coordinate.</param>
	public static List<string> BuildHeaderList(ArborSpreadsheetQuery query, int x_range, int y) {
		List<string> output_headers = new List<string>();
		// Row y is read from column 0 until the first empty string. Headers after a gap are
		// dropped, and a null cell is added rather than ending the list.
		for(int x=0; x<x_range; x++) {
			string s = query.GetString(x,y);
			if(s == "") {
				break;
			}

			output_headers.Add(s);
		}
		return output_headers;
	}/*end BuildHeaderList*/








	static bool initialized = false;



	static float completion_percentage = 0;
	static string completion_message = "";

	/// <summary>
	/// Determines if is initialized.
	/// </summary>
	/// <returns><c>true</c> if is initialized; otherwise, <c>false</c>.</returns>
	public static bool IsInitialized() {
		return initialized;
	}/*end IsInitialized*/




	/// <summary>
	/// Determines if is metadata initialized.
	/// </summary>
	/// <returns><c>true</c> if is metadata initialized; otherwise, <c>false</c>.</returns>
	public static bool IsMetadataInitialized() {
		return project_metadata_strings != null && project_metadata_strings.Count > 0;
	}/*end IsMetadataInitialized*/






	/// <summary>
	/// Sets the completion percentage.
	/// </summary>
	/// <param name="f">F.</param>
	public static void SetCompletionPercentage(float f) {
		ArborDebug.Log("SET COMP " + f);
		completion_percentage = f;

	}/*end SetCompletionPercentage*/
	
	/// <summary>
	/// Sets the completion message.
	/// </summary>
	/// <param name="s">S.</param>
	public static void SetCompletionMessage(string s) {
		completion_message = s;
	}/*end SetCompletionMessage*/
	

	/// <summary>
	/// Gets the completion percentage.
	/// </summary>
	/// <returns>The completion percentage.</returns>
	public static float GetCompletionPercentage() {
		return completion_percentage;
	}/*end GetCompletionPercentage*/
	

	/// <summary>
	/// Gets the completion message.
	/// </summary>
	/// <returns>The completion message.</returns>
	public static string GetCompletionMessage() {
		return completion_message;
	}/*end GetCompletionMessage*/





	static Action on_refreshed;
	/// <summary>
	/// Registers the on refreshed callback.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public static void RegisterOnRefreshedCallback(Action callback) {
		// If already initialized, the callback runs immediately and again after each later
		// refresh. Registering the same delegate twice makes it run twice.
		on_refreshed += callback;
		if(IsInitialized()) {
			callback();
		}
	}/*end RegisterOnRefreshedCallback*/



	/// <summary>
	/// Un-Registers the on refreshed callback.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public static void UnRegisterOnRefreshedCallback(Action callback) {
		on_refreshed -= callback;
	}/*end UnRegisterOnRefreshedCallback*/








	static List<string> failed_refresh_assets = new List<string>();

	/// <summary>
	/// Tells us if we are currently initializing.
	/// </summary>
	static bool initializing = false;

	static bool finished_downloading_assets = false;
	static int assets_to_download = 0;
	static int max_download_coroutines_allowed = 15;
	static int current_download_coroutines_running = 0;
	static bool finished_deleting_assets = false;
	static Dictionary<string, List<AudioClip>> audio_clip_dbs = new Dictionary<string, List<AudioClip>>();
	static Dictionary<string, Dictionary<int, Dictionary<string,string>>> _large_database_cache = new Dictionary<string, Dictionary<int, Dictionary<string,string>>>();
	static Dictionary<string, Dictionary<string, Dictionary<string,string>>> _large_database_cache_str = new Dictionary<string, Dictionary<string, Dictionary<string,string>>>(); 


	



	/// <summary>
	/// Initializes the config, syncing it with the cloud and loading all assets.
	/// </summary>
	/// <param name="spreadsheet_id">Spreadsheet identifier.</param>
	/// <param name="callback">Callback.</param>
	public static void Initialize(string spreadsheet_id, DelegateArborConfigRefreshResultParam callback, string alternative_mod = null) {
		ArborDebug.Log("[ArborConfig] Initializing Game");

		// try to exit if we are already initializing tho.
		if(initializing == true) {
			ArborDebug.Log("[ArborConfig] Error : Attempted to Initialize while we were already initializing.");
			return;
		}
		initializing = true;
		initialized = false;

		// lucky stopwatch stuff
		Stopwatch initialization_performance_stopwatch = new Stopwatch();
		initialization_performance_stopwatch.Start();

		// All caches are emptied before any download. Until initialized is set again, lookups fail
		// or see empty data.
		ArborSpreadsheet.Reset();
		ArborSheet.Reset();
		// copying assets
		finished_downloading_assets = false;
		finished_deleting_assets = false;
		failed_refresh_assets = new List<string>();
		audio_clip_dbs = new Dictionary<string, List<AudioClip>>();
		_large_database_cache = new Dictionary<string, Dictionary<int, Dictionary<string,string>>>();
		_large_database_cache_str = new Dictionary<string, Dictionary<string, Dictionary<string,string>>>();


		// cache
		ArborSpreadsheet._spreadsheet_cache = new Dictionary<string, ArborSpreadsheet>();
		ArborSpreadsheet.disk_json_retrieval_ops = 0;
		ArborSpreadsheet.resources_json_retrieval_ops = 0;
		ArborSpreadsheet.json_persist_ops = 0;

		ArborSpreadsheet.byte_persist_ops = 0;
		ArborSpreadsheet.write_resources_sprite_ops = 0;
		ArborSpreadsheet.retrieval_resources_sprite_ops = 0;
		ArborSpreadsheet.byte_disk_retrieval_ops = 0;
		ArborSpreadsheet.byte_resources_retrieval_ops = 0;

		ArborSheet.atlas_edit_ops = 0;
		ArborSheet._sheet_cache = new Dictionary<string, ArborSheet>();
		ArborSheet._image_cache = new Dictionary<string, Sprite>();
		ArborSheet._audio_cache = new Dictionary<string, AudioClip>();


		assets_to_download = 0;
		audio_clip_dbs.Clear();
		_large_database_cache.Clear();
		_large_database_cache_str.Clear();



		// ensure we have the directory structure on disk
		string parent_directory_path = ArborConfig.persistentDataPath() + "/config/";
		if(Directory.Exists(parent_directory_path) == false) {
			Directory.CreateDirectory(parent_directory_path);
		}



		// Progress bands: 0 to 0.2 is the sync check, 0.2 to 0.5 downloads, 0.5 to 0.8 local
		// loads, 0.8 to 1.0 atlases, and 1.0 means complete.
		ArborConfig.SetCompletionPercentage(0);
		ArborConfig.SetCompletionMessage("");
		ArborConfig.SetCompletionPercentage(0.02f);
		ArborConfig.SetCompletionMessage("Checking Defaults...");





		// This is set only on the full sync path. Null tells load_required_assets to fall back to
		// every key in the local manifest.
		List<string> assets_requiring_load = null;

		// The caller's callback can run twice per Initialize: once here with a result, whether the
		// sync succeeded or exited early, and again with null when the whole refresh finishes.
		System.Action<ArborConfigRefreshResult> on_done = (result) => {
			initialization_performance_stopwatch.Stop();
			ArborDebug.Log("[ArborConfig] Refresh concluded in " + (initialization_performance_stopwatch.ElapsedMilliseconds / 1000.0f) + " seconds due to " + result.message);

			if(callback != null) {
				callback(result);
			}
		};



		// Syncs the local cache with the cloud version, downloading whatever changed.
		IEnumerator sync_with_cloud() {
			// Metadata must be loaded before building URLs, because the URL base and
			// spreadsheet_id both come from it.
			if(ArborConfig.IsMetadataInitialized() == false) {
				yield return ArborCoroutine.ArborStartCoroutineAlt(ArborConfig.InitializeDefaultProjectMetadata(), null, "");
			}

			ArborConfig.SetCompletionPercentage(0.05f);
			ArborDebug.Log("[ArborConfig] Comparing local and cloud version");
			ArborConfig.SetCompletionMessage("Comparing local and cloud version");

			ArborWebResult version_result = new ArborWebResult();
			string url = ArborConfig.GetUrlBase() + "assets/" + ArborConfig.GetMetadataStringOfProject("spreadsheet_id") + "-__version__.json";
			yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(url, null, null, null, version_result, 5, 20, false, true, false), null, "ArborConfig");

			ArborConfig.SetCompletionPercentage(0.1f);
			ArborConfig.SetCompletionMessage("Performing Sync Check");
			// A frame is yielded only in the foreground, so progress can draw; in the background
			// the steps run back to back.
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			CloudSyncCheckResult sync_check_result = ArborConfig.IsCloudSyncNecessary(version_result.text);
			ArborDebug.Log("Local version : [" + sync_check_result.local_version + "]");
			ArborDebug.Log("Cloud version : [" + sync_check_result.cloud_version + "]");
			ArborConfig.SetCompletionPercentage(0.15f);

			// Returning from sync_with_cloud on any early exit does not stop the refresh.
			// cloud_connection_refresh_coroutine still loads assets and atlases, and because
			// assets_requiring_load is still null it loads everything in the local manifest.
			if(version_result.error) {
				on_done(new ArborConfigRefreshResult(false, sync_check_result.local_version, "Failed to download cloud version file : " + version_result.text + "from [" + url + "]", url, new List<string>(), new List<string>(), new List<string>()));
				ArborDebug.LogError("ISSUE 0");
				yield break;
			}

			// The sync is skipped only when the cloud version text matches the local file
			// character for character.
			if(sync_check_result.cloud_sync_necessary == false) {
				on_done(new ArborConfigRefreshResult(false, sync_check_result.local_version, "Local config is in-sync with cloud config.", url, new List<string>(), new List<string>(), new List<string>()));
				ArborConfig.SetCompletionPercentage(0.2f);
				yield break;
			}

			ArborConfig.SetCompletionMessage("Checking Manifests");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			ArborDebug.Log("[ArborConfig] Checking Manifests.");
			ArborWebResult asset_manifest_download_result = new ArborWebResult();
			url = ArborConfig.GetUrlBase() + "assets/" + ArborConfig.GetMetadataStringOfProject("spreadsheet_id") + "-__asset_manifest__.json";
			yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(url, null, null, null, asset_manifest_download_result, 5, 20, false, true, false), null, "ArborConfig");
			if(asset_manifest_download_result.error) {
				on_done(new ArborConfigRefreshResult(false, sync_check_result.local_version, "Failed to download cloud asset manifest : " + asset_manifest_download_result.text, url, new List<string>(), new List<string>(), new List<string>()));
				ArborDebug.LogError("ISSUE 1");
				yield break;
			}

			ArborConfig.SetCompletionMessage("Getting Local Manifest");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			string local_manifest_text = ArborConfig.GetLocalManifest();
			ArborJSON.JSONNode local_manifest = null;
			ArborJSON.JSONNode cloud_manifest = null;
			ArborDebug.Log("==================================================================MANIFESTS");
			ArborDebug.Log("Local");
			ArborDebug.Log(local_manifest_text);
			ArborDebug.Log("Cloud");
			ArborDebug.Log(asset_manifest_download_result.text);

			try {
				local_manifest = ArborJSON.JSON.Parse(local_manifest_text);
			}
			catch(Exception e) {
				on_done(new ArborConfigRefreshResult(false, sync_check_result.local_version, "Local Manifest Loading Failed : " + e.Message, url, new List<string>(), new List<string>(), new List<string>()));
				yield break;
			}

			try {
				cloud_manifest = ArborJSON.JSON.Parse(asset_manifest_download_result.text);
			}
			catch(Exception e) {
				on_done(new ArborConfigRefreshResult(false, sync_check_result.local_version, "Local Manifest Loading Failed : " + e.Message, url, new List<string>(), new List<string>(), new List<string>()));
				yield break;
			}

			AssetManifestSyncResult manifest_sync_result = ArborConfig.CompareManifests(local_manifest, cloud_manifest);
			ArborConfig.SetCompletionPercentage(0.2f);
			ArborConfig.SetCompletionMessage("Reconciling Manifests");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			finished_downloading_assets = false;
			finished_deleting_assets = false;
			failed_refresh_assets.Clear();

			ArborDebug.Log("[Manifest Sync Result] Assets to download : " + manifest_sync_result.assets_to_download.Count.ToString() + " assets to update : " + manifest_sync_result.assets_to_update.Count.ToString());
			ArborConfig.SetCompletionMessage("Downloading Assets");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			// Downloads run concurrently and are not awaited here; the wait loop below blocks on
			// the flags instead. Union removes any key that appears in both the download and
			// update lists.
			ArborCoroutine.ArborStartCoroutineLightweight(ArborConfig.DownloadAssets(new List<string>(manifest_sync_result.assets_to_download.Union(manifest_sync_result.assets_to_update))));

			ArborConfig.SetCompletionMessage("Deleting Assets");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			ArborCoroutine.ArborStartCoroutine(ArborConfig.DeleteAssets(manifest_sync_result.assets_to_delete), null, "");
			ArborDebug.Log(manifest_sync_result);
			ArborDebug.Log("WHOA WHAT 1.5");

			// Both flags must flip for the refresh to continue. Every exit path of every download
			// coroutine must decrement assets_to_download, or this wait never ends.
			while(finished_deleting_assets == false || finished_downloading_assets == false) {
				yield return null;
			}

			ArborDebug.Log("WHOA WHAT 2");
			ArborDebug.Log("Done waiting for assets to finish.");
			ArborConfig.SetCompletionMessage("Writing Metadata to Disk");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			// The version and manifest are written only after every download and the delete step
			// have signalled completion. A refresh that stops before this point keeps the old
			// local version, so the next run syncs again.
			ArborSpreadsheet.PersistJsonToDisk("__version__.json", sync_check_result.cloud_version, null);
			ArborSpreadsheet.PersistJsonToDisk("__asset_manifest__.json", asset_manifest_download_result.text, null);

			// Only unchanged local assets are loaded from disk. Downloaded ones were put into the
			// caches as they arrived.
			assets_requiring_load = manifest_sync_result.existing_assets_needing_load;
			on_done(new ArborConfigRefreshResult(true, sync_check_result.local_version, "Testing Conclusion", null, manifest_sync_result.assets_to_download, manifest_sync_result.assets_to_update, manifest_sync_result.assets_to_delete));
		}



		// Loads the assets that are already present locally.
		IEnumerator load_required_assets() {
			if(assets_requiring_load == null) {
				ArborConfig.SetCompletionMessage("Determining local assets");
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }

				assets_requiring_load = ArborConfig.GetLocalAssets();
			}

			yield return ArborCoroutine.ArborStartCoroutineAlt(ArborConfig.LoadAssets(assets_requiring_load), null, "");
		}



		// Refresh things relating to connectivity to the cloud back-end and the assets therein.
		IEnumerator cloud_connection_refresh_coroutine() {
			// This raises the async loading priority for the rest of the session; nothing here
			// lowers it again.
			Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;

			Stopwatch init_stopwatch = new Stopwatch();
			init_stopwatch.Start();

			yield return ArborCoroutine.ArborStartCoroutineAlt(sync_with_cloud(), null, "");

			Stopwatch asset_loading_stopwatch = new Stopwatch();
			asset_loading_stopwatch.Start();

			ArborConfig.SetCompletionMessage("Loading Assets");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			yield return ArborCoroutine.ArborStartCoroutineAlt(load_required_assets(), null, "");
			asset_loading_stopwatch.Stop();
			ArborDebug.Log("[ArborConfig] All loading complete in " + (asset_loading_stopwatch.ElapsedMilliseconds / 1000.0f) + " seconds.");

			Stopwatch atlas_stopwatch = new Stopwatch();
			atlas_stopwatch.Start();
			// Atlases are applied after all loading, so atlas JSON and textures from both
			// downloads and disk are present.
			yield return ArborCoroutine.ArborStartCoroutineAlt(ArborConfig.ApplyImageAtlases(), null, "");
			atlas_stopwatch.Stop();
			ArborDebug.Log("[ArborConfig] Atlas application complete in " + (atlas_stopwatch.ElapsedMilliseconds / 1000.0f) + " seconds.");

			init_stopwatch.Stop();
			ArborDebug.Log("[ArborConfig] All Initialization Complete in " + (init_stopwatch.ElapsedMilliseconds / 1000.0f) + " seconds.");

			ArborConfig.SetCompletionPercentage(1.0f);
			ArborConfig.SetCompletionMessage("Loading Complete");
			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			// initialized is set only after atlases are applied, and initializing is cleared only
			// after on_refreshed and the callback have run. An Initialize call made from inside
			// either callback is therefore ignored.
			initialized = true;

			ArborDebug.Log("LOADING SCENE CONFIG REFRESH [Prior to calling on_refreshed callback]");
			if(on_refreshed != null) {
				ArborDebug.Log("LOADING SCENE CONFIG REFRESH [Calling on_refreshed callback]");
				on_refreshed();
			}

			if(callback != null) {
				callback(null);
			}

			initializing = false;
		}



		#region INIT
		// This starts a coroutine, so Initialize returns before any of the refresh has happened.
		ArborCoroutine.ArborStartCoroutine(cloud_connection_refresh_coroutine(), null, "");
		#endregion
	}/*end Initialize*/
}
