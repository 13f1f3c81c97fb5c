// Stand-in for the Unity engine: Time, advanced by the player loop one 0.02 s frame at a time
namespace UnityEngine {
	public static class Time {
		internal static double timeValue, fixedTimeValue, unscaledTimeValue, levelTimeValue;
		internal static float deltaTimeValue;
		internal static bool inFixedStep;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }

		public static float time {
			get { return (float)(inFixedStep ? fixedTimeValue : timeValue); }
		}

		public static float deltaTime {
			get { return inFixedStep ? fixedDeltaTime : deltaTimeValue; }
		}

		public static float unscaledTime {
			get { return (float)unscaledTimeValue; }
		}

		public static float timeSinceLevelLoad {
			get { return (float)levelTimeValue; }
		}

		internal static void Reset() {
			timeValue = fixedTimeValue = unscaledTimeValue = levelTimeValue = 0;
			deltaTimeValue = 0f;
			unscaledDeltaTime = 0f;
			inFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
