// Stand-in for the DOTween library: a tween with delay, loops and callbacks, moved by time.
namespace DG.Tweening {
	public abstract class Tween {
		internal object target;
		// SetLink's object: the tween is killed once it is destroyed.
		internal UnityEngine.GameObject link;
		internal float delay;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		internal bool playing = true;
		internal bool killed;
		internal bool complete;
		internal bool started;
		internal Sequence parent;
		internal float elapsedDelay;
		// Time past the delay, loops included, and the loop it falls in.
		internal float position;
		internal int loop;
		internal TweenCallback onStart;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal float FullDuration {
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		// Shows the state at `time` within one loop (atEnd: the whole tween has reached its end).
		internal abstract void Render(float time, bool atEnd, bool callbacks);

		// Puts the target back to its state at time 0 without firing anything.
		internal abstract void RenderRewind();

		internal void Advance(float dt) {
			if (killed || !playing || complete) {
				return;
			}
			if (elapsedDelay < delay) {
				elapsedDelay += dt;
				if (elapsedDelay < delay) {
					return;
				}
				dt = elapsedDelay - delay;
			}
			if (!started) {
				started = true;
				if (onStart != null) {
					onStart();
				}
				if (killed) {
					return;
				}
			}
			Goto(position + dt, true);
		}

		internal void Goto(float to, bool callbacks) {
			float full = FullDuration;
			if (to > full) {
				to = full;
			}
			if (to < 0f) {
				to = 0f;
			}
			float inLoop;
			int toLoop = LoopAt(to, out inLoop);
			for (int k = loop; k < toLoop; k++) {
				Render(LoopTime(k, duration), true, callbacks);
				if (killed) {
					return;
				}
				loop = k + 1;
				Render(LoopTime(k + 1, 0f), false, false);
			}
			loop = toLoop;
			position = to;
			bool atEnd = to >= full;
			Render(LoopTime(toLoop, inLoop), atEnd, callbacks);
			if (killed) {
				return;
			}
			if (!atEnd) {
				complete = false;
			} else if (!complete) {
				complete = true;
				playing = false;
				if (callbacks && onComplete != null) {
					onComplete();
				}
				// A finished tween is killed (a sequence's inner ones stay with their sequence).
				if (parent == null && complete) {
					DoKill();
				}
			}
		}

		int LoopAt(float p, out float inLoop) {
			if (duration <= 0f) {
				inLoop = 0f;
				return 0;
			}
			int k = (int)(p / duration);
			if (loops >= 0 && k >= loops) {
				k = loops - 1;
			}
			inLoop = p - k * duration;
			return k;
		}

		float LoopTime(int k, float inLoop) {
			return loopType == LoopType.Yoyo && k % 2 == 1 ? duration - inLoop : inLoop;
		}

		internal void DoRewind() {
			if (killed) {
				return;
			}
			RenderRewind();
			position = 0f;
			loop = 0;
			elapsedDelay = 0f;
			started = false;
			complete = false;
			playing = false;
		}

		internal void DoComplete() {
			if (killed || complete || parent != null) {
				return;
			}
			elapsedDelay = delay;
			if (!started) {
				started = true;
				if (onStart != null) {
					onStart();
				}
			}
			if (loops < 0) {
				loops = loop + 1;
			}
			Goto(FullDuration, true);
		}

		internal void DoKill() {
			if (parent == null && !killed) {
				killed = true;
				playing = false;
				if (onKill != null) {
					onKill();
				}
			}
		}
	}
}
