/*
 * Keeps one persistent manager that loads the remote config when the game starts and again
 * whenever the first loaded scene is loaded anew. Awake claims the singleton, fixes the frame rate
 * and calls Initialize. Initialize reads the config id from the bundled JSON resource and hands it
 * to ArborConfig.Initialize. The completion callback moves the shared static state from
 * INITIALIZING to INITIALIZED, and that state check blocks a second request while one is pending.
 * Update forces the window back to a 16:9 shape.
 */
using ArborJSON;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using UnityEngine;
using UnityEngine.Analytics;
#pragma warning disable 612
using UnityEngine.Experimental.Rendering;
#pragma warning restore 612
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Debug=UnityEngine.Debug;



public enum ArborConfigManagerInitializationState
{
	NOT_INITIALIZED,
	INITIALIZING,
	INITIALIZED,
	FAILED
}

public class ArborConfigManager : MonoBehaviour {

	private static bool _is_in_background = false;

	public static bool IsInBackground(){
		return _is_in_background;
	}

	private static ArborConfigManagerInitializationState _current_state = ArborConfigManagerInitializationState.NOT_INITIALIZED;
	public static ArborConfigManagerInitializationState GetCurrentState(){
		return _current_state;
	}

	[Header("SETUP : Please edit the json in Resources/arbor_config.json. If it doesn't exist, make a copy from the template at arborconfig/Resources/arbor_config_template.json.")]
	public string dummy = "";

	public bool automatically_initialize = true;
	/// <summary>
	/// Returns true before any instance has woken, so callers assume startup initialization will
	/// happen until the component can say otherwise.
	/// </summary>
	public static bool WillInitialize(){
		if(instance == null){
			return true;
		}
		return instance.automatically_initialize && !instance.temp_disable;
	}

	public bool temp_disable;

	public System.DateTime previous_initialization;

	private void OnApplicationFocus( bool focus ) {
		_is_in_background = !focus;
		if(!focus)
		{
			AnalyticsEvent.Custom("user_unfocused_" + Application.platform);
		}

	}


	private static ArborConfigManager instance;

	public ArborConfigManager()
	{
	
	}

	static string initial_scene = "";


	void Awake()
	{
		// A second copy destroys its whole GameObject and stops here, so the first instance keeps
		// its subscriptions and settings.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		} else {
			instance = this;
		}

		DontDestroyOnLoad(this.gameObject);

		Application.runInBackground = true;
		Application.targetFrameRate = 60;
		QualitySettings.vSyncCount = 1;

		_current_state = ArborConfigManagerInitializationState.NOT_INITIALIZED;

		ArborConfig._InitCommandLineData();

		// Subscribed before Initialize so that later reloads of the first scene run initialization
		// again.
		SceneManager.sceneLoaded += _OnSceneLoaded;
		if(!temp_disable && automatically_initialize){
			Initialize();
		}

	}

	void Update()
	{

		// Any aspect ratio more than 0.02 off 16:9 is corrected by keeping the height: 1920x1200
		// gives 1.6, which is about 0.18 off, so the window becomes 2133x1200 in windowed mode.
		if(Mathf.Abs(((float)Screen.width) / ((float)Screen.height) - 16f/9f) > 0.02f){
			Screen.SetResolution((int)(((float)Screen.height) * (16f/9f)), Screen.height, FullScreenMode.Windowed);
		}

	}

	void _OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		//When do initial scene firs boot, ignore the first launch
		if(initial_scene == "")
		{
			// The first load only records the starting scene's name; only later loads of that same
			// scene call Initialize again.
			initial_scene = SceneTransitionManager.GetCurrentSceneName();
			return;
		}

		if(scene.name == initial_scene)
		{
			Initialize();
		}

	}


	/// <summary>
	/// Accepts either a raw id or a link starting with http; from a link, the text between
	/// spreadsheets/d/ and the next slash (or the end of the string) is taken. A link without that
	/// marker, or any result that isn't exactly 44 characters, yields null.
	/// </summary>
	static public string GetSpreadsheetIdFromString(string s){
		if(s.Substring(0,4) == "http"){
			//s is a link to a google spreadsheet
			string id_find = "spreadsheets/d/";
			int idx_beginning = s.IndexOf(id_find);
			if(idx_beginning != -1)
				idx_beginning += id_find.Length;

			ArborDebug.Log("FOUND ID BEGINNING AT " + idx_beginning);

			if(idx_beginning == -1)
				return null;

			int idx_end = s.IndexOf("/", idx_beginning);
			if(idx_end == -1)
				idx_end = s.Length;

			s = s.Substring(idx_beginning, idx_end - idx_beginning);
		}

		if(s.Length != 44){
			ArborDebug.Log("[ArborConfigManager] ID was not the expected length of 44 : [" + s + "]. It was " + s.Length + " instead.");
			return null;
		}

		return s;
	}

	public static void InitializeAltMod(string mod_link){

		string id = GetSpreadsheetIdFromString(mod_link);

		ArborDebug.Log("Received Spreadsheet ID [" + id + "]");

		// A null id from an unparsable link is still passed on as the alternative mod.
		Initialize(id);
	}

	public static void Initialize(string alternative_mod = null)
	{

		if(instance.temp_disable)
			return;

		// Only a pending request blocks; the INITIALIZED and NOT_INITIALIZED states both allow a
		// fresh load.
		if(_current_state == ArborConfigManagerInitializationState.INITIALIZING){
			ArborDebug.LogError("ArborConfigManager Failed to Initialize : We are already trying to initialize at the moment.");
			return;
		}


		// The resource gives "id,key" and only the first part is used here. If the resource is
		// missing, the string is empty, Split yields one empty entry, and the state returns to
		// NOT_INITIALIZED without any load.
		string[] infos = GetConfigSpreadsheetInfo().Split(',');
		string id = infos[0];

		if(id == ""){
			_current_state = ArborConfigManagerInitializationState.NOT_INITIALIZED;
			return;
		}

		_current_state = ArborConfigManagerInitializationState.INITIALIZING;

		ArborConfig.Initialize(id, instance._callback, alternative_mod);

	}

	void _callback(ArborConfigRefreshResult result)
	{
		// Set whatever the refresh result is, which also lifts the pending block in Initialize.
		_current_state = ArborConfigManagerInitializationState.INITIALIZED;
	}

	static string GetConfigSpreadsheetInfo()
	{
		string return_string = "";


		string file_name = "arbor_config";
		TextAsset textContent = Resources.Load (file_name) as TextAsset;

		if(textContent == null)
		{
			ArborDebug.LogError("ArborConfigManager Failed to Initialize : Could not load Resources/" + file_name + ".json.");
		}
		else
		{
			JSONNode file_data = JSON.Parse(textContent.text);


			// Both JSON fields are read as strings and joined with the comma that Initialize
			// splits on.
			return_string += (string)file_data["master_config_id"];
			return_string += ",";
			return_string += (string)file_data["google_services_access_key"];
		}


		return return_string;

	}


}
