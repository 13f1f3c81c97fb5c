using UnityEngine;

namespace SOPhys2D {

	/// <summary>
	/// Keeps secret levels apart: once one has loaded, portals into another stay shut for
	/// WaitBetweenSecretLevels seconds of game time.
	/// </summary>
	public static class SecretLevelScheduler {

		public const float WaitBetweenSecretLevels = 60f;

		private static float lastSecretLevelTime = float.NegativeInfinity;

		public static void ResetTimeSinceSecretLevel() {
			lastSecretLevelTime = Time.time;
		}

		public static bool CanOpenSecretLevel() {
			return Time.time - lastSecretLevelTime >= WaitBetweenSecretLevels;
		}
	}
}
