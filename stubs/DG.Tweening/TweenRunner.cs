// Stand-in for the DOTween library: the component that runs the tweens each frame on unscaled time.
using UnityEngine;

namespace DG.Tweening {
	public class TweenRunner : MonoBehaviour {
		void Update() {
			DOTween.Step(Time.unscaledDeltaTime);
		}
	}
}
