// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine {
	public static class PlayerPrefs {
		const string FileName = "PlayerPrefs.json";
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string loadedFrom;

		public static int GetInt(string key, int defaultValue = 0) {
			object v = Lookup(key);
			return v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			object v = Lookup(key);
			return v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			object v = Lookup(key);
			return v as string ?? defaultValue;
		}

		public static void SetInt(string key, int value) { Store(key, value); }
		public static void SetFloat(string key, float value) { Store(key, value); }
		public static void SetString(string key, string value) { Store(key, value ?? ""); }

		/// <summary>
		/// Removing a key rewrites the file at once, whereas Unity keeps the deletion in memory
		/// until Save or application quit.
		/// </summary>
		public static void DeleteKey(string key) {
			Load();
			values.Remove(key);
			Save();
		}

		/// <summary>
		/// Unity keeps preferences in a platform store, such as the Windows registry or a macOS
		/// plist, rather than a JSON file in persistentDataPath; here an empty persistentDataPath
		/// means nothing is written.
		/// </summary>
		public static void Save() {
			Load();
			string path = FilePath();
			if (path == null) {
				return;
			}
			JsonObject root = new JsonObject();
			foreach (KeyValuePair<string, object> pair in values) {
				JsonObject entry = new JsonObject();
				if (pair.Value is int) {
					entry["int"] = (int)pair.Value;
				} else if (pair.Value is float) {
					entry["float"] = (float)pair.Value;
				} else {
					entry["string"] = (string)pair.Value;
				}
				root[pair.Key] = entry;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
		}

		static object Lookup(string key) {
			Load();
			object v;
			return key != null && values.TryGetValue(key, out v) ? v : null;
		}

		// Every change is written at once, so nothing is lost if the program stops without Save.
		static void Store(string key, object value) {
			Load();
			values[key] = value;
			Save();
		}

		static string FilePath() {
			string dir = Application.persistentDataPath;
			return string.IsNullOrEmpty(dir) ? null : Path.GetFullPath(Path.Combine(dir, FileName));
		}

		// Rereads the file whenever persistentDataPath points somewhere else.
		static void Load() {
			string path = FilePath();
			if (path == loadedFrom) {
				return;
			}
			loadedFrom = path;
			values.Clear();
			if (path == null || !File.Exists(path)) {
				return;
			}
			try {
				JsonObject root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
				if (root == null) {
					return;
				}
				foreach (KeyValuePair<string, JsonNode> pair in root) {
					JsonObject entry = pair.Value as JsonObject;
					if (entry == null) {
						continue;
					}
					if (entry.ContainsKey("int")) {
						values[pair.Key] = (int)entry["int"];
					} else if (entry.ContainsKey("float")) {
						values[pair.Key] = (float)entry["float"];
					} else if (entry.ContainsKey("string")) {
						values[pair.Key] = (string)entry["string"];
					}
				}
			} catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException) {
				Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message);
			}
		}
	}
}
