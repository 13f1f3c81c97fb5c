// Stand-in for the Unity engine: coroutines, yield instructions, AsyncOperation and Invoke timers
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal double resumeAt;
		internal int yieldFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction {
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	/// <summary>
	/// This stub has only isDone, while Unity's AsyncOperation also has progress,
	/// allowSceneActivation and a completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	internal enum LoopPhase {
		FixedUpdate,
		Update,
		EndOfFrame
	}

	// Runs the coroutines and Invoke timers of all behaviours at their points of the player loop.
	internal static class Coroutines {
		sealed class Invocation {
			public MonoBehaviour owner;
			public string method;
			public double at;
			public int frame;
		}

		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			c.stack.Push(routine);
			running.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c) {
			while (!c.done) {
				if (c.stack.Count == 0) {
					c.done = true;
					break;
				}
				IEnumerator top = c.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Engine.Report(e, c.owner, "coroutine");
					c.done = true;
					break;
				}
				if (c.done) {
					break;
				}
				if (!more) {
					c.stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					c.stack.Push(nested);
					continue;
				}
				c.waitingFor = y;
				c.yieldFrame = Time.frameCount;
				if (y is WaitForSeconds w) {
					c.resumeAt = Time.time + w.seconds;
				}
				break;
			}
		}

		static bool Ready(Coroutine c, LoopPhase phase) {
			object y = c.waitingFor;
			if (y is WaitForFixedUpdate) {
				return phase == LoopPhase.FixedUpdate;
			}
			if (y is WaitForEndOfFrame) {
				return phase == LoopPhase.EndOfFrame;
			}
			if (phase != LoopPhase.Update || c.yieldFrame >= Time.frameCount) {
				return false;
			}
			if (y is WaitForSeconds) {
				return Time.timeValue >= c.resumeAt - 1e-4;
			}
			if (y is Coroutine other) {
				return other.done;
			}
			if (y is AsyncOperation op) {
				return op.isDone;
			}
			return true;
		}

		internal static void Run(LoopPhase phase) {
			foreach (Coroutine c in running.ToArray()) {
				if (Object.IsNull(c.owner)) {
					c.done = true;
				}
				if (!c.done && Ready(c, phase)) {
					Step(c);
				}
			}
			running.RemoveAll(c => c.done);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine) {
			foreach (Coroutine c in running) {
				if (c.owner == owner && c.routine == routine) {
					c.done = true;
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner) {
			foreach (Coroutine c in running) {
				if (ReferenceEquals(c.owner, owner)) {
					c.done = true;
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay) {
			invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + delay, frame = Time.frameCount });
		}

		internal static void CancelInvokes(MonoBehaviour owner) {
			invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));
		}

		internal static void RunInvokes() {
			foreach (Invocation i in invokes.ToArray()) {
				if (Object.IsNull(i.owner)) {
					invokes.Remove(i);
				} else if (i.frame < Time.frameCount && Time.timeValue >= i.at - 1e-4) {
					invokes.Remove(i);
					Engine.Call(i.owner, i.method, null);
				}
			}
		}

		internal static void Clear() {
			running.Clear();
			invokes.Clear();
		}
	}
}
