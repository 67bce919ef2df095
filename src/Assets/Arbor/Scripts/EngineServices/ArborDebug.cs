/*
 * Keeps one logging object that forwards each distinct error or exception message to Unity
 * Analytics as a "client_error" event, alongside static wrappers over Unity's Debug logging.
 */
using System.Diagnostics;
using UnityEngine;

using Debug=UnityEngine.Debug;
using System.Collections.Generic;

public class ArborDebug : MonoBehaviour {

	private static ArborDebug instance;

	void Awake()
	{
		// A second copy destroys its own GameObject before subscribing, so HandleLog is hooked
		// only once.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		}

		ArborGameObject.DontDestroyOnLoad(this.gameObject);

		instance = this;

		Application.logMessageReceivedThreaded += HandleLog;
	}

	static HashSet<string> _already_sent_errors = new HashSet<string>();

	static void HandleLog(string log_string, string stack_trace, LogType type)
	{
		if (type != LogType.Error && type != LogType.Exception) return;
		// The threaded log callback can run on any thread, so the set is locked; each message text
		// is reported only once per run.
		lock (_already_sent_errors) {
			if (!_already_sent_errors.Add(log_string)) return;
		}
		UnityEngine.Analytics.AnalyticsEvent.Custom("client_error", new Dictionary<string, object> { { "message", log_string } });
	}

	public static void Log(object msg){
		Debug.Log(msg);
	}

	public static void LogWarning(object msg){
		Debug.LogWarning(msg);
	}

	public static void LogError(string msg){
		Debug.LogError(msg);
	}

	void OnDestroy() 
	{
		// Duplicates never subscribed, so only the live instance unhooks.
		if (instance != this) return;
		Application.logMessageReceivedThreaded -= HandleLog;
	}
}
