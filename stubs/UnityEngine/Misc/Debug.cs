// Stand-in for the Unity engine: Debug (logs to standard output; drawn lines are only recorded) and LogType
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum LogType {
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug {
		public static bool isDebugBuild { get { return true; } }

		// The lines drawn since the last Engine.Reset.
		public static readonly List<(Vector3 start, Vector3 end, Color color)> Lines = new List<(Vector3, Vector3, Color)>();

		static Debug() {
			Engine.OnReset += () => Lines.Clear();
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		static void Write(LogType type, object message) {
			string text = message == null ? "Null" : message.ToString();
			switch (type) {
				case LogType.Warning: text = "Warning: " + text; break;
				case LogType.Error: text = "Error: " + text; break;
				case LogType.Exception: text = "Exception: " + text; break;
			}
			Console.WriteLine(text);
		}

		/// <summary>
		/// Duration and depthTest are ignored, and lines stay in Lines until Engine.Reset; with no
		/// color given it records default(Color), all zeros, where Unity draws white.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) {
			Lines.Add((start, end, color));
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) {
			Lines.Add((start, start + dir, color));
		}
	}
}
