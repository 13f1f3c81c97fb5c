using UnityEngine;

namespace Teltavex.WorkSpacer {

	/// <summary>
	/// A piece of start-up work that WorkSpacer starts in its turn. Either report ends it; a
	/// second report is ignored.
	/// </summary>
	public abstract class WorkSpacerWorker : MonoBehaviour {

		bool workFinished;

		public bool IsWorkFinished {
			get { return workFinished; }
		}

		public abstract void StartWorking();

		public void WorkFinished() {
			if (workFinished) {
				return;
			}
			workFinished = true;
			Debug.Log("WORKSPACER: " + GetType().Name + " finished working");
		}

		public void WorkFinishedCallback() {
			WorkFinished();
		}
	}
}
