// Stand-in for the DOTween library: creates sequences, kills by target and keeps the running tweens.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	public static class DOTween {
		static readonly List<Tween> tweens = new List<Tween>();
		static TweenRunner runner;
		internal static System.Random random = new System.Random(1);

		static DOTween() {
			Engine.OnReset += () => {
				tweens.Clear();
				runner = null;
				random = new System.Random(1);
			};
		}

		public static Sequence Sequence() {
			return Register(new Sequence());
		}

		// Kills the tweens whose target is the given object.
		public static int Kill(object target, bool complete = false) {
			int killed = 0;
			foreach (Tween t in tweens.ToArray()) {
				if (t.killed || t.parent != null || t.target == null) {
					continue;
				}
				if (!ReferenceEquals(t.target, target)) {
					continue;
				}
				if (complete) {
					t.DoComplete();
				}
				t.DoKill();
				killed++;
			}
			return killed;
		}

		internal static T Register<T>(T t) where T : Tween {
			if (runner == null) {
				GameObject go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			tweens.Add(t);
			return t;
		}

		// Moves every running tween by dt; a tween whose target or linked object was destroyed stops silently,
		// and an exception from a callback is logged and recorded in Engine.Errors, as the engine does for
		// scripts.
		internal static void Step(float dt) {
			foreach (Tween t in tweens.ToArray()) {
				if (t.killed || t.parent != null) {
					continue;
				}
				if (t.target is Object o && o == null || t.link is Object l && l == null) {
					t.DoKill();
					continue;
				}
				try {
					t.Advance(dt);
				} catch (System.Exception e) {
					Engine.Errors.Add(e);
					Debug.LogException(e);
				}
			}
			tweens.RemoveAll(t => t.killed || t.parent != null);
		}
	}
}
