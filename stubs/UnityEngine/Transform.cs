// Stand-in for the Unity engine: Transform, a parent/child hierarchy of position, rotation and scale
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space {
		World,
		Self
	}

	public class Transform : Component, IEnumerable {
		internal Vector3 localPositionValue = new Vector3(0f, 0f, 0f);
		internal Quaternion localRotationValue = new Quaternion(0f, 0f, 0f, 1f);
		internal Vector3 localScaleValue = new Vector3(1f, 1f, 1f);
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition {
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation {
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		// In degrees, each in [0, 360), for Unity's order (z, then x, then y).
		public Vector3 localEulerAngles {
			get {
				Quaternion q = localRotationValue;
				float x = (float)Math.Asin(Mathf.Clamp(2f * (q.w * q.x - q.y * q.z), -1f, 1f));
				float y = Mathf.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
				float z = Mathf.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
				return new Vector3(Mathf.Repeat(x * Mathf.Rad2Deg, 360f), Mathf.Repeat(y * Mathf.Rad2Deg, 360f), Mathf.Repeat(z * Mathf.Rad2Deg, 360f));
			}
		}

		public Vector3 localScale {
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position {
			get { return parentTransform is null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
			set { localPositionValue = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform is null ? localRotationValue : Mul(parentTransform.rotation, localRotationValue); }
			set { localRotationValue = parentTransform is null ? value : Mul(Inverse(parentTransform.rotation), value); }
		}

		/// <summary>
		/// Multiplies the scales per axis and ignores rotation; Unity's lossyScale reflects the
		/// skew of a rotated parent, so the two differ there.
		/// </summary>
		public Vector3 lossyScale {
			get {
				if (parentTransform is null) {
					return localScaleValue;
				}
				Vector3 p = parentTransform.lossyScale, s = localScaleValue;
				return new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
			}
		}

		public Vector3 right {
			get { return Rotate(rotation, new Vector3(1f, 0f, 0f)); }
		}

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (!(t.parentTransform is null)) {
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		/// <summary>
		/// An out-of-range index throws ArgumentOutOfRangeException from the list; Unity throws a
		/// UnityException.
		/// </summary>
		public Transform GetChild(int index) {
			return children[index];
		}

		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}

		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, parentTransform)) {
				return;
			}
			for (Transform t = p; !(t is null); t = t.parentTransform) {
				if (t == this) {
					Engine.Log("Cannot make '" + name + "' a child of itself or of its own child.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (!(parentTransform is null)) {
				GameObject oldRoot = root.gameObject;
				gameObject.sceneData = oldRoot.sceneData;
				gameObject.isAsset = oldRoot.isAsset;
				parentTransform.children.Remove(this);
			}
			parentTransform = p;
			if (!(p is null)) {
				p.children.Add(this);
			}
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				Vector3 ps = p is null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
				localScaleValue = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			Engine.RefreshTree(this);
		}

		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next is null) {
					return null;
				}
				t = next;
			}
			return t;
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 s = localScaleValue;
			Vector3 r = Rotate(localRotationValue, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z));
			r = new Vector3(r.x + localPositionValue.x, r.y + localPositionValue.y, r.z + localPositionValue.z);
			return parentTransform is null ? r : parentTransform.TransformPoint(r);
		}

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 l = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
			l = Rotate(Inverse(localRotationValue), new Vector3(l.x - localPositionValue.x, l.y - localPositionValue.y, l.z - localPositionValue.z));
			Vector3 s = localScaleValue;
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 direction) {
			return Rotate(rotation, direction);
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) {
			Vector3 d = relativeTo == Space.World ? translation : TransformDirection(translation);
			Vector3 p = position;
			position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			Quaternion q = FromEuler(eulers);
			if (relativeTo == Space.Self) {
				localRotationValue = Mul(localRotationValue, q);
			} else {
				rotation = Mul(q, rotation);
			}
		}

		static float Div(float a, float b) {
			return b == 0f ? 0f : a / b;
		}

		internal static Quaternion Mul(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q) {
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f) {
				return new Quaternion(0f, 0f, 0f, 1f);
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v) {
			Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inverse(q));
			return new Vector3(r.x, r.y, r.z);
		}

		// Unity's order: z, then x, then y (in degrees).
		internal static Quaternion FromEuler(Vector3 e) {
			const float half = (float)(Math.PI / 360.0);
			float x = e.x * half, y = e.y * half, z = e.z * half;
			Quaternion qx = new Quaternion((float)Math.Sin(x), 0f, 0f, (float)Math.Cos(x));
			Quaternion qy = new Quaternion(0f, (float)Math.Sin(y), 0f, (float)Math.Cos(y));
			Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(z), (float)Math.Cos(z));
			return Mul(Mul(qy, qx), qz);
		}
	}
}
