// Stand-in for the Unity engine: AnimatorStateInfo (what an Animator reports about its current state)
namespace UnityEngine {
	public struct AnimatorStateInfo {
		readonly int m_FullPath;
		readonly int m_ShortName;
		readonly float m_NormalizedTime;
		readonly float m_Length;
		readonly float m_Speed;

		internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length, float speed) {
			m_FullPath = fullPathHash;
			m_ShortName = shortNameHash;
			m_NormalizedTime = normalizedTime;
			m_Length = length;
			m_Speed = speed;
		}

		public int fullPathHash { get { return m_FullPath; } }
	}
}
