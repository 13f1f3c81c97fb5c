// Stand-in for the Unity engine: Scene, a handle on a loaded scene
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		Single,
		Additive
	}

	internal sealed class SceneData {
		public string name;
		public int buildIndex;
		public bool loaded = true;
	}

	public struct Scene {
		internal readonly SceneData data;

		internal Scene(SceneData data) {
			this.data = data;
		}

		public string name {
			get { return data?.name; }
		}

		public int buildIndex {
			get { return data == null ? -1 : data.buildIndex; }
		}

		public bool isLoaded {
			get { return data != null && data.loaded; }
		}

		public int rootCount {
			get { return GetRootGameObjects().Length; }
		}

		/// <summary>
		/// Unloaded scenes give an empty array here; Unity throws an ArgumentException instead.
		/// </summary>
		public GameObject[] GetRootGameObjects() {
			List<GameObject> roots = new List<GameObject>();
			if (isLoaded) {
				foreach (GameObject go in Engine.objects) {
					if (go.sceneData == data && go.transform.parent is null && !go.isAsset) {
						roots.Add(go);
					}
				}
			}
			return roots.ToArray();
		}

		public override bool Equals(object other) {
			return other is Scene s && s.data == data;
		}

		public override int GetHashCode() {
			return data == null ? 0 : data.GetHashCode();
		}
	}
}
