// Stand-in for the Unity engine: ParticleSystem (plays for its duration or loops; keeps no particles, draws nothing)
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class ParticleSystem : Component {
		static readonly HashSet<ParticleSystem> s_Active = new HashSet<ParticleSystem>(ReferenceEqualityComparer.Instance);

		// Module settings (Unity defaults).
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Loop = true;
		[SerializeField] bool m_PlayOnAwake = true;

		[NonSerialized] bool m_Playing;
		[NonSerialized] float m_Time;

		static ParticleSystem() {
			Engine.OnReset += () => s_Active.Clear();
		}

		public MainModule main { get { return new MainModule(this); } }
		public bool isPlaying { get { return m_Playing; } }

		public void Play(bool withChildren = true) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				if (!ps.m_Playing) {
					ps.m_Time = 0f;
				}
				ps.m_Playing = true;
			}
		}

		public void Stop(bool withChildren = true) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				ps.m_Playing = false;
			}
		}

		// Emitted particles are not kept: nothing is drawn.
		public void Emit(int count) {
		}

		public void Emit(EmitParams emitParams, int count) {
		}

		IEnumerable<ParticleSystem> Family(bool withChildren) {
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		// One step of dt: a system that does not loop stops once its duration has passed.
		void Step(float dt) {
			if (!m_Playing) {
				return;
			}
			m_Time += dt;
			if (!m_Loop && m_Time >= m_Duration) {
				m_Playing = false;
			}
		}

		// Called by the render step: play on awake when switched on, stop when switched off, then step.
		internal static void FrameStep() {
			FrameTracker.Track(s_Active, ps => ps.gameObject.activeInHierarchy,
				ps => {
					if (ps.m_PlayOnAwake) {
						ps.Play(false);
					}
				},
				ps => ps.Stop(false));
			foreach (ParticleSystem ps in new List<ParticleSystem>(s_Active)) {
				if (ps != null) {
					ps.Step(Time.deltaTime);
				}
			}
		}

		public struct EmitParams {
			public Vector3 position;
			public bool applyShapeToPosition;
		}

		public struct MainModule {
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system) {
				m_System = system;
			}

			public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
			public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
		}
	}
}
