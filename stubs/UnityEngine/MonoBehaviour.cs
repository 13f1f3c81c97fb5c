// Stand-in for the Unity engine: MonoBehaviour (lifecycle state, coroutines, Invoke, print)
using System;
using System.Collections;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (destroyed || !gameObject.IsLive) {
				Engine.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(IEnumerator routine) {
			Coroutines.Stop(this, routine);
		}

		public void Invoke(string methodName, float time) {
			Coroutines.AddInvoke(this, methodName, time);
		}

		/// <summary>
		/// Writes to standard output directly, whereas Unity's print goes through Debug.Log.
		/// </summary>
		public static void print(object message) {
			Console.WriteLine(message);
		}
	}
}
