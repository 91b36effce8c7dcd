// Stands in for Unity Analytics and its DataPrivacy helper: no service is reached, events are dropped.
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		AnalyticsDisabled
	}

	public static class Analytics
	{
		public static bool enabled = true;
		public static bool deviceStatsEnabled = true;

		/// <summary>
		/// Drops the event. Reports AnalyticsDisabled while analytics are off.
		/// </summary>
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			return enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
		}

		public static AnalyticsResult SetUserId(string userId)
		{
			return enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
		}

		public static AnalyticsResult FlushEvents()
		{
			return enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
		}
	}

	public static class DataPrivacy
	{
		/// <summary>
		/// The privacy service cannot be reached, so the request always fails.
		/// </summary>
		public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
		{
			if (failure != null)
				failure("Data privacy service not reachable (offline)");
		}
	}
}
