// Stand-in for the DOTween library: the tween shortcuts on Transform, RectTransform, Text and Image.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class ShortcutExtensions {
		// Kills the tweens started on this component.
		public static int DOKill(this Component target, bool complete = false) {
			return DOTween.Kill(target, complete);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return Tweener.Create(target, duration, () => from = target.position, t => target.position = Lerp(from, endValue, t, snapping));
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return Tweener.Create(target, duration, () => from = target.localPosition, t => target.localPosition = Lerp(from, endValue, t, snapping));
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
			return Axis(target, endValue, duration, snapping, () => target.localPosition.x,
				x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z));
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
			return Axis(target, endValue, duration, snapping, () => target.localPosition.y,
				y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z));
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			Vector3 from = Vector3.zero;
			return Tweener.Create(target, duration, () => from = target.localScale, t => target.localScale = Lerp(from, endValue, t, false));
		}

		// Adds byValue to the scale over the duration, so it blends with other tweens of the scale.
		public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration) {
			Vector3 done = Vector3.zero;
			return Tweener.Create(target, duration, () => done = Vector3.zero, t => {
				Vector3 now = byValue * t;
				target.localScale += now - done;
				done = now;
			});
		}

		// Turns by byValue (Euler degrees) over the duration, added to the rotation each step.
		public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast) {
			Vector3 done = Vector3.zero;
			return Tweener.Create(target, duration, () => done = Vector3.zero, t => {
				Vector3 now = byValue * t;
				Quaternion step = Quaternion.Euler(now - done);
				done = now;
				if (mode == RotateMode.WorldAxisAdd) {
					target.rotation = step * target.rotation;
				} else {
					target.localRotation = target.localRotation * step;
				}
			});
		}

		// Random offsets of the local position, fading over the duration and ending at the start.
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10) {
			Vector3 from = Vector3.zero;
			Vector3[] points = null;
			Tweener tw = Tweener.Create(target, duration, () => {
				from = target.localPosition;
				int n = Math.Max(2, (int)(vibrato * duration));
				points = new Vector3[n + 1];
				// Angles come from DOTween.random, which is seeded with 1 and reseeded on each
				// engine reset, so shakes repeat the same path in this stub, while DOTween draws
				// them from Unity's Random.
				double angle = DOTween.random.NextDouble() * 360.0;
				for (int i = 1; i < n; i++) {
					angle += 180.0 + (DOTween.random.NextDouble() * 2.0 - 1.0) * 90.0;
					float a = (float)(angle * Math.PI / 180.0);
					points[i] = new Vector3(MathF.Cos(a), MathF.Sin(a), 0f) * (strength * (1f - (float)i / n));
				}
			}, t => {
				t = Math.Clamp(t, 0f, 1f);
				float f = t * (points.Length - 1);
				int i = Math.Min((int)f, points.Length - 2);
				target.localPosition = from + Lerp(points[i], points[i + 1], f - i, false);
			});
			return tw.SetEase(Ease.Linear);
		}

		// Swings the scale by punch and back, each swing smaller, ending at the start scale.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
			Vector3 from = Vector3.zero;
			float swings = Math.Max(1f, vibrato * duration);
			Tweener tw = Tweener.Create(target, duration, () => from = target.localScale, t => {
				t = Math.Clamp(t, 0f, 1f);
				float s = MathF.Sin(MathF.PI * swings * t);
				if (s < 0f) {
					s *= elasticity;
				}
				target.localScale = from + punch * (s * (1f - t));
			});
			return tw.SetEase(Ease.Linear);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) {
			return Axis(target, endValue, duration, snapping, () => target.anchoredPosition.x,
				x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y));
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) {
			return Axis(target, endValue, duration, snapping, () => target.anchoredPosition.y,
				y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y));
		}

		public static Tweener DOColor(this Text target, Color endValue, float duration) {
			Color from = Color.white;
			return Tweener.Create(target, duration, () => from = target.color, t => target.color = new Color(
				Lerp(from.r, endValue.r, t, false), Lerp(from.g, endValue.g, t, false),
				Lerp(from.b, endValue.b, t, false), Lerp(from.a, endValue.a, t, false)));
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration) {
			float from = 0f;
			endValue = Math.Clamp(endValue, 0f, 1f);
			return Tweener.Create(target, duration, () => from = target.fillAmount, t => target.fillAmount = Lerp(from, endValue, t, false));
		}

		// Writes endValue in from the left; the part not written yet shows scramble characters
		// (or the old text), and the end shows endValue exactly.
		public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None) {
			// richTextEnabled is ignored in this stub, so tags are written out character by
			// character like any other text, while DOTween keeps them whole when it is true.
			string from = "";
			endValue = endValue ?? "";
			return Tweener.Create(target, duration, () => from = target.text ?? "", t => {
				if (t >= 1f) {
					target.text = endValue;
					return;
				}
				int shown = Math.Clamp((int)(endValue.Length * t), 0, endValue.Length);
				StringBuilder sb = new StringBuilder(endValue, 0, shown, endValue.Length);
				if (scrambleMode == ScrambleMode.Numerals) {
					for (int i = shown; i < endValue.Length; i++) {
						sb.Append((char)('0' + DOTween.random.Next(10)));
					}
				} else if (from.Length > shown) {
					sb.Append(from, shown, from.Length - shown);
				}
				target.text = sb.ToString();
			}).SetEase(Ease.Linear);
		}

		// One axis of a position: read by get, written back by set.
		static Tweener Axis(object target, float endValue, float duration, bool snapping, Func<float> get, Action<float> set) {
			float from = 0f;
			return Tweener.Create(target, duration, () => from = get(), t => set(Lerp(from, endValue, t, snapping)));
		}

		static float Lerp(float a, float b, float t, bool snapping) {
			float v = a + (b - a) * t;
			return snapping ? MathF.Round(v) : v;
		}

		static Vector3 Lerp(Vector3 a, Vector3 b, float t, bool snapping) {
			return new Vector3(Lerp(a.x, b.x, t, snapping), Lerp(a.y, b.y, t, snapping), Lerp(a.z, b.z, t, snapping));
		}
	}
}
