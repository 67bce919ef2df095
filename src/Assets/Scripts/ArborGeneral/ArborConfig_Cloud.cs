using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;
using System.IO;
using System;
using System.Globalization;
using Google.Protobuf.Collections;
using System.Linq;
using Image = UnityEngine.UI.Image;
using System.Text;
using ArborJSON;


/// <summary>
/// ArborConfig - cloud syncing, asset loading and lookups.
/// </summary>
public partial class ArborConfig {


	class CloudSyncCheckResult {
		public bool cloud_sync_necessary;
		public string local_version;
		public string cloud_version;
	}//end class CloudSync~



	class AssetManifestSyncResult {
		public List<string> assets_to_download = new List<string>();
		public List<string> assets_to_update = new List<string>();
		public List<string> assets_to_delete = new List<string>();

		// assets that exist that we just need to load.
		public List<string> existing_assets_needing_load = new List<string>();

		public override string ToString() {
			string x = "";

			// show what needs to be updated
			x += "{\"assets_to_download\":[";
			for(int i=0; i<assets_to_download.Count; i++) {
				string m = assets_to_download[i];
				if(i < assets_to_download.Count-1) {
					x += "\"" + m + "\",";
				}
				else {
					x += "\"" + m + "\"],";
				}
			}

			x += "{\"assets_to_update\":[";
			for(int i=0; i<assets_to_update.Count; i++) {
				string m = assets_to_update[i];
				if(i < assets_to_update.Count-1) {
					x += "\"" + m + "\",";
				}
				else {
					x += "\"" + m + "\"],";
				}
			}

			// delete too
			x += "{\"assets_to_delete\":[";
			for(int i=0; i<assets_to_delete.Count; i++) {
				string m = assets_to_delete[i];
				if(i < assets_to_delete.Count-1) {
					x += "\"" + m + "\",";
				}
				else {
					x += "\"" + m + "\"]";
				}
			}
			x += "}";



			return x;
		}
	}





	// Gets the local asset manifest, generating it from the resources-packaged one (or from scratch) if it isn't on disk yet.
	static string GetLocalManifest() {
		string json = ArborSpreadsheet.GetJsonFromDiskIfPossible("__asset_manifest__.json");

		// Let's try to generate the local manifest based on the ~provided assets if it doesn't exist, and save a copy to disk if we have to.
		if(json == null)
		{
			ArborDebug.Log("Generating local manifest");

			// load the manifest :D
			TextAsset text = Resources.Load<TextAsset>("__asset_manifest__");

			if(text != null) {
				ArborDebug.Log("Generating initial local manifest from resources-packaged one.");

				json = text.text;
			}
			else {
				ArborDebug.Log("Generating initial local manifest from scratch. Could not find resources-packaged manifest.");
				json = "{}";
			}

			// The fallback order is disk, then the Resources copy, then "{}". With "{}", every
			// cloud asset counts as new.
			ArborSpreadsheet.PersistJsonToDisk("__asset_manifest__", json);
		}

		return json;
	}/*end GetLocalManifest*/




	/// <summary>
	/// Only the manifest keys are returned; the version values are ignored.
	/// </summary>
	static List<string> GetLocalAssets() {
		string json_text = GetLocalManifest();
		ArborJSON.JSONNode manifest = ArborJSON.JSON.Parse(json_text);

		List<string> output = new List<string>();
		foreach(string key in manifest.Keys) {
			output.Add(key);
		}
		return output;
	}/*end GetLocalAssets*/



	// This determines whether or not the metadata is in-sync
	static CloudSyncCheckResult IsCloudSyncNecessary(string cloud_version_file_text) {
		// Make sure that the local spreadsheet database is actually in our persistantdatapath first.
		string local_version = ArborSpreadsheet.GetJsonFromDiskIfPossible("__version__.json");
		
		// With no local version file, a fixed placeholder is written, so any real cloud version
		// triggers a full sync.
		if(local_version == null) {
			// It seems that we don't have an internal cache of that version file, poss it hasn't been downloaded yet so it just shows null
			local_version = "{\"version\":\"2020-01-12 01:22:53.554365\"}";
			ArborSpreadsheet.PersistJsonToDisk("__version__", local_version);
		}
		
		CloudSyncCheckResult output = new CloudSyncCheckResult();
		
		// This is a raw text comparison, so whitespace differences force a sync. A failed
		// download's error text also differs.
		if(cloud_version_file_text != local_version) {
			output.cloud_sync_necessary = true;
		}
		

		output.local_version = local_version;
		output.cloud_version = cloud_version_file_text;
		
		return output;
	}//end IsCloudSyncNecessary





	// Determines what the local app needs to do in order to bring the local copy in-sync with the most recent version.
	// At end we'll write the new version to disk, and that will display the local version with the localdata from 
	// this cloud refresh ofc.
	static AssetManifestSyncResult CompareManifests(ArborJSON.JSONNode local_manifest, ArborJSON.JSONNode cloud_manifest) {
		AssetManifestSyncResult output = new AssetManifestSyncResult();

		Dictionary<string, string> keys_to_versions_on_cloud = new Dictionary<string, string>();
		Dictionary<string, string> keys_to_versions_on_local = new Dictionary<string, string>();


		foreach(ArborJSON.JSONNode m in cloud_manifest.Keys) {
			keys_to_versions_on_cloud[(string)m] = cloud_manifest[(string)m];
		}

		foreach(ArborJSON.JSONNode m in local_manifest.Keys) {
			keys_to_versions_on_local[(string)m] = local_manifest[(string)m];
		}






		// check for updates and stuff
		foreach(string key in keys_to_versions_on_cloud.Keys) {
			string file_extension = System.IO.Path.GetExtension(key).ToLowerInvariant();

			// it doesn't exist on local, let's update it!
			if(!keys_to_versions_on_local.ContainsKey(key)) {
				output.assets_to_download.Add(key);

				// Keys containing "%" are only logged; they are still downloaded.
				if(key.Contains("%")) {
					ArborDebug.Log("FOUND ILLEGAL CHAR : [" + key + "]");
				}
			}
			else {
				// it does exist though, check the version number, if it differs, report it to be updated.
				if(keys_to_versions_on_cloud[key] != keys_to_versions_on_local[key]) {
					output.assets_to_update.Add(key);
				}
			}
		}

		// check for deletions
		foreach(string key in keys_to_versions_on_local.Keys) {
			// it doesn't exist on cloud, let's delete it!
			if(!keys_to_versions_on_cloud.ContainsKey(key)) {
				output.assets_to_delete.Add(key);
			}
		}

		// build file
		foreach(string key in keys_to_versions_on_local.Keys) {	
			// Loaded from disk: local keys that are in none of the download, update or delete
			// lists.
			if(!output.assets_to_delete.Contains(key) && !output.assets_to_update.Contains(key) && !output.assets_to_download.Contains(key)) {
				output.existing_assets_needing_load.Add(key);
			}
		}

		ArborDebug.Log("COMPARE MANIFESTS Download : " + output.assets_to_download.Count + " update : " + output.assets_to_update.Count + " delete : " + output.assets_to_delete.Count + " others just needing load : " + output.existing_assets_needing_load.Count);
		return output;
	}//end CompareManifests~






	static IEnumerator DownloadAssets(List<string> assets) {
		// This overrides the field's initial value of 15, so at most 12 downloads run at once.
		max_download_coroutines_allowed = 12;
		// Every download coroutine must decrement both counters exactly once on every exit path.
		// The throttle and the final wait both depend on it.
		current_download_coroutines_running = 0;

		assets_to_download = assets.Count;
		ArborDebug.Log("WHOA WHAT 1.65");
		// process assets
		foreach(string asset in assets) {
			// make sure we don't spawn too many co-routines.


			while(current_download_coroutines_running >= max_download_coroutines_allowed) {
				ArborDebug.Log("WHOA WHAT CURRENT RUNNING [" + current_download_coroutines_running + "]");
				// The download band is 0.2 to 0.5. With 40 assets and 10 left, 1 - 10/40 = 0.75,
				// giving 0.2 + 0.225 = 0.425. An empty list skips both loops, so there is no
				// division by zero.
				float overall_percentage_completion = 1.0f - ((float)assets_to_download / (float)assets.Count);
				ArborConfig.SetCompletionPercentage(0.2f + (overall_percentage_completion * 0.3f));
				yield return null;
			}
			
			// count it for yourself
			current_download_coroutines_running++;
			ArborDebug.Log("WHOA WHAT CURRENT RUNNING X [" + current_download_coroutines_running + "/" + max_download_coroutines_allowed + "]");

			ArborConfig.SetCompletionMessage("Downloading Assets " + (assets.Count - assets_to_download) + " / " + assets.Count);

			if(ArborConfigManager.IsInBackground() == false) { yield return null; }


			string extension = System.IO.Path.GetExtension(asset).ToLowerInvariant();
			if(extension == ".png") {
				ArborDebug.Log("WHOA WHAT PNG");
				ArborCoroutine.ArborStartCoroutineLightweight(DownloadImage(asset));
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }
			}
			else if(extension == ".mp3" || extension == ".ogg") {
				ArborDebug.Log("WHOA WHAT MP3");
				ArborCoroutine.ArborStartCoroutineLightweight(DownloadAudio(asset, streampls:true, compresspls:false));
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }
			}
			else if(extension == ".yarn") {
				ArborDebug.Log("WHOA WHAT YARN");
				ArborCoroutine.ArborStartCoroutineLightweight(DownloadYarn(asset));
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }
			}
			else if(extension == ".json") {
				ArborDebug.Log("WHOA WHAT JSON");
				ArborCoroutine.ArborStartCoroutineLightweight(DownloadSheet(asset));
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }
			}
			else {
				// Extensions other than png, mp3, ogg, yarn and json are counted as done without
				// downloading. A ".jpg" is never fetched here, even though LoadAsset can read one.
				assets_to_download -= 1;
				current_download_coroutines_running -= 1;
			}
		}

		// let this co-routine live until all of its children are done.
		ArborDebug.Log("WHOA WHAT 1.9");
		while(assets_to_download > 0) {
			float overall_percentage_completion = 1.0f - ((float)assets_to_download / (float)assets.Count);
			ArborConfig.SetCompletionPercentage(0.2f + (overall_percentage_completion * 0.3f));
			yield return null;
		}

		ArborDebug.Log("Finished downloading all assets...");
		finished_downloading_assets = true;
	}//end DownloadAssets~





	static IEnumerator DownloadSheet(string asset_key) {
		string url = GetUrlBase() + "assets/" + asset_key;
		string downloaded_text = null;


		var sheet_download_result = new ArborWebResult();
		yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(  url, 
		                                                                  null,
		                                                                  null,
																		  null,
		                                                                  sheet_download_result,
		                                                                  max_attempts:5, 
		                                                                  timeout:20,
		                                                                  false,
		                                                                  true,
																		  true), null, "ArborConfig");
		// A failed sheet is not cached or persisted and is not added to failed_refresh_assets.
		if(sheet_download_result.error == true) {
			ArborDebug.LogError("[ArborConfig.DownloadSheet] Failed to download sheet [" + asset_key + "] at " + url + " message : " + sheet_download_result.text);

			assets_to_download -= 1;
			current_download_coroutines_running -= 1;
			yield break;
		}

		downloaded_text = sheet_download_result.text;
		// for png bro
		downloaded_text = downloaded_text.Replace(".PNG", ".png");
		// Keys containing "__atlas__" hold sprite rectangles for ApplyImageAtlases; every other
		// key is parsed as a sheet.
		if(asset_key.Contains("__atlas__")) {
			ArborSheet.image_atlas_manifest_mappings[asset_key] = downloaded_text;
		}
		else {
			ArborSheet._sheet_cache[asset_key] = new ArborSheet(asset_key, downloaded_text);
		}

		// Persist to disk.
		ArborSpreadsheet.PersistJsonToDisk(asset_key, downloaded_text, sheet_download_result.data);

		current_download_coroutines_running -= 1;
		assets_to_download -= 1;
	}//end DownloadSheet~





	static IEnumerator DownloadImage(string asset_key) {
		string image_link = GetUrlBase() + "assets/" + asset_key;
		Texture2D tex = null;

		var result = new ArborWebResult();

		ArborDebug.Log("[Download Image] " + image_link);

		yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(  image_link, 
		                                      null,
		                                      null,
		                                      null,
		                                      result,
		                                      5, 
		                                      0,
		                                      true,
		                                      false,
		                                      true),null,"");

		if(result.error == true) {
			// failed to download.
			ArborDebug.LogError("[ArborConfig] Failed to download update for [" + asset_key + "] [" + image_link + "] [" + result.text + "]");
			failed_refresh_assets.Add(asset_key);
		}
		else {
			tex = result.tex;
		}



		// before we write it to disk, use hte sanitize function like in the web code to consistenly sanitize.
		image_link = ArborSpreadsheet.sanitize_identifier(image_link);


		// FOR THEORETICALLY DOWNLOADED NEW ASSETS, make sure you write them to disk with their corrected name and you add them
		// to the main dictionary index right away
		if(tex != null) {
			// The texture is keyed by the plain asset key, which is what ApplyImageAtlases derives
			// from atlas manifest names.
			ArborSheet.image_atlas_texture_mappings[asset_key] = tex;
			ArborSpreadsheet.PersistSpriteDataToDisk(asset_key, s:null, tex:tex, raw_data:result.data);


		}
		else {
			ArborDebug.Log("[Download Image] Failed for " + image_link);
		}

		assets_to_download -= 1;
		current_download_coroutines_running -= 1;
	}//end DownloadImage~



	static IEnumerator DownloadYarn(string asset_key) {
		string yarn_link = GetUrlBase() + "assets/" + asset_key;
		string yarn_content = null;

		var result = new ArborWebResult();

		ArborDebug.Log("[Download Yarn] " + yarn_link);
		yield return ArborCoroutine.ArborStartCoroutineAlt(ArborWeb._Get(  yarn_link, 
		                                                                  null,
		                                                                  null,
																		  null,
		                                                                  result,
		                                                                  max_attempts:5, 
		                                                                  timeout:20,
		                                                                  false,
		                                                                  true,
																		  false),null,"");

		if(result.error == true) {
			// failed to download.
			ArborDebug.LogError("[ArborConfig] Failed to download update for [" + asset_key + "] [" + yarn_link + "] [" + result.text + "]");
			failed_refresh_assets.Add(asset_key);
		}
		else {
			yarn_content = result.text;
		}
		
		
		
		// before we write it to disk, use hte sanitize function like in the web code to consistenly sanitize.
		yarn_link = ArborSpreadsheet.sanitize_identifier(yarn_link);
		
		
		// FOR THEORETICALLY DOWNLOADED NEW ASSETS, make sure you write them to disk with their corrected name and you add them
		// to the main dictionary index right away
		if(yarn_content != null) {
			// convert from the full disk url to the name in the cache, since the full url is not the key.
			string asset_key_converted = asset_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");
			ArborSheet._yarn_cache[asset_key_converted] = yarn_content;

			// write to disk direct
			ArborSpreadsheet.PersistBytesDataToDisk(asset_key, Encoding.UTF8.GetBytes(yarn_content));
		}
		else {
			ArborDebug.Log("[Download Yarn] Failed for " + yarn_link);
		}

		assets_to_download -= 1;
		current_download_coroutines_running -= 1;
	}/*end DownloadYarn*/



	static IEnumerator DownloadAudio(string asset_key, bool streampls = false, bool compresspls = false) {

		string large_url = GetUrlBase() + "assets/" + asset_key;


		string @extension = System.IO.Path.GetExtension(large_url).ToLowerInvariant();
		// An mp3 key is fetched and stored as "<key>.ogg", so "sfx/hit.mp3" becomes
		// "sfx/hit.mp3.ogg". LoadAsset looks for the same name.
		if(@extension == ".mp3") {
			large_url = large_url + ".ogg";
			asset_key = asset_key + ".ogg";
		}





		// AudioType.MP3 is not supported, hence we just force ogg.
		@extension = System.IO.Path.GetExtension(large_url).ToLowerInvariant();

	
		UnityWebRequest www = null;
		if(@extension == ".mp3") {
			www = UnityWebRequestMultimedia.GetAudioClip(large_url, AudioType.MPEG);
		}
		else if(@extension == ".ogg") {
			www = UnityWebRequestMultimedia.GetAudioClip(large_url, AudioType.OGGVORBIS);
		}
		else {
			ArborDebug.LogError("[ArborConfig.DownloadAudio] Encountered unknown extension [" + @extension + "] on [" + asset_key + "]");
			assets_to_download -= 1;
			current_download_coroutines_running -= 1;
			yield break;
		}

		// Handler flags must be set before SendWebRequest to take effect.
		if(streampls) {
			((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = streampls;
		}

		if(compresspls) {
			((DownloadHandlerAudioClip)www.downloadHandler).compressed = compresspls;
		}

		AudioClip audio_result = null;
		byte[] data = null;
		using(www) { 
			www.SendWebRequest();
			while (!www.isDone) { yield return null; }
			


			// A failed request caches and persists nothing; only the counters are updated.
			if (www.isNetworkError || www.isHttpError) { 
				assets_to_download -= 1;
				ArborDebug.Log("[ArborConfig.DownloadAudio] Download Error for [" + large_url + "]");
				current_download_coroutines_running -= 1;
				yield break;
			} else {
				try {
					data = www.downloadHandler.data;
					audio_result = DownloadHandlerAudioClip.GetContent(www);
				}
				catch(Exception e) {
					ArborDebug.LogError("[ArborConfig - CacheAudioFile] " + large_url + " : " + e.Message);
					// If decoding fails, an empty clip is cached instead of null.
					audio_result = ArborAudioManager2.GetEmptyAudioClip();
				}

			}
		}


		www = null;

		// store it, any format.
		// convert from the full disk url to the name in the cache, since the full url is not the key.
		string asset_key_converted = asset_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");
		
		// For mp3 sources this key ends in ".mp3.ogg", while LoadAudioFile caches under the
		// original ".mp3" key.
		ArborSheet._audio_cache[asset_key_converted] = audio_result;
		ArborSpreadsheet.PersistBytesDataToDisk(asset_key, data);
		
		// delay for finishing.
		current_download_coroutines_running -= 1;
		assets_to_download -= 1;
	}//end DownloadAudio~





	static IEnumerator ApplyImageAtlases() {
		int j = 0;

		// image atlases could be updated independently of their manifests, so you need to check that the data exists.
		foreach(string manifest_key in ArborSheet.image_atlas_manifest_mappings.Keys) {
			// The atlas band is 0.8 to 1.0. j advances only at the end of an iteration, so skipped
			// atlases are not counted.
			float overall_percentage_completion = (float)j / (float)ArborSheet.image_atlas_manifest_mappings.Keys.Count;
			ArborConfig.SetCompletionPercentage(0.8f + (overall_percentage_completion * 0.2f));

			// The atlas texture name is the manifest key with "<spreadsheet_id>-" removed and
			// ".json" swapped for ".png". For example, "sid-ui__atlas__.json" becomes
			// "ui__atlas__.png". Replace affects every occurrence.
			string atlas_tex_identifier = manifest_key.Replace(ArborConfig.GetMetadataStringOfProject("spreadsheet_id") + "-", "").Replace(".json", ".png");
			if(!ArborSheet.image_atlas_texture_mappings.ContainsKey(atlas_tex_identifier)) {
				ArborDebug.LogError("[ArborConfig.ApplyImageAtlases] Atlas texture [" + atlas_tex_identifier + "] does not exist.");
				
				foreach(string m in ArborSheet.image_atlas_texture_mappings.Keys) {
					ArborDebug.LogError("Available texture keys : [" + m + "]");
				}
				
				continue;
			}
			
			Texture2D atlas_texture = ArborSheet.image_atlas_texture_mappings[atlas_tex_identifier];
			string json_text = ArborSheet.image_atlas_manifest_mappings[manifest_key];
			JSONNode manifest = JSON.Parse(json_text);
			
			foreach(string key in manifest.Keys) {
				// Entries look like "{x,y,w,h}", for example "{0,0,64,32}". The parses are outside
				// the try, so a malformed entry throws and ends the whole coroutine.
				string[] values = manifest[key].Value.Replace("{", "").Replace("}", "").Split(',');
				int x = int.Parse(values[0], CultureInfo.InvariantCulture);
				int y = int.Parse(values[1], CultureInfo.InvariantCulture);
				int width = int.Parse(values[2], CultureInfo.InvariantCulture);
				int height = int.Parse(values[3], CultureInfo.InvariantCulture);
				
				try {
					// Atlas coordinates use a top-left origin, while Unity textures use
					// bottom-left. On a 256-tall atlas, y=0 and height=32 give a rect y of 256 - 0
					// - 32 = 224.
					Sprite new_sprite = Sprite.Create(	atlas_texture,
					                                  new Rect(x,atlas_texture.height-y-height,width,height),
					                                  new Vector2(0.5f,0.5f),
					                                  100.0f,
					                                  2, /* #param extrude - Info on this one here : https://forum.unity.com/threads/sprite-extrudeedges-sprite-extrude.395209/#post-5297688 */
					                                  SpriteMeshType.FullRect,
					                                  Vector4.zero,
					                                  false);
					
					string simplified_key = key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");
					// capitalized extensions
					simplified_key = simplified_key.Replace(".PNG", ".png");
					ArborSheet._image_cache[simplified_key] = new_sprite;
				}
				catch(Exception e) {
					ArborDebug.LogError("[ArborConfig.ApplyImageAtlases] Failed to Apply atlas for sprite [" + key + "] message : " + e.Message);
				}

				// In the foreground this yields once per sprite.
				if(ArborConfigManager.IsInBackground() == false) { yield return null; }
			}


			ArborConfig.SetCompletionMessage("Processing Atlases... " + (++j) + " / " + ArborSheet.image_atlas_manifest_mappings.Count);
		}
	}//end ApplyImageAtlases~	





	static IEnumerator DeleteAssets(List<string> assets) {
		// deleting the asset files is un-necessary
		foreach(string asset in assets) {
			break;
		}

		if(ArborConfigManager.IsInBackground() == false) { yield return null; }

		// This flag must be set, or sync_with_cloud waits forever; no files are removed.
		finished_deleting_assets = true;
	}//end DeleteAssets~





	/// <summary>
	/// Loads the assets.
	/// </summary>
	/// <returns>The assets.</returns>
	/// <param name="assets">Assets.</param>
	static IEnumerator LoadAssets(List<string> assets) {
		// The closure shares this counter; each load decrements it only after LoadAsset has
		// finished.
		int files_loading = assets.Count;

		// loads a single asset and counts it as done once it has finished loading.
		IEnumerator LoadAssetCounted(string key) {
			ArborConfig.SetCompletionMessage("Loading Assets " + (assets.Count - files_loading) + " / " + assets.Count);

			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

			yield return ArborCoroutine.ArborStartCoroutineAlt(LoadAsset(key), null, "");
			files_loading -= 1;
		}

		ArborConfig.SetCompletionPercentage(0.5f);

		foreach(string asset_key in assets) {
			ArborDebug.Log(asset_key);

			if(ArborConfigManager.IsInBackground() == false) { yield return null; }

		
			// Loads start without waiting and, unlike downloads, have no concurrency cap.
			ArborCoroutine.ArborStartCoroutineLightweight(LoadAssetCounted(asset_key));

			// The load band is 0.5 to 0.8. An empty list skips both loops, so there is no
			// division.
			float overall_percentage_completion = 1.0f - ((float)files_loading / (float)assets.Count);
			ArborConfig.SetCompletionPercentage(0.5f + (overall_percentage_completion * 0.3f));

			if(ArborConfigManager.IsInBackground() == false) { yield return null; }
		}

		// wait for the individual co-routines to finish.
		while(files_loading > 0) {
			float overall_percentage_completion = 1.0f - ((float)files_loading / (float)assets.Count);
			ArborConfig.SetCompletionPercentage(0.5f + (overall_percentage_completion * 0.3f));
			yield return null;
		}
	}//end LoadAssets~





	// Loads an asset from the local cache!
	static IEnumerator LoadAsset(string asset_key) {
		string @extension = System.IO.Path.GetExtension(asset_key).ToLowerInvariant();
		if(@extension == ".png" || @extension == ".jpg") {
			if(ArborSpreadsheet.DoesDataExist(asset_key)) {
				// load the image from the cached raw image data
				yield return ArborCoroutine.ArborStartCoroutineAlt(LoadImageFileAlt(asset_key),null,"");
			}
			else {
				ArborDebug.Log("Tried to load asset key [" + asset_key + "] from disk but failed.");
				string key_without_extension = asset_key.Substring(0,asset_key.Length - 4);
			}
		}
		else if(@extension == ".mp3" || @extension == ".ogg") {
			// mp3s are cached as ogg.
			string asset_key_alt = asset_key;
			if(@extension == ".mp3") {
				asset_key_alt = asset_key_alt + ".ogg";
			}
			
			AudioClip loaded_clip = null;
			if(ArborSpreadsheet.DoesDataExist(asset_key_alt)) {
				yield return ArborCoroutine.ArborStartCoroutineAlt(LoadAudioFile(asset_key, asset_key_alt, @extension),null,"");
			}
			else {
				// Resources paths drop the last four characters, so "sfx/hit.ogg" becomes
				// "sfx/hit" and "sfx/hit.mp3.ogg" becomes "sfx/hit.mp3". The result is cached even
				// when null.
				string path_in_resources = asset_key_alt.Substring(0, asset_key_alt.Length);
				path_in_resources = asset_key_alt.Substring(0, asset_key_alt.Length - 4);
					
				loaded_clip = Resources.Load<AudioClip>(path_in_resources);
				ArborSheet._audio_cache[asset_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "")] = loaded_clip;
				
				
				if(loaded_clip == null) {
					ArborDebug.LogError("[ArborConfig.LoadAssets] failed to load clip from resources [" + path_in_resources + "]");
				}
			}
		}
		else if(@extension == ".yarn") {
			// load the yarn script
			byte[] raw_bytes = ArborSpreadsheet.GetBytesFromDiskIfPossible(asset_key);
			string yarn_content = Encoding.UTF8.GetString(raw_bytes);

			string key_formatted = asset_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");
			key_formatted = ArborSpreadsheet.sanitize_identifier(key_formatted);
			ArborSheet._yarn_cache[key_formatted] = yarn_content;
		}
		else {
			// JSON and any other extension are read as sheet text.
			string sheet_text = ArborSpreadsheet.GetJsonFromDiskIfPossible(asset_key);
			//add to sheets cache

			if(asset_key.Contains("__atlas__")) {
				ArborSheet.image_atlas_manifest_mappings[asset_key] = sheet_text;
			}
			else {
				ArborSheet._sheet_cache[asset_key] = new ArborSheet(asset_key, sheet_text);
			}

		}


	}//end LoadAsset~



	/// <summary>
	/// This loads images from disk as textures and stores them as raw textures.
	/// </summary>
	/// <returns>The image file alt.</returns>
	/// <param name="key">Key.</param>
	static IEnumerator LoadImageFileAlt(string key)
	{
		Texture2D downloaded_texture = null;
		// Get from disk instead of website
		string image_disk_url = "file:///" + ArborConfig.persistentDataPath() + "/config/" + key;

		UnityWebRequest wr = new UnityWebRequest(image_disk_url);
		// Passing true keeps the texture readable on the CPU.
		DownloadHandlerTexture handler = new DownloadHandlerTexture(true);
		wr.downloadHandler = handler;


		ArborDebug.Log("+++++++++++++++++++++++++++++++++++++++IMAGE!!!!");


		wr.SendWebRequest().priority = 1000;//Priority level
		ArborDebug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!IMAGE!!!!");

		int x = 0;
		while(!wr.isDone) {
			x++;
			yield return null;
		}
		ArborDebug.Log("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&IMAGE!!!!");

		if(!wr.isNetworkError && !wr.isHttpError)
		{
			downloaded_texture = handler.texture;
		}

		ArborDebug.Log("?????????????????????????????????????????IMAGE!!!!");
		if(downloaded_texture == null)
		{
			ArborDebug.LogError("[ArborConfig.LoadAssets] failed to load texture from disk [" + image_disk_url + "]");
		}
		// The key is stored even with a null texture. ApplyImageAtlases then finds it, and
		// Sprite.Create fails per sprite inside its try.
		ArborSheet.image_atlas_texture_mappings[key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "")] = downloaded_texture;
	}//end LoadImageFileAlt~







	/// <summary>
	/// This function loads an AudioClip directly from the disk, where it is cached in the vorbis format.
	/// </summary>
	/// <returns>The audio file.</returns>
	/// <param name="asset_key">Asset key.</param>
	/// <param name="asset_key_short">Asset key of the cached file.</param>
	/// <param name="extension">Extension of the original asset key.</param>
	static IEnumerator LoadAudioFile(string asset_key, string asset_key_short, string extension) 
	{
		AudioClip loaded_clip = null;

		string audio_disk_url = "file://" + ArborConfig.persistentDataPath() + "/config/" + asset_key_short;

		UnityWebRequest www = null;

		if(extension == ".mp3" || extension == ".ogg") {
			// Disk-cached audio is always Vorbis, whatever the original extension.
			www = UnityWebRequestMultimedia.GetAudioClip(audio_disk_url, AudioType.OGGVORBIS);
		}
	
		using (www)
		{
			www.SendWebRequest().priority = 1000;//Priority level
			while (!www.isDone)
				yield return null;
			
			if (!www.isNetworkError && !www.isHttpError) {
				loaded_clip = DownloadHandlerAudioClip.GetContent(www);
				// A zero-length clip is logged but still cached.
				if(loaded_clip == null || loaded_clip.length <= 0) {
					ArborDebug.LogError("[ArborConfig.LoadAssets] Error loading clip from disk [" + audio_disk_url + "] error : " + www.error);
				}

			} else {
				ArborDebug.LogError("[ArborConfig.LoadAssets] Error loading clip from disk [" + audio_disk_url + "] error : " + www.error);
			}
		}

		if(loaded_clip == null)
		{
			ArborDebug.LogError("[ArborConfig.LoadAssets] failed to load clip from Disk [" + asset_key_short + "]");
		}
		
		
		string converted_asset_key = asset_key.Replace(ArborSpreadsheet.sanitize_identifier(ArborConfig.GetUrlBase() + "assets/"), "");
		converted_asset_key = ArborSpreadsheet.sanitize_identifier(converted_asset_key);

		ArborSheet._audio_cache[converted_asset_key] = loaded_clip;

	}/*end LoadAudioFile*/





	// ========
	// MISC

	/// <summary>
	/// Gets the query for the loaded spreadsheets. Note that this queries the actual spreadsheets
	/// so it should only be called after the post-build initialization has succeeded.
	/// </summary>
	/// <returns>The query.</returns>
	/// <param name="query">Query.</param>
	public static ArborSpreadsheetQuery Query(string query, string sheet_name) {
		// Before initialization this returns null, while a malformed range gives an empty query.
		// Callers must handle both.
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		NumericQuery numeric_query = new NumericQuery(query);
		if(numeric_query.error != null) {
			ArborDebug.LogError("[ArborConfig.Query] " + numeric_query.error);

			return ArborSpreadsheetQuery.Create(null, null, null,null, new Vector2Int(0,0), new Vector2Int(-1,-1));
		}

		return Query(numeric_query.column_a, numeric_query.row_a, numeric_query.column_b, numeric_query.row_b, sheet_name);
	}/*end Query*/




	/// <summary>
	/// 'int' version of Query
	/// </summary>
	/// <returns>The query.</returns>
	/// <param name="column_a">Column a.</param>
	/// <param name="row_a">Row a.</param>
	/// <param name="column_b">Column b.</param>
	/// <param name="row_b">Row b.</param>
	public static ArborSpreadsheetQuery Query(int column_a, int row_a, int column_b, int row_b, string sheet_name) {
		ArborSheet sheet = ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id"));

		if(sheet == null) {
			ArborDebug.LogError("[ArborConfig.Query] Failed to locate sheet with name [" + sheet_name + "]");
			return null;
		}
		return sheet.Query(column_a, row_a, column_b, row_b);
	}/*end Query*/



	/// <summary>
	/// This queries a sheet for rows, searching at each row for the value given in the filter_column_header_name. returns a list
	/// of ids of the rows that match the searched value.
	/// 
	/// EXAMPLE
	/// 
	/// let's say we have a sheet of "ice_cream_flavors"
	/// 
	/// we want to get all the rows that has a "chocolate" within the "flavors" header. We would query the sheet like this:
	/// ArborConfig.QueryRows("ice_cream_flavors", "flavors", "chocolate");
	///
	/// this would then give us a list of ids you could use, using the syntax like this:
	/// 
	/// 		ArborConfig.DB(value, "flavors");
	/// 
	/// to lookup things accordingly.
	/// </summary>
	/// <returns>The rows.</returns>
	/// <param name="sheet_name">Sheet name.</param>
	/// <param name="filter_column_header_name">Header.</param>
	/// <param name="filter_required_value">Value.</param>
	public static List<string> QueryRows(string sheet_name, string filter_column_header_name, string filter_required_value) {

		// IndexOf plus one turns the position into a 1-based column. A missing header gives 0, and
		// an empty list is returned.
		int filter_column = GetSheetHeaders(sheet_name).IndexOf(filter_column_header_name) + 1;
		if(filter_column == 0) {
			ArborDebug.LogError("[ArborConfig.QueryRows] sheet [" + sheet_name + "] does not have a [" + filter_column_header_name + "] header column.");
			return new List<string>();
		}

		ArborDebug.Log("QUERYROWS header column [" + filter_column + "]");
		List<int> passing_rows = new List<int>();


		// look in the top 95 cells of only our targeted row for values to compare against.
		ArborSpreadsheetQuery filter_query = Query(filter_column, 5, filter_column, 100, sheet_name);
		for(int i=0; i<filter_query.GetHeight(); i++) {

			string passing_value = filter_query.GetString(0, i);
			// skip blanks
			ArborDebug.Log("QUERYROWS " + i + " [" + passing_value + "]");
			if(passing_value == null || passing_value == "") {
				continue;
			}

			// stuff
			ArborDebug.Log("QUERYROWS FILTER [" + filter_required_value + "] checking [" + passing_value + "]");
			// This is a case-sensitive substring match. A null filter accepts every non-blank row.
			if(filter_required_value == null || passing_value.Contains(filter_required_value)) {
				passing_rows.Add(i);
			}
		}
		ArborDebug.Log("QUERYROWS FOUND ROWS " + passing_rows.Count);

		// now get the id column for the respective values.
		List<string> results = new List<string>();
		// IDs come from column 1 over the same row span, so the row offsets in passing_rows line
		// up.
		ArborSpreadsheetQuery id_query = Query(1, 5, 1, 100, sheet_name);
		foreach(int row in passing_rows) {
			results.Add(id_query.GetString(0, row));
		}

		return results;
	}/*end QueryRows*/







	// ============================================================================
	// And now for infinite db lookups across as many spreadsheets as you want.
	/// <summary>
	/// KV.
	/// </summary>
	/// <returns>The v.</returns>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	public static string KV(string key, string sheet_name) {
		return DB(key, sheet_name);
	}/*end KV*/


	/// <summary>
	/// Database lookup.
	/// </summary>
	/// <returns>The lookup.</returns>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	public static string DB(string key, string sheet_name = "db_strings") {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		// If the sheet is not found, this throws NullReferenceException instead of returning null.
		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).QueryDB(key);
	}/*end DBLookup*/



	/// <summary>
	/// KVs the float.
	/// </summary>
	/// <returns>The float.</returns>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	public static float KVFloat(string key, string sheet_name) {
		return DBFloat(key, sheet_name);
	}/*end KVFloat*/


	/// <summary>
	/// DBs the float.
	/// </summary>
	/// <returns>The float.</returns>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	public static float DBFloat(string key, string sheet_name) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return 0;
		}

		// float.Parse throws when DB returns null or a non-numeric value.
		float val = float.Parse(DB(key, sheet_name), System.Globalization.CultureInfo.InvariantCulture);
		return val;
	}/*end DBFloat*/




	/// <summary>
	/// KVs the sprite.
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name="?">?.</param>
	/// <param name="sheet_name">Sheet name.</param>
	public static Sprite KVSprite(string key, string sheet_name) {
		return DBSprite(key, sheet_name);
	}/*end DBSprite*/


	/// <summary>
	/// returns the db lookup with the image that is assigned for this column.
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name="?">?.</param>
	public static Sprite DBSprite(string key, string sheet_name = "db_img") {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return SpriteBank.GetSprite("default_error_image");
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).DBSprite(key);
	}/*end DBSprite*/





	/// <summary>
	/// Gets the sprite.
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name="link">Link.</param>
	/// <param name="sheet_name">Sheet name.</param>
	public static Sprite GetSprite(string link, string sheet_name = "db_img") {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return SpriteBank.GetSprite("default_error_image");
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).GetSprite(link);
	}/*end GetSprite*/




	/// <summary>
	/// KVs the clip.
	/// </summary>
	/// <returns>The clip.</returns>
	/// <param name="key">Key.</param>
	public static AudioClip KVClip(string key, string sheet_name) {
		return DBClip(key, sheet_name);
	}/*end DBKVClip*/



	/// <summary>
	/// DBs the clip.
	/// </summary>
	/// <returns>The clip.</returns>
	/// <param name="key">Key.</param>
	public static AudioClip DBClip(string key, string sheet_name = "db_aud") {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		var sheet = ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id"));

		if(sheet == null) {
			return null;
		}

		return sheet.DBClip(key);
	}/*end DBClip*/






	/// <summary>
	/// Determines if the database for sheet has a valid entry for the given value
	/// </summary>
	/// <returns><c>true</c> if db has clip the specified key sheet_name; otherwise, <c>false</c>.</returns>
	/// <param name="key">Key.</param>
	/// <param name="sheet_name">Sheet name.</param>
	public static bool DBHasClip(string key, string sheet_name = "db_aud") {
		/* If your sheet has an entry, but the asset doesn't exist it will return false even though it has an entry
		 * 
		 * use this carefully.
		 * */

		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return false;
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).DBHasClip(key);
	}/*end DBHasClip*/




	/// <summary>
	/// Gets the clip.
	/// </summary>
	/// <returns>The clip.</returns>
	/// <param name="link">Link.</param>
	public static AudioClip GetClip(string link, string sheet_name) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).GetClip(link);
	}/*end GetClip*/




	/// <summary>
	/// KVs the yarn.
	/// </summary>
	/// <returns>The yarn.</returns>
	/// <param name="key">Key.</param>
	public static string KVYarn(string key, string sheet_name) {
		return DBYarn(key, sheet_name);
	}/*end DBGetYarn*/





	/// <summary>
	/// DBs the yarn.
	/// </summary>
	/// <returns>The yarn.</returns>
	/// <param name="key">Key.</param>
	public static string DBYarn(string key, string sheet_name) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).DBYarn(key);
	}/*end DBYarn*/




	/// <summary>
	/// Determines if the database for sheet has a valid entry for the given value
	/// </summary>
	/// <returns><c>true</c> if db has yarn the specified key sheet_name; otherwise, <c>false</c>.</returns>
	/// <param name="key">Key.</param>
	/// <param name="sheet_name">Sheet name.</param>
	public static bool DBHasYarn(string key, string sheet_name) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return false;
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).DBHasYarn(key);
	}/*end DBHasYarn*/



	/// <summary>
	/// Gets the yarn.
	/// </summary>
	/// <returns>The yarn.</returns>
	/// <param name="link">Link.</param>
	/// <param name="sheet_name">Sheet name.</param>
	public static string GetYarn(string link, string sheet_name) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return null;
		}

		return ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).GetYarn(link);
	}/*end GetYarn*/




	// Setters
	/// <summary>
	/// KVs the set.
	/// </summary>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void KVSet(string key, string sheet_name, string val) {
		DBSet(key, sheet_name, val);
	}/*end KVSet*/




	/// <summary>
	/// Databases the set.
	/// </summary>
	/// <param name="table_name">Table name.</param>
	/// <param name="key">Key.</param>
	/// <param name="val">Value.</param>
	public static void DBSet(string key, string sheet_name, string val) {
		if(IsInitialized() == false) {
			ArborDebug.LogError("Spreadsheet is not finished initializing. Please try again later.");
			return;
		}

		ArborSheet.Get(sheet_name, ArborConfig.GetMetadataStringOfProject("spreadsheet_id")).DBSet(key, val);
	}/*end DBSet*/






	/// <summary>
	/// Gets the random clip from db.
	/// </summary>
	/// <returns>The random clip from V.</returns>
	/// <param name="table_name">Table name.</param>
	public static AudioClip GetRandomClipFromDB(string sheet_name) {
		if(!sheet_name.StartsWith("db_", StringComparison.Ordinal) && !sheet_name.StartsWith("kv_", StringComparison.Ordinal)) {
			ArborDebug.LogError("[ArborAudioBank] Error : sheet specified is not in db_ format.");
			return null;
		}

		// cache check against the kv table too
		if(audio_clip_dbs.ContainsKey(sheet_name) == false) {
			// read all the data :D in
			ArborSpreadsheetQuery query = ArborConfig.Query("A5:BZ900", sheet_name);
			List<AudioClip> clips  = new List<AudioClip>();

			for(int i=0; i<900; i++) {
				string col = query.GetString(0, i);
				string url = query.GetString(2, i);

				if(col == "" || col == null || url == "" || url == null) {
					break;
				}

				clips.Add(ArborConfig.GetClip(url, sheet_name));
			}

			audio_clip_dbs.Add(sheet_name, clips);
		}

		List<AudioClip> clip_array = audio_clip_dbs[sheet_name];
		// The upper bound is exclusive. An empty list gives index 0 and throws
		// ArgumentOutOfRangeException.
		int clip_random_index = UnityEngine.Random.Range(0, clip_array.Count);

		return clip_array[clip_random_index];
	}/*end GetRandomClipFromDB*/





	/// <summary>
	/// The default 702 columns is 26 + 26*26, covering A through ZZ. The cache is keyed only by
	/// sheet name, so later calls with other scan sizes get the first result.
	/// </summary>
	public static Dictionary<int, Dictionary<string,string>> ParseLargeDatabase(string sheet_name, int headers_to_scan = 702, int rows_to_scan = 900) 
	{
		if(_large_database_cache.ContainsKey(sheet_name)) {
			return _large_database_cache[sheet_name];
		}

		Dictionary<int, Dictionary<string,string>> output = new Dictionary<int, Dictionary<string,string>>();

		// aa - zz is the max number of columns that should be in the tier list here..
		ArborSpreadsheetQuery query = ArborConfig.Query(1,4, headers_to_scan, 4+rows_to_scan, sheet_name);
		if(query == null) {
			ArborDebug.LogError("[ArborConfig.ParseLargeDatabase] Failed to query [" + sheet_name + "]");
			return new Dictionary<int, Dictionary<string,string>>();
		}


		List<string> headers = ArborConfig.GetSheetHeaders(sheet_name);

		// Row 0 of the query is the header row 4, so data starts at i = 1.
		for(int i=1; i<rows_to_scan; i++) {
			string id = query.GetString(0, i);
			if(id == "") {
				break;
			}

			// compile the dictionary of values row by row...
			Dictionary<string,string> row_set = new Dictionary<string, string>();

			for(int j=0; j<headers.Count; j++) {
				// This assumes header j sits in query column j, starting at column 1.
				row_set[headers[j]] = query.GetString(j,i);
			}

			// add it to the building output list.
			var id_int = int.Parse(id, CultureInfo.InvariantCulture);
			if(output.ContainsKey(id_int)) {
				ArborDebug.LogError("[ArborConfig.ParseLargeDatabase] Inserting item with ID [" + id_int + "] again!");
			}
			
			// A duplicate id is logged, and the later row replaces the earlier one.
			output[id_int] = row_set;
		}

		_large_database_cache[sheet_name] = output;
		return _large_database_cache[sheet_name];
	}/*end ParseLargeDatabase*/





	public static Dictionary<string, Dictionary<string,string>> ParseLargeDatabaseSTR(string sheet_name, int headers_to_scan = 100, int rows_to_scan = 500) 
	{
		if(_large_database_cache_str.ContainsKey(sheet_name)) {
			return _large_database_cache_str[sheet_name];
		}

		Dictionary<string, Dictionary<string,string>> output = new Dictionary<string, Dictionary<string,string>>();
		
		// aa - zz is the max number of columns that should be in the tier list here..
		ArborSpreadsheetQuery query = ArborConfig.Query(1,4, headers_to_scan, 4+rows_to_scan, sheet_name);
		if(query == null) {
			ArborDebug.LogError("[ArborConfig.ParseLargeDatabaseSTR] Failed to query [" + sheet_name + "]");
			return new Dictionary<string, Dictionary<string,string>>();
		}


		
		List<string> headers = ArborConfig.GetSheetHeaders(sheet_name);
		for(int i=1; i<rows_to_scan; i++) {
			string id = query.GetString(0, i);
			if(id == "") {
				break;
			}
			
			// compile the dictionary of values row by row...
			Dictionary<string,string> row_set = new Dictionary<string, string>();
			
			for(int j=0; j<headers.Count; j++) {
				row_set[headers[j]] = query.GetString(j,i);
			}
			
			
			// add it to the building output list.
			if(output.ContainsKey(id)) {
				ArborDebug.LogError("[ArborConfig.ParseLargeDatabaseSTR] Re-Inserting item with ID of [" + id + "]");
			}
			
			output[id] = row_set;
		}

		_large_database_cache_str[sheet_name] = output;
		return _large_database_cache_str[sheet_name];
	}/*end ParseLargeDatabaseSTR*/



	/// <summary>
	/// Gets all sheet names.
	/// </summary>
	/// <returns>The all sheet names.</returns>
	public static List<string> GetAllSheetNames() {
		List<string> output = new List<string>();
		foreach(string key in ArborSheet._sheet_cache.Keys) {
			output.Add(ArborSheet._sheet_cache[key].GetName());
		}
		return output;
	}/*end GetAllSheetNames*/




	/// <summary>
	/// Gets the sheet tags.
	/// </summary>
	/// <returns>The sheet tags.</returns>
	/// <param name="sheet_name">Sheet name.</param>
	public static HashSet<string> GetSheetTags(string sheet_name) {
		if(ArborSheet._sheet_tags != null && ArborSheet._sheet_tags.ContainsKey(sheet_name)) {
			return ArborSheet._sheet_tags[sheet_name];
		}

		return new HashSet<string>();
	}/*end GetSheetTags*/


	/// <summary>
	/// Gets the sheet headers.
	/// </summary>
	/// <returns>The sheet headers.</returns>
	/// <param name="sheet_name">Sheet name.</param>
	public static List<string> GetSheetHeaders(string sheet_name) {
		// This passes a null spreadsheet id, unlike the other lookups.
		var sheet = ArborSheet.Get(sheet_name, null);
		if(sheet == null) {
			ArborDebug.LogError("[ArborConfig.GetSheetHeaders] Failed to find sheet named [" + sheet_name + "]");
			return new List<string>();
		}

		return sheet.GetHeaders();
	}/*end GetSheetHeaders*/
}
