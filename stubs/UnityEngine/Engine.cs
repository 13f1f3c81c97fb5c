// Stand-in for the Unity engine: the player loop the host drives, and the script messages it sends
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Engine {
		public const float FrameTime = 0.02f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<MonoBehaviour> pendingRefresh = new List<MonoBehaviour>();
		static readonly List<Action> nextFrame = new List<Action>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static int suspended;

		// Host: extra work for Reset (other parts clear their own state here).
		public static event Action OnReset;

		// Host: exceptions thrown by scripts; they are logged and the loop goes on, as in Unity.
		public static readonly List<Exception> Errors = new List<Exception>();

		// Host: set once Application.Quit was called.
		public static bool QuitRequested { get; internal set; }

		// Host: runs one frame of FrameTime seconds.
		public static void Frame() {
			Action[] due = nextFrame.ToArray();
			nextFrame.Clear();
			SceneManager.ProcessPending();
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameTime;
			Time.unscaledTimeValue += FrameTime;
			Time.deltaTimeValue = FrameTime * Time.timeScale;
			Time.timeValue += Time.deltaTimeValue;
			Time.levelTimeValue += Time.deltaTimeValue;
			RunStarts();
			while (Time.timeScale > 0f && Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 1e-6) {
				Time.fixedTimeValue += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try {
					SendToAll("FixedUpdate");
					Physics2D.Simulate(Time.fixedDeltaTime);
					Coroutines.Run(LoopPhase.FixedUpdate);
				} finally {
					Time.inFixedStep = false;
				}
			}
			RunStarts();
			SendToAll("Update");
			Coroutines.Run(LoopPhase.Update);
			Coroutines.RunInvokes();
			foreach (Action a in due) {
				try {
					a();
				} catch (Exception e) {
					Report(e, null, "callback");
				}
			}
			SendToAll("LateUpdate");
			Renderer.UpdateVisibility();
			Coroutines.Run(LoopPhase.EndOfFrame);
			FlushDestroys();
			Input.Clear();
		}

		// A service's answer (e.g. an ad's result): run in the next frame's Update step, after coroutines and Invoke.
		internal static void NextFrame(Action action) {
			nextFrame.Add(action);
		}

		public static void RunFrames(int n) {
			for (int i = 0; i < n; i++) {
				Frame();
			}
		}

		public static void RunSeconds(float s) {
			RunFrames((int)Math.Round(s / FrameTime));
		}

		// Host: destroys every object (with no messages), unloads all scenes and clears time, input and resources.
		public static void Reset() {
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) {
					c.destroyed = true;
				}
			}
			objects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			pendingRefresh.Clear();
			nextFrame.Clear();
			suspended = 0;
			Coroutines.Clear();
			SceneManager.ResetState();
			Resources.Clear();
			Time.Reset();
			Input.Clear();
			Errors.Clear();
			QuitRequested = false;
			OnReset?.Invoke();
		}

		// Host: a GameObject kept as a prefab for Instantiate/Resources: in no scene, never awake, never found.
		// Children parented under it and components added to it belong to the prefab too.
		public static GameObject NewPrefab(string name) {
			GameObject go = new GameObject(name);
			go.isAsset = true;
			go.sceneData = null;
			return go;
		}

		// Host: the app goes to or comes back from the background.
		public static void SetApplicationPause(bool paused) {
			SendToAwake("OnApplicationPause", paused);
		}

		internal static void SendToAwake(string method, object arg) {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.awoken && !b.destroyed) {
					Call(b, method, arg);
				}
			}
		}

		static void SendToAll(string method) {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.onEnableCalled && b.started && !b.destroyed) {
					Call(b, method, null);
				}
			}
		}

		static void RunStarts() {
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.onEnableCalled && !b.started && !b.destroyed) {
					b.started = true;
					if (Call(b, "Start", null) is System.Collections.IEnumerator routine) {
						b.StartCoroutine(routine);
					}
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name) {
			if (methods.TryGetValue((type, name), out MethodInfo found)) {
				return found;
			}
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) {
						found = m;
						break;
					}
				}
			}
			methods[(type, name)] = found;
			return found;
		}

		// Calls a script message by name (0 or 1 parameter); exceptions are logged, as Unity does.
		internal static object Call(MonoBehaviour b, string name, object arg) {
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null) {
				return null;
			}
			try {
				return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
			} catch (TargetInvocationException e) {
				Report(e.InnerException ?? e, b, name);
			} catch (ArgumentException e) {
				Report(e, b, name);
			}
			return null;
		}

		internal static void Report(Exception e, Object where, string what) {
			Errors.Add(e);
			Console.Error.WriteLine(e.GetType().Name + " in " + where?.GetType().Name + "." + what + ": " + e.Message);
			Console.Error.WriteLine(e.StackTrace);
		}

		internal static void Log(string message) {
			Console.Error.WriteLine(message);
		}

		// Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
		internal static void Refresh(MonoBehaviour b) {
			if (suspended > 0) {
				pendingRefresh.Add(b);
				return;
			}
			bool live = !b.destroyed && b.gameObject.IsLive;
			if (live && !b.awoken) {
				b.awoken = true;
				Call(b, "Awake", null);
				live = !b.destroyed && b.gameObject.IsLive;
			}
			bool want = live && b.enabled;
			if (want && !b.onEnableCalled) {
				b.onEnableCalled = true;
				Call(b, "OnEnable", null);
			} else if (!want && b.onEnableCalled) {
				b.onEnableCalled = false;
				Call(b, "OnDisable", null);
			}
			if (!live) {
				Coroutines.StopAll(b);
			}
		}

		internal static void RefreshTree(Transform t) {
			foreach (Component c in t.gameObject.components.ToArray()) {
				if (c is MonoBehaviour mb) {
					Refresh(mb);
				}
			}
			foreach (Transform child in t.children.ToArray()) {
				RefreshTree(child);
			}
		}

		// Ends a build (scene load or Instantiate): the new behaviours wake up in creation order.
		internal static void Resume() {
			if (--suspended > 0) {
				return;
			}
			while (pendingRefresh.Count > 0) {
				MonoBehaviour[] batch = pendingRefresh.ToArray();
				pendingRefresh.Clear();
				foreach (MonoBehaviour b in batch) {
					Refresh(b);
				}
			}
		}

		internal static void DestroyLater(Object obj) {
			if (!Object.IsNull(obj) && !pendingDestroy.Contains(obj)) {
				pendingDestroy.Add(obj);
			}
		}

		static void FlushDestroys() {
			while (pendingDestroy.Count > 0) {
				Object obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj) {
			if (Object.IsNull(obj)) {
				return;
			}
			if (obj is GameObject go) {
				DestroyGameObject(go);
			} else if (obj is Transform) {
				Log("Destroying the transform component is not allowed.");
			} else if (obj is Component c) {
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go) {
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go.transform, tree);
			foreach (GameObject g in tree) {
				g.activeSelfValue = false;
			}
			foreach (GameObject g in tree) {
				foreach (Component c in g.components.ToArray()) {
					DestroyComponent(c);
				}
				g.destroyed = true;
				objects.Remove(g);
			}
			Transform parent = go.transform.parentTransform;
			if (!(parent is null)) {
				parent.children.Remove(go.transform);
			}
		}

		static void CollectTree(Transform t, List<GameObject> tree) {
			tree.Add(t.gameObject);
			foreach (Transform child in t.children) {
				CollectTree(child, tree);
			}
		}

		static void DestroyComponent(Component c) {
			if (c.destroyed) {
				return;
			}
			if (c is MonoBehaviour b) {
				if (b.onEnableCalled) {
					b.onEnableCalled = false;
					Call(b, "OnDisable", null);
				}
				if (b.awoken) {
					Call(b, "OnDestroy", null);
				}
				Coroutines.StopAll(b);
				Coroutines.CancelInvokes(b);
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}
	}
}
