/*
 * Gives Lua scripts, through the LuaBase and Application globals, logging, quitting, URL opening,
 * fire-and-forget HTTP calls, and reads and writes of config sheet values, each passed straight to
 * the engine or an Arbor service.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

[UnityEngine.Scripting.Preserve]
[MoonSharpUserData]
public class ArborLuaBase 
{

	public static void Log(string s){
		ArborDebug.Log(s);
	}

	public static void LogError(string e){
		ArborDebug.LogError(e);
	}

	public static void Quit(){
		UnityEngine.Application.Quit();
	}

	public static void OpenURL (string url) {
		UnityEngine.Application.OpenURL(url);
	}

	public static void POST(string url, string data) {
		// No success handler is given, so responses are dropped and only failures are logged, with
		// the URL and status code.
		ArborWeb.POST(url, data, null, delegate(string error, string msg, int code) { ArborDebug.LogWarning("[LuaBase.POST] [" + url + "] failed [" + code + "] " + error); }, null);
	}

	public static void GET(string url) {
		ArborWeb.Get(url, null, null, delegate(string error) { ArborDebug.LogWarning("[LuaBase.GET] [" + url + "] failed " + error); }, null, should_download_texture: false);
	}

	//Runtime data call
	public string DB(string key, string sheet_name)
	{
		return ArborConfig.DB(key, sheet_name);
	}

	public float DBFloat(string key, string sheet_name)
	{
		return ArborConfig.DBFloat(key, sheet_name);
	}

	public void DBSet(string key, string sheet_name, string val)
	{
		ArborConfig.DBSet(key, sheet_name, val);
	}

	public void DBSet(string key, string sheet_name, float val)
	{
		// Floats are written as their ToString text, so the stored value is a string.
		ArborConfig.DBSet(key, sheet_name, val.ToString());
	}

}
