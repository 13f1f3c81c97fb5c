// Stand-in for the Unity engine: RuntimeAnimatorController and AnimationClip (names and lengths)
namespace UnityEngine {
	public class RuntimeAnimatorController : Object {
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public class AnimationClip : Object {
		public float length = 1f;
	}
}
