using DG.Tweening;
using UnityEngine;

/// <summary>
/// The element the avatar waits on before its first jump. It stands at the level start or at the
/// last checkpoint and shrinks away once the avatar leaves it.
/// </summary>
public class StartElementController : MonoBehaviour {

	// Where the avatar sits until the first jump.
	public Transform avatarTransform;

	private bool initialised;
	private Vector3 startPosition;
	private Vector3 startScale;
	private Tween beginTween;

	public void MoveToStartPosition() {
		show();
		transform.position = startPosition;
	}

	public void MoveToCheckpointPosition(Vector2 checkpointPosition) {
		show();
		// The element moves so that the avatar's seat lands on the checkpoint.
		Vector3 seatOffset = avatarTransform.position - transform.position;
		transform.position = new Vector3(checkpointPosition.x - seatOffset.x, checkpointPosition.y - seatOffset.y, transform.position.z);
	}

	public void StartElementBegin() {
		init();
		beginTween = transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
	}

	void show() {
		init();
		if (beginTween != null) {
			beginTween.Kill();
		}
		transform.localScale = startScale;
	}

	/// <summary>
	/// Runs at the first call, as the avatar may place itself before this element's Start.
	/// </summary>
	void init() {
		if (initialised) {
			return;
		}
		initialised = true;
		startPosition = transform.position;
		startScale = transform.localScale;
	}
}
