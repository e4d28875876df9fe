// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent prints the event and answers NotInitialized.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder();
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> kv in eventData)
				{
					if (sb.Length > 0)
						sb.Append(',');
					sb.Append(kv.Key).Append('=').Append(kv.Value);
				}
			}
			Debug.Log("analytics " + customEventName + " " + sb.ToString());
			// Nothing is sent; Unity Analytics would deliver the event to its service.
			return AnalyticsResult.NotInitialized;
		}
	}
}
