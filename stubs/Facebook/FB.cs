// Stand-in for the Facebook SDK for Unity: initialises at once, records and prints app events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity {
	public delegate void InitDelegate();

	public static class FB {
		// Every app event logged since the last Engine.Reset (ActivateApp logs fb_mobile_activate_app).
		public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> LoggedEvents = new List<(string, float?, Dictionary<string, object>)>();

		static FB() {
			Engine.OnReset += () => {
				IsInitialized = false;
				LoggedEvents.Clear();
			};
		}

		public static bool IsInitialized { get; private set; }

		public static void Init(InitDelegate onInitComplete = null) {
			IsInitialized = true;
			if (onInitComplete != null) {
				onInitComplete();
			}
		}

		public static void ActivateApp() {
			LogAppEvent("fb_mobile_activate_app");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) {
			Dictionary<string, object> copy = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
			LoggedEvents.Add((logEvent, valueToSum, copy));
			Debug.Log("FB app event " + logEvent + (valueToSum.HasValue ? " value " + valueToSum.Value : "")
				+ " {" + string.Join(", ", copy.Select(p => p.Key + ": " + p.Value)) + "}");
		}
	}
}
