// Stand-in for the DOTween library: controls on a running tween (a null or killed tween ignores them).
namespace DG.Tweening {
	public static class TweenExtensions {
		public static void Kill(this Tween t, bool complete = false) {
			if (t == null || t.killed) {
				return;
			}
			if (complete) {
				t.DoComplete();
			}
			t.DoKill();
		}

		// Jumps to the end, firing the callbacks not fired yet (a sequence's inner ones included).
		public static void Complete(this Tween t) {
			if (t != null) {
				t.DoComplete();
			}
		}

		public static bool IsComplete(this Tween t) {
			return t != null && t.complete;
		}

		public static bool IsPlaying(this Tween t) {
			return t != null && !t.killed && t.playing && !t.complete;
		}

		// Back to the start, delay included, and paused.
		public static void Rewind(this Tween t) {
			if (t != null) {
				t.DoRewind();
			}
		}

		public static void Restart(this Tween t) {
			if (t != null && !t.killed && t.parent == null) {
				t.DoRewind();
				t.playing = true;
			}
		}

		public static float Duration(this Tween t) {
			return t == null ? 0f : t.FullDuration;
		}
	}
}
