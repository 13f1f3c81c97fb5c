using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

/// <summary>
/// Moves the object back and forth between its start and start plus motionEndCoordinates.
/// </summary>
public class DTMoveObjectHelper : MonoBehaviour {

	public Ease easeType = Ease.Linear;
	public float duration = 1f;
    public Vector3 motionEndCoordinates;

	private Tween reusableTween;

	void Start () {
		// 1000 yoyo legs, after which the object stops at the start again. The reference is
		// dropped once the tween is killed, so a pooled tween reused elsewhere is never killed here.
		reusableTween = transform.DOMove(transform.position + motionEndCoordinates, duration).SetEase(easeType).SetLoops(1000, LoopType.Yoyo);
		reusableTween.SetRecyclable().OnKill(() => reusableTween = null); 		
	}

	public void StopMoving() {
		reusableTween.Kill();
	}
	
	void OnDrawGizmos() {
		Gizmos.DrawLine(new Vector3(transform.position.x, transform.position.y), motionEndCoordinates + transform.position);
	}
}
