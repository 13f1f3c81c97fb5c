using System.Collections;
using UnityEngine;

namespace Teltavex.WorkSpacer {

	/// <summary>
	/// Starts the start-up workers one at a time, spacing out their work: each starts when the one
	/// before reported done or after WorkerTimeLimit seconds, whichever comes first.
	/// </summary>
	public class WorkSpacer : MonoBehaviour {

		// In the order they start.
		public WorkSpacerWorker[] Workers;
		public float WorkerTimeLimit = 2f;

		void Start() {
			StartCoroutine(startWorkers());
		}

		IEnumerator startWorkers() {
			// One frame first, so every worker has run its own Start.
			yield return null;
			for (int i = 0; i < Workers.Length; i++) {
				WorkSpacerWorker worker = Workers[i];
				if (worker == null) {
					continue;
				}
				Debug.Log("WORKSPACER: starting " + worker.GetType().Name);
				worker.StartWorking();
				float waited = 0;
				while (worker != null && !worker.IsWorkFinished && waited < WorkerTimeLimit) {
					yield return null;
					waited += Time.unscaledDeltaTime;
				}
			}
		}
	}
}
