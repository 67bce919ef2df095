// Stand-in for Unity Analytics: each event prints what it would send.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Events are only added to the sent list and printed to the console, each call returning Ok,
	/// while Unity sends them to its service and can return NotInitialized, AnalyticsDisabled or a
	/// limit result.
	/// </summary>
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
	public enum StoreType { Soft, Premium }

	public static class AnalyticsEvent
	{
		/// <summary>Every event sent, in order (the analytics service's view of this run).</summary>
		public static readonly List<string> sent = new List<string>();

		static AnalyticsResult Send(string name, IDictionary<string, object> data)
		{
			string line = name + (data == null || data.Count == 0 ? "" : " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
			sent.Add(line);
			StandIn.Settings.console.WriteLine("[analytics] " + line);
			return AnalyticsResult.Ok;
		}
		static Dictionary<string, object> With(IDictionary<string, object> data, params (string, object)[] fields)
		{
			var d = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
			foreach (var (k, v) in fields) d[k] = v;
			return d;
		}

		public static AnalyticsResult Custom(string name, IDictionary<string, object> data = null) { return Send(name, data); }
		public static AnalyticsResult GameStart(IDictionary<string, object> data = null) { return Send("game_start", data); }
		public static AnalyticsResult GameOver(object level = null, IDictionary<string, object> data = null) { return Send("game_over", With(data, ("level", level))); }
		public static AnalyticsResult FirstInteraction(string action_id = null, IDictionary<string, object> data = null) { return Send("first_interaction", With(data, ("action_id", action_id))); }
		public static AnalyticsResult CutsceneStart(string name, IDictionary<string, object> data = null) { return Send("cutscene_start", With(data, ("scene_name", name))); }
		public static AnalyticsResult CutsceneSkip(string name, IDictionary<string, object> data = null) { return Send("cutscene_skip", With(data, ("scene_name", name))); }
		public static AnalyticsResult LevelStart(string level, IDictionary<string, object> data = null) { return Send("level_start", With(data, ("level_name", level))); }
		public static AnalyticsResult LevelComplete(string level, IDictionary<string, object> data = null) { return Send("level_complete", With(data, ("level_name", level))); }
		public static AnalyticsResult LevelFail(string level, IDictionary<string, object> data = null) { return Send("level_fail", With(data, ("level_name", level))); }
		public static AnalyticsResult StoreOpened(StoreType type, IDictionary<string, object> data = null) { return Send("store_opened", With(data, ("type", type))); }
		/// <summary>
		/// item_name is dropped here, as are item_type, level and transaction_id in IAPTransaction,
		/// whereas Unity adds them to the event data when they are given.
		/// </summary>
		public static AnalyticsResult StoreItemClick(StoreType type, string item_id, string item_name = null, IDictionary<string, object> data = null) { return Send("store_item_click", With(data, ("type", type), ("item_id", item_id))); }
		public static AnalyticsResult IAPTransaction(string context, float price, string item_id, string item_type = null, string level = null, string transaction_id = null, IDictionary<string, object> data = null)
		{
			return Send("iap_transaction", With(data, ("transaction_context", context), ("price", price), ("item_id", item_id)));
		}
	}

	public static class DataPrivacy
	{
		/// <summary>The privacy page comes from the analytics service; the stand-in answers with its own page.</summary>
		public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null) { success("https://payments.example/privacy"); }
	}
}
