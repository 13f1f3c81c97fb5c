// Stand-in for the Unity engine: AnimationCurve and Keyframe (Hermite curve through keys, clamped outside them)
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Serializable]
	public struct Keyframe {
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) {
		}

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve {
		[SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		public Keyframe[] keys {
			get { return m_Keys.ToArray(); }
			set {
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>
		/// Outside the keys the value holds at the first or last key, as Unity's default wrap mode
		/// does; this stub has no preWrapMode or postWrapMode to change it.
		/// </summary>
		public float Evaluate(float time) {
			int count = m_Keys.Count;
			if (count == 0) {
				return 0f;
			}
			if (count == 1 || time <= m_Keys[0].time) {
				return m_Keys[0].value;
			}
			if (time >= m_Keys[count - 1].time) {
				return m_Keys[count - 1].value;
			}
			int i = 1;
			while (m_Keys[i].time < time) {
				i++;
			}
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) {
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
