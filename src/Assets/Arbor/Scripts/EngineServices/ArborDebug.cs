using System.Diagnostics;
using UnityEngine;

using Debug=UnityEngine.Debug;
using System.Collections.Generic;

public class ArborDebug : MonoBehaviour {

	private static ArborDebug instance;

	void Awake()
	{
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
	}

	public static void Log(object msg){
	}

	public static void LogWarning(object msg){
	}

	public static void LogError(string msg){
	}

	void OnDestroy() 
	{
		Application.logMessageReceivedThreaded -= HandleLog;
	}
}
