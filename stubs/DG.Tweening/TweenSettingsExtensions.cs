// Stand-in for the DOTween library: the settings chained on a new tween.
namespace DG.Tweening {
	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween {
			if (t != null) {
				t.ease = ease;
			}
			return t;
		}

		// loops -1 repeats forever.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
			if (t != null && !t.started) {
				t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
				t.loopType = loopType;
			}
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween {
			if (t != null && !t.started) {
				t.delay = delay;
			}
			return t;
		}

		// Tweens are not pooled here; the setting is accepted.
		public static T SetRecyclable<T>(this T t) where T : Tween {
			return t;
		}

		/// <summary>
		/// Only the kill-on-destroy link exists in this stub, and DOTween's optional link behaviour
		/// argument is missing.
		/// </summary>
		public static T SetLink<T>(this T t, UnityEngine.GameObject gameObject) where T : Tween {
			if (t != null) {
				t.link = gameObject;
			}
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween {
			if (t != null) {
				t.onStart = action;
			}
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween {
			if (t != null) {
				t.onKill = action;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
			if (t != null) {
				t.onComplete = action;
			}
			return t;
		}
	}
}
