// Stand-in for the engine's ad service (UnityEngine.Advertisements): an ad is always ready and watched to the end; its result arrives on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements {
	public enum ShowResult {
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {
		// The placements shown since the last Engine.Reset.
		public static readonly List<string> Shown = new List<string>();

		static Advertisement() {
			Engine.OnReset += () => Shown.Clear();
		}

		public static bool IsReady(string placementId) {
			return true;
		}

		public static void Show(string placementId, ShowOptions options) {
			Shown.Add(placementId);
			Debug.Log("Ad shown: " + placementId);
			if (options != null && options.resultCallback != null) {
				Engine.NextFrame(() => options.resultCallback(ShowResult.Finished));
			}
		}
	}
}
