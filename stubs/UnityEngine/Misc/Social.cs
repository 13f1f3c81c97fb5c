// Stand-in for the Unity engine: Social (no game service is reached: no user signs in, reports fail)
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
	}

	public interface ILocalUser : IUserProfile {
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public class LocalUser : ILocalUser {
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback) {
			if (callback != null) {
				callback(false);
			}
		}
	}
}

namespace UnityEngine {
	public static class Social {
		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback) {
			if (callback != null) {
				callback(false);
			}
		}

		public static void ShowLeaderboardUI() {
		}
	}
}
