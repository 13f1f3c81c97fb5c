// Stand-in for the Unity engine: AudioSource (keeps what it plays and its place in the clip; makes no sound)
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class AudioSource : Behaviour {
		static readonly HashSet<AudioSource> s_Active = new HashSet<AudioSource>(ReferenceEqualityComparer.Instance);

		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		[SerializeField] float m_Volume = 1f;
		[NonSerialized] bool m_Playing;
		[NonSerialized] bool m_Paused;
		[NonSerialized] float m_Time;
		// How many one-shots were played.
		[NonSerialized] public int oneShotCount;

		static AudioSource() {
			Engine.OnReset += () => s_Active.Clear();
		}

		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool isPlaying { get { return m_Playing && !m_Paused; } }

		bool CanPlay() {
			if (!enabled || !gameObject.activeInHierarchy) {
				Debug.LogWarning("Can not play a disabled audio source");
				return false;
			}
			return true;
		}

		public void Play() {
			if (!CanPlay() || clip == null) {
				return;
			}
			m_Playing = true;
			m_Paused = false;
			m_Time = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
			if (!CanPlay() || clip == null) {
				return;
			}
			oneShotCount++;
		}

		public void Stop() {
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
		}

		public void Pause() {
			if (m_Playing) {
				m_Paused = true;
			}
		}

		public void UnPause() {
			m_Paused = false;
		}

		// Audio runs on unscaled time: the clip goes on while timeScale is 0.
		void Step(float dt) {
			if (!isPlaying) {
				return;
			}
			float length = clip != null ? clip.length : 0f;
			m_Time += dt;
			if (m_Time >= length) {
				if (loop && length > 0f) {
					m_Time %= length;
				} else {
					Stop();
				}
			}
		}

		// Called by the render step: play on awake when switched on, stop when switched off, then step.
		internal static void FrameStep() {
			FrameTracker.Track(s_Active, s => s.enabled && s.gameObject.activeInHierarchy,
				s => { if (s.playOnAwake) s.Play(); },
				s => s.Stop());
			foreach (AudioSource s in new List<AudioSource>(s_Active)) {
				if (s != null) {
					s.Step(Time.unscaledDeltaTime);
				}
			}
		}
	}
}
