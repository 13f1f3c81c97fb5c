// Stand-in for the Unity engine: Application (settings the host may change, Quit)
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		LinuxPlayer = 13
	}

	public static class Application {
		static string dataPath;

		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform { get; set; } = CurrentPlatform();

		// The folder PlayerPrefs and the game's files are saved in; the host points it where it likes.
		public static string persistentDataPath {
			get {
				if (dataPath == null) {
					dataPath = Path.Combine(Path.GetTempPath(), "GamePersistentData");
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
			set { dataPath = value; }
		}

		public static void Quit() {
			Engine.SendToAwake("OnApplicationQuit", null);
			Engine.QuitRequested = true;
		}

		static RuntimePlatform CurrentPlatform() {
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
				return RuntimePlatform.WindowsPlayer;
			}
			return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		}
	}
}
