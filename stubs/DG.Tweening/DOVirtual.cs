// Stand-in for the DOTween library: tweens without a target (delayed calls, virtual floats).
namespace DG.Tweening {
	public static class DOVirtual {
		// Every tween here runs on unscaled time, so ignoreTimeScale is always in effect.
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) {
			Sequence s = DOTween.Sequence();
			s.AppendInterval(delay);
			s.onComplete = callback;
			return s;
		}

		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
			return Tweener.Create(null, duration, null, t => onVirtualUpdate(from + (to - from) * t));
		}
	}
}
