// Stand-in for the Unity engine: Animator (keeps the state it was told to play and how far it has run)
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
	public class Animator : Behaviour {
		static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
		static uint[] s_CrcTable;

		public float speed = 1f;
		[SerializeField] RuntimeAnimatorController m_Controller;
		// The play state is not copied by Instantiate, as in Unity.
		[NonSerialized] int m_FullPathHash;
		[NonSerialized] int m_ShortNameHash;
		[NonSerialized] float m_StateTime;

		// Changing the controller starts over from no state, as a rebind does.
		public RuntimeAnimatorController runtimeAnimatorController {
			get { return m_Controller; }
			set {
				m_Controller = value;
				Rebind();
			}
		}

		// Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
		public static int StringToHash(string name) {
			if (s_CrcTable == null) {
				uint[] table = new uint[256];
				for (uint i = 0; i < 256; i++) {
					uint c = i;
					for (int k = 0; k < 8; k++) {
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					table[i] = c;
				}
				s_CrcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) {
				crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			int hash = (int)~crc;
			s_Names[hash] = name;
			return hash;
		}

		// A name without a layer is taken to be in the base layer.
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			int dot = stateName.LastIndexOf('.');
			Enter(StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName),
				StringToHash(dot >= 0 ? stateName.Substring(dot + 1) : stateName), normalizedTime);
		}

		// Without a normalized time the state starts from 0, or goes on if it is the one playing.
		void Enter(int fullPathHash, int shortNameHash, float normalizedTime) {
			bool same = fullPathHash == m_FullPathHash;
			m_FullPathHash = fullPathHash;
			m_ShortNameHash = shortNameHash;
			if (!float.IsNegativeInfinity(normalizedTime)) {
				m_StateTime = normalizedTime * StateLength();
			} else if (!same) {
				m_StateTime = 0f;
			}
		}

		// Leaves playback (replay of a recording) mode; nothing is recorded here, so the state plays on.
		public void StopPlayback() {
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			float length = StateLength();
			return new AnimatorStateInfo(m_FullPathHash, m_ShortNameHash, m_StateTime / length, length, speed);
		}

		public void Rebind() {
			m_FullPathHash = m_ShortNameHash = 0;
			m_StateTime = 0f;
		}

		// The length of the controller's clip named as the current state, else one second.
		float StateLength() {
			if (m_Controller != null) {
				foreach (AnimationClip clip in m_Controller.animationClips) {
					if (clip != null && clip.name != null && StringToHash(clip.name) == m_ShortNameHash && clip.length > 0f) {
						return clip.length;
					}
				}
			}
			return 1f;
		}

		// Called by the render step: the state of each enabled animator on an active object moves on.
		internal static void FrameStep() {
			foreach (Animator a in Object.FindObjectsOfType<Animator>()) {
				if (a != null && a.enabled && a.gameObject.activeInHierarchy) {
					a.m_StateTime += Time.deltaTime * a.speed;
				}
			}
		}
	}
}
