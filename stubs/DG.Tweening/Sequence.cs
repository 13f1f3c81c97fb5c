// Stand-in for the DOTween library: a timeline of tweens, intervals and callbacks.
using System.Collections.Generic;

namespace DG.Tweening {
	public class Sequence : Tween {
		class Entry {
			public float start;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		readonly List<Entry> entries = new List<Entry>();
		float lastStart;
		float lastTime;

		internal Sequence() {
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t) {
			return Insert(duration, t);
		}

		public Sequence Join(Tween t) {
			return Insert(lastStart, t);
		}

		public Sequence Insert(float atPosition, Tween t) {
			if (t == null || t.killed || t.parent != null) {
				return this;
			}
			t.parent = this;
			t.playing = false;
			Add(new Entry { start = atPosition + t.delay, tween = t });
			lastStart = atPosition;
			// A nested tween set to loop forever makes this end, and so the sequence, infinite in
			// this stub, while DOTween runs such a tween once inside a sequence.
			float end = atPosition + t.delay + t.FullDuration;
			if (end > duration) {
				duration = end;
			}
			return this;
		}

		public Sequence AppendInterval(float interval) {
			lastStart = duration;
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) {
			return InsertCallback(duration, callback);
		}

		public Sequence InsertCallback(float atPosition, TweenCallback callback) {
			if (callback == null) {
				return this;
			}
			Add(new Entry { start = atPosition, callback = callback });
			lastStart = atPosition;
			if (atPosition > duration) {
				duration = atPosition;
			}
			return this;
		}

		// Keeps the entries ordered by start time, in the order they were added for equal starts.
		void Add(Entry e) {
			int i = entries.Count;
			while (i > 0 && entries[i - 1].start > e.start) {
				i--;
			}
			entries.Insert(i, e);
		}

		/// <summary>
		/// The sequence's own ease is never applied here, so SetEase on a sequence has no effect in
		/// this stub, unlike DOTween, which eases the whole timeline.
		/// </summary>
		internal override void Render(float time, bool atEnd, bool callbacks) {
			if (time < lastTime) {
				Backward(time);
			} else {
				Forward(time, callbacks);
			}
			lastTime = time;
		}

		internal override void RenderRewind() {
			Backward(0f);
			lastTime = 0f;
		}

		void Forward(float time, bool callbacks) {
			for (int i = 0; i < entries.Count; i++) {
				Entry e = entries[i];
				if (time < e.start) {
					break;
				}
				if (e.callback != null) {
					if (!e.fired && callbacks) {
						e.fired = true;
						e.callback();
					}
					continue;
				}
				Tween t = e.tween;
				if (t.complete) {
					continue;
				}
				if (!t.started) {
					t.started = true;
					if (callbacks && t.onStart != null) {
						t.onStart();
					}
				}
				t.Goto(time - e.start, callbacks);
			}
		}

		void Backward(float time) {
			for (int i = entries.Count - 1; i >= 0; i--) {
				Entry e = entries[i];
				if (e.callback != null) {
					if (e.start > time || time == 0f) {
						e.fired = false;
					}
					continue;
				}
				Tween t = e.tween;
				if (!t.started) {
					continue;
				}
				if (time <= e.start) {
					t.DoRewind();
				} else {
					t.Goto(time - e.start, false);
				}
			}
		}
	}
}
