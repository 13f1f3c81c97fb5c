// Stand-in for the Unity engine: SceneManager, loading the scenes the host registers (each built by code)
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		sealed class Entry {
			public string name;
			public Action build;
		}

		sealed class Request {
			public Entry load;
			public LoadSceneMode mode;
			public SceneData unload;
			public AsyncOperation op;
		}

		static readonly List<Entry> buildList = new List<Entry>();
		static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<Request> pending = new List<Request>();
		static SceneData active, building, dontDestroy;

		// Host: adds a scene to the build list (build index = registration order); the same name again replaces its builder.
		public static void Register(string name, Action build) {
			Entry e = buildList.Find(x => x.name == name);
			if (e == null) {
				buildList.Add(new Entry { name = name, build = build });
			} else {
				e.build = build;
			}
		}

		public static int sceneCountInBuildSettings {
			get { return buildList.Count; }
		}

		public static Scene GetActiveScene() {
			return new Scene(active);
		}

		public static bool SetActiveScene(Scene scene) {
			if (!scene.isLoaded || scene.data == dontDestroy) {
				return false;
			}
			active = scene.data;
			return true;
		}

		public static Scene GetSceneByName(string name) {
			return new Scene(loaded.Find(s => s.name == name));
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			Queue(buildList.Find(x => x.name == sceneName), mode, sceneName);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) {
			Queue(ByIndex(sceneBuildIndex), mode, "#" + sceneBuildIndex);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			return Queue(buildList.Find(x => x.name == sceneName), mode, sceneName);
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene) {
			if (!scene.isLoaded) {
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			pending.Add(new Request { unload = scene.data, op = op });
			return op;
		}

		static Entry ByIndex(int index) {
			return index >= 0 && index < buildList.Count ? buildList[index] : null;
		}

		// Loads happen at the start of the next frame, as Unity's do.
		static AsyncOperation Queue(Entry entry, LoadSceneMode mode, string what) {
			if (entry == null) {
				Engine.Log("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			pending.Add(new Request { load = entry, mode = mode, op = op });
			return op;
		}

		internal static SceneData DontDestroyScene {
			get {
				if (dontDestroy == null) {
					dontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
				}
				return dontDestroy;
			}
		}

		// The scene a new GameObject belongs to: the one being built, else the active one.
		internal static SceneData TargetScene {
			get {
				if (building != null) {
					return building;
				}
				if (active == null) {
					active = new SceneData { name = "", buildIndex = -1 };
					loaded.Add(active);
				}
				return active;
			}
		}

		internal static void ProcessPending() {
			Request[] batch = pending.ToArray();
			pending.Clear();
			foreach (Request r in batch) {
				if (r.unload != null) {
					Unload(r.unload);
				} else {
					Load(r);
				}
				r.op.isDone = true;
			}
		}

		static void Load(Request r) {
			SceneData scene = new SceneData { name = r.load.name, buildIndex = buildList.IndexOf(r.load) };
			if (r.mode == LoadSceneMode.Single) {
				SceneData[] old = loaded.ToArray();
				active = scene;
				foreach (SceneData s in old) {
					Unload(s);
				}
				Time.levelTimeValue = 0;
			}
			loaded.Add(scene);
			if (active == null) {
				active = scene;
			}
			building = scene;
			Engine.suspended++;
			try {
				r.load.build();
			} catch (Exception e) {
				Engine.Report(e, null, "building scene " + scene.name);
			} finally {
				Engine.Resume();
				building = null;
			}
		}

		static void Unload(SceneData scene) {
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (go.sceneData == scene && go.transform.parent is null && !go.isAsset) {
					Engine.DestroyNow(go);
				}
			}
			scene.loaded = false;
			loaded.Remove(scene);
			if (active == scene) {
				active = loaded.Count > 0 ? loaded[0] : null;
			}
		}

		internal static void ResetState() {
			foreach (SceneData s in loaded) {
				s.loaded = false;
			}
			if (dontDestroy != null) {
				dontDestroy.loaded = false;
			}
			loaded.Clear();
			pending.Clear();
			active = building = dontDestroy = null;
		}
	}
}
