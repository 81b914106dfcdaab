// Stand-in for the GameAnalytics Unity SDK (analytics service not reachable): records design events and logs them.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		public class DesignEvent
		{
			public string eventName;
			public float? value;
			public override string ToString() { return value.HasValue ? eventName + " = " + value.Value : eventName; }
		}

		/// <summary>Every event sent so far, in order (tests read and clear it).</summary>
		public static List<DesignEvent> events = new List<DesignEvent>();

		public static void NewDesignEvent(string eventName) { Record(eventName, null); }
		public static void NewDesignEvent(string eventName, float eventValue) { Record(eventName, eventValue); }

		static void Record(string eventName, float? value)
		{
			var e = new DesignEvent { eventName = eventName, value = value };
			events.Add(e);
			UnityEngine.Debug.Log("GameAnalytics design event: " + e);
		}
	}
}
