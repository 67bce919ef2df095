/*
 * Runs a Lua script as a Unity component. Each config refresh builds a fresh MoonSharp
 * interpreter, binds this object's proxies and parameters as globals, runs the script text and
 * caches the lifecycle functions the script defined. Unity's lifecycle messages are then forwarded
 * to whichever of those functions exist, and until the first refresh nothing is cached, so
 * forwarding does nothing. The static helpers register proxy types with MoonSharp and install
 * shared globals on any Script.
 */
using MoonSharp.Interpreter;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LuaScript : MonoBehaviour {
	/// <summary>
	/// Together with sheet_name, this is the lookup key passed to ArborConfig.DB when no script
	/// text was set.
	/// </summary>
	public string script_name;
	public string sheet_name;

	private string script_identifier = "";
	private string script_text = "";

	private Script script;

	private static bool _custom_type_initialization_complete;

	private object awake_function;
	private object start_function;
	private object on_enable_function;
	private object on_disable_function;
	private object on_destroy_function;
	private object update_function;
	private object fixed_update_function;
	private object late_update_function;

	/// <summary>
	/// Raw parameter text in the form key=value*key=value, parsed by ApplyParams.
	/// </summary>
	private string parameter_string = "";

	private string GetIdentifier() {
		return script_name + "-" + sheet_name;
	}

	public void SetScriptText(string lua_script_text) {
		script_text = lua_script_text;
	}

	public void SetParameters(string p) {
		parameter_string = p;
	}

	/// <summary>
	/// Rebuilds the interpreter on every call, so Lua state from an earlier refresh is discarded.
	/// Text set through SetScriptText wins; otherwise it is read from the config once, and later
	/// refreshes reuse that stored text.
	/// </summary>
	private void Initialize() {
		if (script_text.Trim() == "") {
			script_text = ArborConfig.DB(script_name, sheet_name);
		}
		HasData hd = GetComponent<HasData>();

		script = ArborLuaManager.GenerateLuaScript();
		script.Globals["gameObject"] = new ThisGameObjectLuaProxy(gameObject);
		script.Globals["data"] = new HasDataLuaProxy(hd.GetEntity());
		script.Globals["transform"] = new TransformLuaProxy(transform);
		script.Globals["AI"] = new AILuaProxy(gameObject);
		script.Globals["Team"] = new TeamLuaProxy(gameObject);
		script.Globals["CutsceneManager"] = new ArborCutsceneManagerLuaProxy();
		script.Globals["DialogueManager"] = new ArborDialogueManagerLuaProxy();

		// Parameters are applied before the text runs so the script's top-level code can already
		// read them as globals.
		ApplyParams(script);
		script.DoString(script_text);

		// Caching the beginning protos to avoid the overhead of grabbing them out of the globals object every frame
		awake_function = script.Globals["Awake"];
		start_function = script.Globals["Start"];
		on_enable_function = script.Globals["OnEnable"];
		on_disable_function = script.Globals["OnDisable"];
		on_destroy_function = script.Globals["OnDestroy"];
		update_function = script.Globals["Update"];
		fixed_update_function = script.Globals["FixedUpdate"];
		late_update_function = script.Globals["LateUpdate"];
	}

	/// <summary>
	/// Registers the proxy types with MoonSharp's UserData; the static flag makes later calls
	/// return at once.
	/// </summary>
	public static void _RegisterCustomTypes() {
		if (LuaScript._custom_type_initialization_complete == true) {
			return;
		}
		UserData.RegisterType<HasDataLuaProxy>();
		UserData.RegisterType<AILuaProxy>();
		UserData.RegisterType<CharacterLuaProxy>();
		UserData.RegisterType<Sprite>();
		UserData.RegisterType<UnitLuaProxy>();
		UserData.RegisterType<ItemLuaProxy>();
		UserData.RegisterType<PropLuaProxy>();
		UserData.RegisterType<StageLuaProxy>();
		UserData.RegisterType<TowerLuaProxy>();
		UserData.RegisterType<ThisGameObjectLuaProxy>();
		UserData.RegisterType<TeamLuaProxy>();
		UserData.RegisterType<ArborCutsceneManagerLuaProxy>();
		UserData.RegisterType<ArborDialogueManagerLuaProxy>();
		UserData.RegisterType<SplashManagerLuaProxy>();
		UserData.RegisterType<GameOverScreenManagerLuaProxy>();
		UserData.RegisterType<ResultsScreenManagerLuaProxy>();
		UserData.RegisterType<ArborSettingsLuaProxy>();
		UserData.RegisterType<ArborAudioSettingsLuaProxy>();
		UserData.RegisterType<BuffLuaProxy>();
		UserData.RegisterType<GameManagerLuaProxy>();
		UserData.RegisterType<CharacterStatusCanvasLuaProxy>();
		LuaScript._custom_type_initialization_complete = true;
	}

	/// <summary>
	/// Installs manager and factory proxies as globals on a caller-supplied Script; unlike
	/// Initialize it binds nothing to a particular GameObject.
	/// </summary>
	public static void _InitializeTDTScript(Script s) {
		s.Globals["Character"] = new CharacterLuaProxy();
		s.Globals["Unit"] = new UnitLuaProxy();
		s.Globals["Tower"] = new TowerLuaProxy();
		s.Globals["Item"] = new ItemLuaProxy();
		s.Globals["Prop"] = new PropLuaProxy();
		s.Globals["Stage"] = new StageLuaProxy();
		s.Globals["CutsceneManager"] = new ArborCutsceneManagerLuaProxy();
		s.Globals["SplashManager"] = new SplashManagerLuaProxy();
		s.Globals["GameOverScreenManager"] = new GameOverScreenManagerLuaProxy();
		s.Globals["ResultsScreenManager"] = new ResultsScreenManagerLuaProxy();
		s.Globals["ArborSettings"] = new ArborSettingsLuaProxy();
		s.Globals["ArborAudioSettings"] = new ArborAudioSettingsLuaProxy();
		s.Globals["Buff"] = new BuffLuaProxy();
		s.Globals["GameManager"] = new GameManagerLuaProxy();
		s.Globals["CharacterStatusCanvas"] = new CharacterStatusCanvasLuaProxy();
	}

	/// <summary>
	/// Splits on '*' into entries and each entry on '='. For example "speed=3*team=red" sets the
	/// globals speed="3" and team="red", always as strings. An entry without '=' makes the [1]
	/// index throw, and for "a=b=c" the value is only "b".
	/// </summary>
	private void ApplyParams(Script s) {
		if (parameter_string == null || parameter_string.Trim() == "") {
			return;
		}

		string[] dict_strings = parameter_string.Split('*');
		foreach (string k_v in dict_strings) {
			string key = k_v.Split('=')[0];
			string value = k_v.Split('=')[1];
			
			s.Globals[key] = value;
		}
	}

	void Start() {
		// The script is built, and its Awake and Start run, only when ArborConfig reports a
		// refresh.
		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefresh);
	}

	/// <summary>
	/// Runs on every config refresh, so Lua Awake and Start run again each time, against a new
	/// interpreter.
	/// </summary>
	void _OnConfigRefresh() {
		Initialize();
		if (awake_function != null) {
			script.Call(awake_function);
		}
		if (start_function != null) {
			script.Call(start_function);
		}
	}

	/// <summary>
	/// Unity calls OnEnable before Start, so the first enable finds no cached function and the Lua
	/// OnEnable does not run then.
	/// </summary>
	void OnEnable() {
		if (on_enable_function != null) {
			script.Call(on_enable_function);
		}
	}

	private void OnDisable() {
		if (on_disable_function != null) {
			script.Call(on_disable_function);
		}
	}

	private void OnDestroy() {
		// Removes the callback added in Start so refreshes stop reaching this component.
		ArborConfig.UnRegisterOnRefreshedCallback(_OnConfigRefresh);
		if (on_destroy_function != null) {
			script.Call(on_destroy_function);
		}
	}

	private void Update() {
		if (update_function != null) {
			// Only Update is wrapped. An error is logged with the full script text and the next
			// frame calls it again, while errors in the other forwarded calls propagate.
			try {
				script.Call(update_function);
			}
			catch (Exception e) {
				ArborDebug.LogError("[LuaScript] Issue : [" + e.Message + "] in script [" + script_text + "]");
			}
		}
	}

	private void FixedUpdate() {
		if (fixed_update_function != null) {
			script.Call(fixed_update_function);
		}
	}

	private void LateUpdate() {
		if (late_update_function != null) {
			script.Call(late_update_function);
		}
	}

	private TransformLuaProxy GetContext() {
		return new TransformLuaProxy(transform);
	}
}
