/*
 * Turns a hazard into falling debris after it is hit. WasHit counts accepted hits and schedules
 * explode, which stops all movement helpers and tweens, detaches the object, makes it physical and
 * knocks it away. A coroutine then destroys it once it falls low enough.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class HazardBehavior : MonoBehaviour {

	private Rigidbody2D cachedRigidbody;
	private Collider2D cachedCollider;

	private int hitsLeft = 1;
	private float ignoreHitsUntil = -1f;
	
	void Start () {
	}
	
	public void WasHit(Vector2 hitForce, Vector2 hitPosition) {
		// Hits within 0.5 s of the last accepted hit are ignored.
		if(ignoreHitsUntil < Time.time) {
			ignoreHitsUntil = Time.time + 0.5f;
			// With one hit left, the first accepted hit reaches zero; later hits go negative, so
			// explode is scheduled only once.
			if(--hitsLeft == 0) {
				DOVirtual.DelayedCall(0.2f, () => {
					explode(hitForce, hitPosition);
				});
			}
		}
	}
	
	private void explode(Vector2 hitForce, Vector2 hitPosition) {
		OptimizeIfNotVisible optimise = GetComponent<OptimizeIfNotVisible>();
		if(optimise!=null) {
			Destroy(optimise);
		}
		
		DTMoveObjectHelper moveHelper = GetComponent<DTMoveObjectHelper>();
		if(moveHelper!=null) {
			moveHelper.StopMoving();
		}
		
		DTMoveObjectStartEndDelay moveHelperDelay = GetComponent<DTMoveObjectStartEndDelay>();
		if(moveHelperDelay!=null) {
			moveHelperDelay.StopMoving();
		}

		DOTween.Kill(gameObject, false);

		// The root's parent is null, so this moves the object to the top of the scene.
		transform.parent = transform.root.parent;
		cachedRigidbody = GetComponent<Rigidbody2D>();
		cachedCollider = GetComponent<Collider2D>();
		
		cachedRigidbody.isKinematic = false;
		// Disabling the collider lets the debris fall through everything while the impulse pushes
		// it and the torque spins it against the horizontal force.
		cachedCollider.enabled = false;
		
		cachedRigidbody.AddForceAtPosition(hitForce, hitPosition, ForceMode2D.Impulse);
		cachedRigidbody.AddTorque(-hitForce.x, ForceMode2D.Impulse);
		StartCoroutine(autoDestroy());
	}
	
	IEnumerator autoDestroy() {
		bool shouldStop = false;
		while(!shouldStop) {
			yield return new WaitForFixedUpdate();
			// With no parent, local y equals world y.
			if(transform.localPosition.y<-10f) {
				Destroy(gameObject);
				shouldStop = true;
			}
		}
	}

}
