/*
 * Builds MoonSharp Lua scripts that share one set of C# proxy globals, and runs text snippets in
 * them. ExecuteLuaScript creates a script, runs Initialize on it and compiles the snippet as an
 * anonymous function. Given a cache id, it keeps both the function and its script for later calls
 * with that id. Initialize registers the interop types the first time it runs, fills the globals,
 * then runs every processor added through RegisterScriptInitializationProcessor. Awake adds the
 * LuaScript processor and hooks config refreshes, so the startup rows of the config sheet run
 * after each refresh.
 */
using System;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;

using MoonSharp.Interpreter.Interop;

public class ArborLuaManager : MonoBehaviour {

	static Script script = null;

	/// <summary>
	/// One ArborLuaBase and one LuaGame object are shared by every script Initialize sets up, so
	/// any state on them is visible across scripts.
	/// </summary>
	static ArborLuaBase lb = null;
	static LuaGame lg = null;

	/// <summary>
	/// Both caches use the same caching id. An entry in lua_function_cache always has a matching
	/// Script in script_cache, since the two are written together.
	/// </summary>
	static Dictionary<string, DynValue> lua_function_cache = new Dictionary<string, DynValue>();
	static Dictionary<string, Script> script_cache = new Dictionary<string, Script>();

	private static ArborLuaManager instance;

	/// <summary>
	/// Multicast delegate; each registered processor runs on every newly initialized script, in
	/// registration order.
	/// </summary>
	static DelegateVoidScriptParam script_initialization_processors;

	public static void RegisterScriptInitializationProcessor(DelegateVoidScriptParam processor_function)
	{
		script_initialization_processors += processor_function;
	}

	// singleton class has been created
	void Awake()
	{
		// Duplicates destroy their GameObject before registering anything, so the processor and
		// refresh callback below are added only by the kept instance.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}

		instance = this;

		DontDestroyOnLoad(this.gameObject);

		LuaScript._RegisterCustomTypes();
		RegisterScriptInitializationProcessor(LuaScript._InitializeTDTScript);
		ArborConfig.RegisterOnRefreshedCallback(_InitializeStartupScripts);


		Script.GlobalOptions.RethrowExceptionNested = true;

		data_registration_finished = false;

	}

	static bool data_registration_finished = false;

	public static DynValue ExecuteLuaScript(string script_string, string script_caching_id = null, DelegateVoidScriptParam context_setter = null){

		Script script = null;
		DynValue d = null;

		// A cached call reuses the compiled function and its Script and skips script creation and
		// Initialize, so globals set on that Script persist between calls.
		if( script_caching_id != null && lua_function_cache.ContainsKey(script_caching_id)){ //If we're set use caching, and we've cached...
			d = lua_function_cache[script_caching_id];
			script = script_cache[script_caching_id];
		}else{
			script = new Script(CoreModules.Basic | CoreModules.TableIterators | CoreModules.Metatables | CoreModules.String | CoreModules.Table | CoreModules.Math | CoreModules.Coroutine | CoreModules.OS_Time | CoreModules.Dynamic | CoreModules.Json);

			Initialize(script);

			try{
				// The newline before end stops a trailing -- comment in the snippet from hiding
				// end. Since the prefix shares the first line, line numbers in errors match the
				// snippet's own lines.
				script_string = "function () " + script_string + "\n end";
				d = script.LoadFunction(script_string);
			}catch(Exception e){
				// After a load failure d stays null. With a cache id that null is stored too, so
				// later calls with that id return null without loading again.
				ArborDebug.LogError("[ArborLuaManager.ExecuteLuaScript] Failed to load function [" + script_string + "] due to " + e.Message);
			}

			if(script_caching_id != null){
				script_cache[script_caching_id] = script;
				lua_function_cache[script_caching_id] = d;
			}
		}

		// Runs on every call, cached or not, before the function, so it can set per-call globals
		// on the reused Script.
		if(context_setter != null)
			context_setter(script);

		if(d == null)
			return null;

		try{
			// The snippet's return value is passed back to the caller.
			return d.Function.Call();
		}catch(InternalErrorException e){
			ArborDebug.LogError(script_string);
			ArborDebug.LogError("[ArborLuaManager] (InternalErrorException) " +  e.TargetSite + " " + e.StackTrace + " " + e.Source + " " + e.Message + " " + e.InstructionPtr + " " + e.InnerException + " " + e.CallStack + " " + e.Data + " " + e.DecoratedMessage);
		}catch(SyntaxErrorException e){
			ArborDebug.LogError(script_string);
			ArborDebug.LogError("[ArborLuaManager] (SyntaxErrorException) " +  e.TargetSite + " " + e.StackTrace + " " + e.Source + " " + e.Message + " " + e.InstructionPtr + " " + e.InnerException + " " + e.CallStack + " " + e.Data + " " + e.DecoratedMessage);
		}catch(ScriptRuntimeException e){
			// With a call stack, only the first frame's line and message are logged; without one,
			// the whole snippet is logged for context.
			if(e.CallStack != null && e.CallStack.Count > 0){
				ArborDebug.LogError("[ArborLuaManager] (ScriptRuntimeException) Line " + e.CallStack[0].Location.ToLine + " : " + e.DecoratedMessage);
			}else{
				ArborDebug.LogError("[ArborLuaManager] (ScriptRuntimeException) " + e.DecoratedMessage + " [\n" + script_string + "]\n");			
			}
		}

		// Every caught error ends here with null, the same result as a skipped load.
		return null;

	}


	/// <summary>
	/// Gives callers a script with the same modules and globals as ExecuteLuaScript, without
	/// compiling or caching anything.
	/// </summary>
	public static Script GenerateLuaScript(){

		Script script = new Script(CoreModules.Basic | CoreModules.TableIterators | CoreModules.Metatables | CoreModules.String | CoreModules.Table | CoreModules.Math | CoreModules.Coroutine | CoreModules.OS_Time | CoreModules.Dynamic | CoreModules.Json);

		Initialize(script);

		return script;

	}

	static void Initialize(Script s){

		if(lb == null)
			lb = new ArborLuaBase();
		if(lg == null)
			lg = new LuaGame();
		
		// MoonSharp keeps UserData registrations process-wide, so they are done only while the
		// flag is false; later scripts just get their globals.
		if(!data_registration_finished){
			UserData.RegisterType<ArborLuaBase>(InteropAccessMode.Reflection);
			UserData.RegisterType<LuaGame>(InteropAccessMode.Reflection);

			UserData.DefaultAccessMode = InteropAccessMode.Reflection;
			UserData.RegisterType<DebugLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<VectorLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborConfigLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<TimeLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<MathLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<Vector3>(InteropAccessMode.Reflection);
			UserData.RegisterType<Quaternion>(InteropAccessMode.Reflection);
			UserData.RegisterType<Color>(InteropAccessMode.Reflection);
			UserData.RegisterType<AudioSourceLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<AudioSource>(InteropAccessMode.Reflection);
			UserData.RegisterType<AudioClip>(InteropAccessMode.Reflection);
			UserData.RegisterType<GameObjectLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<GameObject>(InteropAccessMode.Reflection);
			UserData.RegisterType<ThisGameObjectLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<TransformLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<Transform>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborPopupManagerLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborPopupConfig>(InteropAccessMode.Reflection);
			UserData.RegisterType<HasData>(InteropAccessMode.Reflection);
			UserData.RegisterType<TimeManagerLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborSpeechManagerLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborEventBusLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<PlayerPrefsLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborSceneManagerLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborCutsceneManager>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborSpeechManagerLuaProxy>(InteropAccessMode.Reflection);

			UserData.RegisterType<Quaternion>(InteropAccessMode.Reflection);

			UserData.RegisterType<CameraLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<Camera>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborMonetizationManagerLuaProxy>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborUIManagerLuaProxy>(InteropAccessMode.Reflection);
			UserData.RegisterType<ArborMenuConfig>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborMailManagerLuaProxy>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborUserManagerLuaProxy>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborPaymentsManagerLuaProxy>(InteropAccessMode.Reflection);

			UserData.RegisterType<ArborDialogueManagerLuaProxy>(InteropAccessMode.Reflection);

			data_registration_finished = true;
		}

		// base system stuff...
		s.Globals["LuaBase"] = lb;
		// Color and ArborMenuConfig are given as types, not instances, so Lua reaches their static
		// members.
		s.Globals["Color"] = typeof(Color);
		// Application names the same shared LuaBase object. The aliases below for Vector3,
		// AudioSource, ArborSceneManager and ArborPaymentsManager work the same way: each pair is
		// one object.
		s.Globals["Application"] = lb;
		s.Globals["LuaGame"] = lg;
		s.Globals["Mathf"] = new MathLuaProxy();
		s.Globals["Time"] = new TimeLuaProxy();

		s.Globals["ArborConfig"] = new ArborConfigLuaProxy();

		s.Globals["Vector3"] = new VectorLuaProxy();

		s.Globals["Vector2"] = s.Globals["Vector3"];
		s.Globals["Vector"] = s.Globals["Vector3"];

		s.Globals["AudioSource"] = new AudioSourceLuaProxy();
		s.Globals["ArborAudioManager"] = s.Globals["AudioSource"];

		s.Globals["GameObject"] = new GameObjectLuaProxy();

		s.Globals["Destroy"] = (Action<GameObject>)GameObjectLuaProxy.Destroy;

		s.Globals["ArborPopupManager"] = new ArborPopupManagerLuaProxy();

		s.Globals["ArborEventBus"] = new ArborEventBusLuaProxy();

		s.Globals["ArborTimeManager"] = new TimeManagerLuaProxy();

		s.Globals["ArborSpeechManagerLuaProxy"] = new ArborSpeechManagerLuaProxy();

		s.Globals["Debug"] = new DebugLuaProxy();

		// Camera.main is read when the script is built, so a cached script keeps the camera it
		// first saw.
		s.Globals["Camera"] = new CameraLuaProxy(Camera.main);

		s.Globals["PlayerPrefs"] = new PlayerPrefsLuaProxy();

		s.Globals["ArborMonetizationManager"] = new ArborMonetizationManagerLuaProxy();

		s.Globals["ArborSceneManager"] = new ArborSceneManagerLuaProxy();
		s.Globals["SceneManager"] = s.Globals["ArborSceneManager"];

		s.Globals["ArborUIManager"] = new ArborUIManagerLuaProxy();
		s.Globals["ArborMenuConfig"] = typeof(ArborMenuConfig);

		s.Globals["ArborMailManager"] = new ArborMailManagerLuaProxy();

		s.Globals["ArborUserManager"] = new ArborUserManagerLuaProxy();

		s.Globals["ArborPaymentsManager"] = new ArborPaymentsManagerLuaProxy();
		s.Globals["ArborPaymentManager"] = s.Globals["ArborPaymentsManager"];

		s.Globals["DialogueManager"] = new ArborDialogueManagerLuaProxy();

		// Processors run last, so they can add to or replace any global set above.
		if(script_initialization_processors != null)
			script_initialization_processors(s);
	}

	private void _InitializeStartupScripts()
	{
		try{
			// Reads column C, rows 5 to 100, of the _startup_scripts sheet. Any exception from the
			// query or the loop lands in the catch below.
			ArborSpreadsheetQuery q = ArborConfig.Query("C5:C100", "_startup_scripts");

			for(int i = 0; i < q.GetHeight(); i++){
				string script = q.GetString(0, i);

				if(script == null || script.Trim() == "")
					continue;

				// Each row is cached under its index, so the third row becomes startup_script_2.
				// Blank rows are skipped but still use up an index.
				ExecuteLuaScript(script, "startup_script_" + i);			
			}

		}catch(Exception){
			// A missing sheet is taken to mean the game uses no startup scripts, so only a warning
			// is logged.
			ArborDebug.LogWarning("[ArborLuaManager] This game is not using the special _startup_scripts sheet.");
		}

	}

}
