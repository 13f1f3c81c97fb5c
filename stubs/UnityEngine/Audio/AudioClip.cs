// Stand-in for the Unity engine: AudioClip (a name and a length; no samples)
namespace UnityEngine {
	public sealed class AudioClip : Object {
		[SerializeField] int m_Samples;
		[SerializeField] int m_Frequency = 44100;

		AudioClip() {
		}

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

		// A blank placeholder clip of the given length in seconds.
		public static AudioClip Create(string name, float lengthSeconds) {
			return new AudioClip { name = name, m_Samples = (int)System.Math.Round(lengthSeconds * 44100) };
		}
	}
}
