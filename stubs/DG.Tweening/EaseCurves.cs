// Stand-in for the DOTween library: the ease curves.
namespace DG.Tweening {
	internal static class EaseCurves {
		const float Overshoot = 1.70158f;

		internal static float Evaluate(Ease ease, float t) {
			switch (ease) {
			case Ease.InQuad:
				return t * t;
			// A flash ease with the default overshoot makes one flash, which follows the quad curve.
			case Ease.OutQuad:
			case Ease.OutFlash:
				return -t * (t - 2f);
			case Ease.InOutQuad:
				t *= 2f;
				if (t < 1f) {
					return 0.5f * t * t;
				}
				t -= 1f;
				return -0.5f * (t * (t - 2f) - 1f);
			case Ease.InCubic:
				return t * t * t;
			case Ease.OutCubic:
				t -= 1f;
				return t * t * t + 1f;
			case Ease.InOutCubic:
				t *= 2f;
				if (t < 1f) {
					return 0.5f * t * t * t;
				}
				t -= 2f;
				return 0.5f * (t * t * t + 2f);
			case Ease.InBack:
				return t * t * ((Overshoot + 1f) * t - Overshoot);
			case Ease.OutBack:
				t -= 1f;
				return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
			case Ease.InOutBack: {
				float s = Overshoot * 1.525f;
				t *= 2f;
				if (t < 1f) {
					return 0.5f * (t * t * ((s + 1f) * t - s));
				}
				t -= 2f;
				return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
			}
			default:
				return t;
			}
		}
	}
}
