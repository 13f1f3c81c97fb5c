// Stand-in for the Unity engine: UnityEngine.Object with Unity's null rules, Destroy, Instantiate and the Find functions
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int nextId;
		[NonSerialized] int instanceId = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = "";

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		internal static bool IsNull(Object o) {
			return o is null || o.destroyed;
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) {
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (other is null) {
				return IsNull(this);
			}
			return other is Object o && this == o;
		}

		public override int GetHashCode() {
			return instanceId;
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj) {
			Engine.DestroyLater(obj);
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!IsNull(go)) {
				go.transform.root.gameObject.sceneData = SceneManagement.SceneManager.DontDestroyScene;
			}
		}

		public static T FindObjectOfType<T>() where T : Object {
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.objects) {
				if (!go.IsLive) {
					continue;
				}
				if (go is T g) {
					found.Add(g);
				}
				foreach (Component c in go.components) {
					if (c is T t && !c.destroyed) {
						found.Add(t);
					}
				}
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Clone(original, null, false, null, null);
		}

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
			if (IsNull(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo is null) {
				// A shallow copy, so lists, arrays and other references are shared with the
				// original, while Unity's Instantiate copies serialized data into new ones.
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			Engine.suspended++;
			try {
				clone = CloneTree(sourceGo, map);
				foreach (KeyValuePair<Object, Object> pair in map) {
					if (pair.Key is Component) {
						CopyFields(pair.Key, pair.Value, map);
					}
				}
				clone.name = sourceGo.name + "(Clone)";
				Transform t = clone.transform, src = sourceGo.transform;
				if (parent is null && !(src.parent is null)) {
					t.position = src.position;
					t.rotation = src.rotation;
				}
				if (!(parent is null)) {
					t.SetParent(parent, worldStays);
				}
				if (position.HasValue) {
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
			} finally {
				Engine.Resume();
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name, source.transform.GetType());
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) {
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) {
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.SetParent(go.transform, false);
			}
			return go;
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> CopiedFields(Type type) {
			if (!fieldCache.TryGetValue(type, out List<FieldInfo> fields)) {
				fields = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						// Copies every instance field not marked NonSerialized, private ones
						// included, whereas Unity copies only public or SerializeField fields and
						// leaves the rest of a clone at its initial values.
						if (!f.IsDefined(typeof(NonSerializedAttribute), false)) {
							fields.Add(f);
						}
					}
				}
				fieldCache[type] = fields;
			}
			return fields;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in CopiedFields(from.GetType())) {
				f.SetValue(to, MapValue(f.GetValue(from), map));
			}
		}

		static object MapValue(object value, Dictionary<Object, Object> map) {
			if (value is Object o) {
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array) {
				Array copy = (Array)array.Clone();
				if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType) {
					for (int i = 0; i < copy.Length; i++) {
						copy.SetValue(MapValue(copy.GetValue(i), map), i);
					}
				}
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) {
					copy.Add(MapValue(item, map));
				}
				return copy;
			}
			// Other references, such as dictionaries or plain class instances, stay shared with
			// the source, whereas Unity gives a clone its own copy of Serializable class instances
			// and does not copy dictionaries.
			return value;
		}
	}
}
