// Stand-in for the Unity engine: ParticleSystem (counts particles by lifetime; nothing is drawn)
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	public class ParticleSystem : Component {
		static readonly HashSet<ParticleSystem> s_Active = new HashSet<ParticleSystem>(ReferenceEqualityComparer.Instance);

		enum State { Stopped, Playing, Paused }

		// Module settings (Unity defaults).
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Loop = true;
		[SerializeField] bool m_PlayOnAwake = true;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] float m_StartSize = 1f;
		[SerializeField] Color m_StartColor = Color.white;
		[SerializeField] float m_SimulationSpeed = 1f;
		[SerializeField] int m_MaxParticles = 1000;
		[SerializeField] bool m_EmissionEnabled = true;
		[SerializeField] float m_RateOverTime = 10f;

		[NonSerialized] State m_State;
		[NonSerialized] float m_Time;
		[NonSerialized] float m_EmitCarry;
		[NonSerialized] List<float> m_Lives = new List<float>();
		// Every particle emitted since the component was made (by Emit or by the emission module).
		[NonSerialized] public int emittedCount;

		static ParticleSystem() {
			Engine.OnReset += () => s_Active.Clear();
		}

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return m_State == State.Playing; } }
		public bool isPaused { get { return m_State == State.Paused; } }

		public void Play(bool withChildren = true) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				if (ps.m_State == State.Stopped) {
					ps.m_Time = 0f;
					ps.m_EmitCarry = 0f;
				}
				ps.m_State = State.Playing;
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				ps.m_State = State.Stopped;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) {
					ps.m_Lives.Clear();
				}
			}
		}

		public void Pause(bool withChildren = true) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				if (ps.m_State == State.Playing) {
					ps.m_State = State.Paused;
				}
			}
		}

		public void Clear(bool withChildren = true) {
			foreach (ParticleSystem ps in Family(withChildren)) {
				ps.m_Lives.Clear();
			}
		}

		public void Emit(int count) {
			for (int i = 0; i < count && m_Lives.Count < m_MaxParticles; i++) {
				m_Lives.Add(m_StartLifetime);
				emittedCount++;
			}
		}

		public void Emit(EmitParams emitParams, int count) {
			float life = emitParams.m_Lifetime > 0f ? emitParams.m_Lifetime : m_StartLifetime;
			for (int i = 0; i < count && m_Lives.Count < m_MaxParticles; i++) {
				m_Lives.Add(life);
				emittedCount++;
			}
		}

		IEnumerable<ParticleSystem> Family(bool withChildren) {
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		// One step of dt: particles age and die; a playing system emits at its rate until its duration ends.
		void Step(float dt) {
			if (m_State == State.Paused) {
				return;
			}
			dt *= m_SimulationSpeed;
			for (int i = m_Lives.Count - 1; i >= 0; i--) {
				m_Lives[i] -= dt;
				if (m_Lives[i] <= 0f) {
					m_Lives.RemoveAt(i);
				}
			}
			if (m_State != State.Playing) {
				return;
			}
			float before = m_Time;
			m_Time += dt;
			if (m_EmissionEnabled && (m_Loop || before < m_Duration)) {
				float span = m_Loop ? dt : Mathf.Min(m_Time, m_Duration) - before;
				m_EmitCarry += span * m_RateOverTime;
				int n = (int)(m_EmitCarry + 1e-4f);
				m_EmitCarry -= n;
				Emit(n);
			}
			if (m_Loop && m_Time >= m_Duration) {
				m_Time -= m_Duration;
			} else if (!m_Loop && m_Time >= m_Duration && m_Lives.Count == 0) {
				m_State = State.Stopped;
			}
		}

		// Called by the render step: play on awake when switched on, stop and clear when switched off, then step.
		internal static void FrameStep() {
			FrameTracker.Track(s_Active, ps => ps.gameObject.activeInHierarchy,
				ps => { if (ps.m_PlayOnAwake) ps.Play(false); },
				ps => ps.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear));
			foreach (ParticleSystem ps in new List<ParticleSystem>(s_Active)) {
				if (ps != null) {
					ps.Step(Time.deltaTime);
				}
			}
		}

		public struct EmitParams {
			internal float m_Lifetime;
			public Vector3 position;
			public Vector3 velocity;
			public bool applyShapeToPosition;
			public float startSize;
			public Color startColor;
			public float startLifetime { get { return m_Lifetime; } set { m_Lifetime = value; } }
		}

		public struct MinMaxCurve {
			public float constant;
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant) {
				this.constant = constant;
				constantMin = constantMax = constant;
			}

			public MinMaxCurve(float min, float max) {
				constant = max;
				constantMin = min;
				constantMax = max;
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient {
			public Color color;

			public MinMaxGradient(Color color) {
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MainModule {
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system) {
				m_System = system;
			}

			public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
			public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
			public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
			public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value.constant; } }
			public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value.constant; } }
			public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value.color; } }
		}

		public struct EmissionModule {
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) {
				m_System = system;
			}

			public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
		}
	}
}
