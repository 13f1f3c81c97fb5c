// Stand-in for the Unity engine: Renderer, the base of every renderer; its visibility step runs once a frame
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Renderer : Component {
		static readonly HashSet<Renderer> s_Visible = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_SharedMaterial;
		[SerializeField] int m_SortingOrder;
		[SerializeField] int m_SortingLayerID;
		public bool receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

		static Renderer() {
			Engine.OnReset += () => s_Visible.Clear();
		}

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		// Seen while enabled on an active object and inside an enabled camera's view, as of the last frame's render step.
		public bool isVisible { get { return s_Visible.Contains(this); } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

		public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; } }

		// The renderer's own copy of its shared material, made on first use (as Unity does).
		public Material material {
			get {
				if (m_SharedMaterial != null && m_SharedMaterial.m_Owner != this) {
					m_SharedMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
					m_SharedMaterial.m_Owner = this;
				}
				return m_SharedMaterial;
			}
			set {
				m_SharedMaterial = value;
			}
		}

		// World bounds: the local bounds carried through the transform.
		public Bounds bounds {
			get {
				Bounds local = localBounds;
				Vector3 lo = local.min, hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++) {
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				}
				return world;
			}
		}

		internal virtual Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		// The core's render step, after LateUpdate: visibility changes send OnBecameVisible /
		// OnBecameInvisible; particles, animators and audio sources advance.
		internal static void UpdateVisibility() {
			Camera[] cameras = Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled);
			FrameTracker.Track(s_Visible, r => r.enabled && r.gameObject.activeInHierarchy && Array.Exists(cameras, c => c.Sees(r.bounds)),
				r => r.gameObject.SendMessageToBehaviours("OnBecameVisible", null),
				r => r.gameObject.SendMessageToBehaviours("OnBecameInvisible", null));
			ParticleSystem.FrameStep();
			Animator.FrameStep();
			AudioSource.FrameStep();
		}
	}

	// Keeps the set of components that are "on" (e.g. visible) and reports changes once a frame.
	internal static class FrameTracker {
		internal static void Track<T>(HashSet<T> on, Func<T, bool> isOn, Action<T> turnedOn, Action<T> turnedOff) where T : Component {
			HashSet<T> now = new HashSet<T>(ReferenceEqualityComparer.Instance);
			foreach (T c in Object.FindObjectsOfType<T>()) {
				if (c != null && isOn(c)) {
					now.Add(c);
				}
			}
			foreach (T c in new List<T>(on)) {
				if (!now.Contains(c)) {
					on.Remove(c);
					if (c != null) {
						turnedOff(c);
					}
				}
			}
			foreach (T c in now) {
				if (on.Add(c)) {
					turnedOn(c);
				}
			}
		}
	}
}
