/*
 * Persistent single-instance component that reports timing and framerate as Unity Analytics custom
 * events. On first wake it stores a first-interaction time, hooks scene loads and starts a
 * coroutine that sends the latest framerate every 15 seconds after an initial 5-second wait. Each
 * frame it samples framerate and, until the title scene loads, adds up time while the auth screen
 * is hidden. The first title load reports both the time since wake and that added-up time, once
 * per run. A static method lets other code send JSON packets as events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;

using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class ArborAnalyticsManager : MonoBehaviour
{
	private static ArborAnalyticsManager _instance;
	private BasicAWSCredentials creds;

	private static float first_interaction_timestamp;
	private static float pre_title_loading_accumulated_time;
	private static bool recorded_load_time;

	void Awake()
	{
		// A later instance destroys its own object, so only the first one survives scene loads.
		if (_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
		UnityEngine.Analytics.AnalyticsEvent.FirstInteraction(null, null);
		first_interaction_timestamp = Time.time;
		SceneManager.sceneLoaded += _OnSceneLoaded;
		StartCoroutine(ReportFramerate());
	}

	void Update()
	{
		// Time spent with the auth screen visible is left out of the loading total.
		if (!recorded_load_time && !ArborAuthManager.IsVisible())
		{
			pre_title_loading_accumulated_time += Time.deltaTime;
		}
		MonitorFramerate();
	}


	//FRAMERATE ==

	float updateRate = 4.0f;  // 4 updates per sec.

	long frameCount = 0;
	float dt = 0.0f;
	float fps = 0.0f;

	void MonitorFramerate()
	{
		++frameCount;
		dt += Time.deltaTime;
		// At 4 updates a second the window is 0.25 s; 16 frames over 0.26 s gives about 61.5 fps,
		// and the extra 0.01 s carries into the next window.
		if (dt > 1.0f / updateRate)
		{
			fps = frameCount / dt;
			frameCount = 0;
			dt -= 1.0f / updateRate;
		}
	}

	private IEnumerator ReportFramerate()
	{
		if (!ArborConfig.IsInitialized())
		{	
			yield return null;
		}
		yield return new WaitForSeconds(5);
		while (true)
		{
			yield return new WaitForSeconds(15);
			// The event name starts with the platform and the key names the current scene, so
			// readings separate by both.
			UnityEngine.Analytics.AnalyticsEvent.Custom(
				Application.platform + "_framerate",
				new Dictionary<string, object>
				{
					{ "framerate_" + SceneTransitionManager.GetCurrentSceneName(), fps }
				}
			);
		}
	}

	void _OnSceneLoaded(Scene s, LoadSceneMode mode)
	{
		// The flag is static, so later title loads in the same run report nothing.
		if (s.name == "title" && !recorded_load_time)
		{
			ArborDebug.Log("Reported pre title period time : " + (Time.time - first_interaction_timestamp));
			ArborDebug.Log("Reported loading time : " + pre_title_loading_accumulated_time);
			UnityEngine.Analytics.AnalyticsEvent.Custom(
				Application.platform + "_pre_title_period",
				new Dictionary<string, object>
				{
					{ "time_sec", Time.time - first_interaction_timestamp }
				}
			);
			UnityEngine.Analytics.AnalyticsEvent.Custom(
				Application.platform + "_pre_title_loading_time",
				new Dictionary<string, object>
				{
					{ "time_sec", pre_title_loading_accumulated_time }
				}
			);
			recorded_load_time = true;
		}
	}

	// The packet goes out as a custom analytics event named by its type, its JSON fields as the event's data.
	public static void SendAnalyticsPacket(string json_datum_type, string json_datum_blob)
	{
		Dictionary<string, object> data;
		try
		{
			data = JsonConvert.DeserializeObject<Dictionary<string, object>>(json_datum_blob);
		}
		catch (JsonException)
		{
			// JSON that fails to parse is sent as one "blob" entry holding the raw text.
			data = new Dictionary<string, object> { { "blob", json_datum_blob } };
		}
		UnityEngine.Analytics.AnalyticsEvent.Custom(json_datum_type, data);
	}
}
