// Stand-in for the Unity engine: TrailRenderer (keeps the points it would draw)
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class TrailRenderer : Renderer {
		public float time = 5f;
		public bool emitting = true;
		public float minVertexDistance = 0.1f;
		[NonSerialized] List<Vector3> m_Points = new List<Vector3>();
		[NonSerialized] List<float> m_Times = new List<float>();

		public void Clear() {
			m_Points.Clear();
			m_Times.Clear();
		}

		// Each rendered frame: drop points older than `time`, add the current position when moved far enough.
		internal override void OnRendered() {
			while (m_Times.Count > 0 && Time.time - m_Times[0] > time) {
				m_Points.RemoveAt(0);
				m_Times.RemoveAt(0);
			}
			Vector3 p = transform.position;
			if (emitting && (m_Points.Count == 0 || (p - m_Points[m_Points.Count - 1]).magnitude >= minVertexDistance)) {
				m_Points.Add(p);
				m_Times.Add(Time.time);
			}
		}
	}
}
