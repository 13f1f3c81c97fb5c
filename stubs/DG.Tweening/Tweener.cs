// Stand-in for the DOTween library: a tween of one value, eased from its start to its end.
using System;

namespace DG.Tweening {
	public class Tweener : Tween {
		Action setup;
		Action<float> apply;
		bool isSetUp;

		// setup reads the start value when the tween first runs; apply shows the eased fraction.
		internal static Tweener Create(object target, float duration, Action setup, Action<float> apply) {
			Tweener t = new Tweener();
			t.target = target;
			t.duration = duration;
			t.setup = setup;
			t.apply = apply;
			return DOTween.Register(t);
		}

		internal override void Render(float time, bool atEnd, bool callbacks) {
			if (TargetGone()) {
				return;
			}
			if (!isSetUp) {
				isSetUp = true;
				if (setup != null) {
					setup();
				}
			}
			float t = duration > 0f ? time / duration : (atEnd ? 1f : 0f);
			apply(EaseCurves.Evaluate(ease, t));
		}

		internal override void RenderRewind() {
			if (isSetUp && !TargetGone()) {
				apply(EaseCurves.Evaluate(ease, 0f));
			}
		}

		internal bool TargetGone() {
			return target is UnityEngine.Object o && o == null;
		}
	}
}
