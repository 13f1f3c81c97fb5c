// Stand-in for the Unity engine: GameObject (components, activity, tags, Find, CreatePrimitive)
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public enum PrimitiveType {
		Quad
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		internal SceneData sceneData;
		string tagValue = "Untagged";

		public GameObject(string name) {
			this.name = name;
			sceneData = SceneManager.TargetScene;
			Engine.objects.Add(this);
			Attach(new Transform());
		}

		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) {
				AddComponent(t);
			}
		}

		public Transform transform {
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public string tag {
			get { return tagValue; }
			// Any string is accepted here, where Unity throws for a tag that is not defined in the
			// tag manager.
			set { tagValue = value; }
		}

		/// <summary>
		/// Any int is kept, where Unity logs an error and keeps the old layer when the value is
		/// outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool CompareTag(string tag) {
			return tagValue == tag;
		}

		public bool activeSelf {
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy {
			get {
				if (destroyed) {
					return false;
				}
				for (Transform t = transform; !(t is null); t = t.parent) {
					if (!t.gameObject.activeSelfValue) {
						return false;
					}
				}
				return true;
			}
		}

		// Active in a scene (prefab assets kept for Instantiate are never live).
		internal bool IsLive {
			get { return activeInHierarchy && !transform.root.gameObject.isAsset; }
		}

		public void SetActive(bool value) {
			if (activeSelfValue == value || destroyed) {
				return;
			}
			activeSelfValue = value;
			Engine.RefreshTree(transform);
		}

		internal void Attach(Component c) {
			c.owner = this;
			components.Add(c);
			if (c is MonoBehaviour mb) {
				Engine.behaviours.Add(mb);
				Engine.Refresh(mb);
			}
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// [DisallowMultipleComponent] is not checked, so a second copy is attached, where Unity
		/// refuses it and returns null.
		/// </summary>
		public Component AddComponent(Type componentType) {
			if (typeof(Transform).IsAssignableFrom(componentType)) {
				if (!componentType.IsInstanceOfType(transform)) {
					ReplaceTransform((Transform)Activator.CreateInstance(componentType, true));
				}
				return transform;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			return c;
		}

		// A RectTransform takes the place of the plain Transform, as on Unity's UI objects.
		void ReplaceTransform(Transform t) {
			Transform old = transform;
			t.owner = this;
			t.localPositionValue = old.localPositionValue;
			t.localRotationValue = old.localRotationValue;
			t.localScaleValue = old.localScaleValue;
			t.parentTransform = old.parentTransform;
			if (!(old.parentTransform is null)) {
				List<Transform> siblings = old.parentTransform.children;
				siblings[siblings.IndexOf(old)] = t;
			}
			foreach (Transform child in old.children) {
				child.parentTransform = t;
				t.children.Add(child);
			}
			old.children.Clear();
			old.destroyed = true;
			components[0] = t;
		}

		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T t && !c.destroyed) {
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>() {
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> found) {
			foreach (Component c in components) {
				if (c is T t && !c.destroyed) {
					found.Add(t);
				}
			}
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			List<T> found = new List<T>();
			CollectInChildren(transform, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found) {
			if (!includeInactive && !t.gameObject.activeInHierarchy) {
				return;
			}
			t.gameObject.Collect(found);
			foreach (Transform child in t.children) {
				CollectInChildren(child, includeInactive, found);
			}
		}

		public static GameObject Find(string name) {
			string[] path = name.Split('/');
			foreach (GameObject go in Engine.objects) {
				if (go.IsLive && PathMatches(go.transform, path)) {
					return go;
				}
			}
			return null;
		}

		static bool PathMatches(Transform t, string[] path) {
			for (int i = path.Length - 1; i >= 0; i--) {
				if (path[i].Length == 0 && i == 0) {
					return t is null;
				}
				if (t is null || t.gameObject.name != path[i]) {
					return false;
				}
				t = t.parent;
			}
			return true;
		}

		/// <summary>
		/// A tag that is not defined finds nothing here, where Unity throws.
		/// </summary>
		public static GameObject FindWithTag(string tag) {
			foreach (GameObject go in Engine.objects) {
				if (go.IsLive && go.tagValue == tag) {
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			return FindWithTag(tag);
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, where Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.objects) {
				if (go.IsLive && go.tagValue == tag) {
					found.Add(go);
				}
			}
			return found.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type) {
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Quad) {
				go.AddComponent<MeshCollider>();
			}
			return go;
		}

		// Physics and visibility messages: every MonoBehaviour of this object, enabled or not.
		internal void SendMessageToBehaviours(string methodName, object arg) {
			foreach (Component c in components.ToArray()) {
				if (c is MonoBehaviour mb && !c.destroyed) {
					Engine.Call(mb, methodName, arg);
				}
			}
		}
	}
}
