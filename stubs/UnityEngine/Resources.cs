// Stand-in for the Unity engine: Resources, loading the prefabs and assets the host registers by path
using System.Collections.Generic;

namespace UnityEngine {
	public static class Resources {
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// Host: makes obj loadable under path; a GameObject becomes a prefab (see Engine.NewPrefab).
		public static void Register(string path, Object obj) {
			if (obj is GameObject go) {
				go.isAsset = true;
				go.sceneData = null;
				Engine.RefreshTree(go.transform);
			}
			assets[path] = obj;
		}

		public static Object Load(string path) {
			assets.TryGetValue(path, out Object obj);
			return obj;
		}

		public static T Load<T>(string path) where T : Object {
			return Load(path) as T;
		}

		internal static void Clear() {
			assets.Clear();
		}
	}
}
