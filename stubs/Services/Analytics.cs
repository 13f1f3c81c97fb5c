// Stand-in for the engine's analytics service (UnityEngine.Analytics): records and prints custom events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {
	public enum AnalyticsResult {
		Ok
	}

	public static class Analytics {
		// Every custom event sent since the last Engine.Reset, with a copy of its fields.
		public static readonly List<(string name, Dictionary<string, object> data)> Events = new List<(string, Dictionary<string, object>)>();

		static Analytics() {
			Engine.OnReset += () => Events.Clear();
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Dictionary<string, object> copy = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
			Events.Add((customEventName, copy));
			Debug.Log("Analytics event " + customEventName + " {" + string.Join(", ", copy.Select(p => p.Key + ": " + p.Value)) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
