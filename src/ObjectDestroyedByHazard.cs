/*
 * Makes a block break when a hazard touches it or when HitObject is called. It becomes a
 * non-kinematic rigidbody, gets an impulse and spin away from the hit point, and drops its
 * collider and joints. If resetOnRetry is set, a coroutine waits for the avatar to become idle and
 * then puts the block back at its starting pose. A short start window ignores hazards that already
 * overlap the block when it appears.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using SOPhys2D;

public class ObjectDestroyedByHazard : MonoBehaviour {

	public bool resetOnRetry = true;
	/// <summary>
	/// A value of -1 marks the stamp as not yet set; whichever of Start or the first trigger runs
	/// first stamps it.
	/// </summary>
	float startTimeStamp = -1;

	public ParticleSystem crumParticles;

	Vector3 initialPosition;
	Quaternion initialRotation;

	Rigidbody2D cachedRigidbody;
	Collider2D cachedCollider;

	bool wasHit = false;
	Vector2 collisionForce;

	IEnumerator checkForResetCorutine;

	MoveObjectHelper moveObjectHelper;
	List<Collider2D> overlappingHazards;

	int initialSortingOrder;
	SpriteRenderer cachedSpriteRenderer;

	// Use this for initialization
	void Start () {
		
		cachedSpriteRenderer = GetComponent<SpriteRenderer>();
		initialSortingOrder = cachedSpriteRenderer.sortingOrder;

		initialPosition = transform.localPosition;
		initialRotation = transform.localRotation;

		cachedCollider = GetComponent<Collider2D>();
		cachedRigidbody = GetComponent<Rigidbody2D>();
		moveObjectHelper = GetComponent<MoveObjectHelper>();

		if (cachedRigidbody == null) {
			cachedRigidbody = gameObject.AddComponent<Rigidbody2D>();
			cachedRigidbody.isKinematic = true;
		}

		var size = GetComponent<SpriteRenderer>().bounds.size;
		// Mass grows with sprite size: a 2 by 1 sprite gets (2 + 1) * 3 = 9.
		cachedRigidbody.mass = (size.x + size.y) * 3;


		if (startTimeStamp < 0) {
			startTimeStamp = Time.time;
		}
	}

	bool ingoreOverlappingHazard(Collider2D collider) {

		// During the first 0.1 s every hazard is recorded and ignored; afterwards only hazards
		// recorded in that window are ignored, so a hazard overlapping at spawn never breaks the
		// block.
		float startDelay = 0.1f;
		if (startTimeStamp < 0) {
			startTimeStamp = Time.time;
		}

		// Not sure why the start delay is needed..
		// some object seem to receive a trigger check
		// even if they've been spawned after the player
		// hit the box
		if (startTimeStamp + startDelay < Time.time) {
			if (overlappingHazards == null || !overlappingHazards.Contains(collider)) {
				return false;
			}
		}

		if (overlappingHazards == null) {
			overlappingHazards = new List<Collider2D>();
		}

		overlappingHazards.Add(collider);
		return true;
	}
	
	void OnTriggerEnter2D(Collider2D collider) {
        if (!collider.CompareTag("Hazard") || ingoreOverlappingHazard(collider))
        {
			return;
		}

		// The push points from the hazard to the block; triggers scale it by 10, while HitObject
		// scales it by 30.
		collisionForce = transform.position - collider.transform.position;
		hitObject(collisionForce * 10, collider.transform.position);
		
	}

	public void HitObject(Collider2D collider) {
		collisionForce = transform.position - collider.transform.position;
		hitObject(collisionForce * 30, collider.transform.position);
	}	

	public void HitObject(Vector3 colliderPosition) {
		collisionForce = transform.position - colliderPosition;
		hitObject(collisionForce * 30, colliderPosition);
	}

	void hitObject(Vector2 hitForce, Vector2 hitPosition) {
		// wasHit makes a block break only once until ResetToBeforeExplosion clears it.
		if (wasHit) {
			return;
		}
		wasHit = true;

		// The block is drawn above other sprites while it flies.
		cachedSpriteRenderer.sortingOrder = 300;

		Grid.Instance.SoundController.PlayBrickBreakSound();

        if (moveObjectHelper)
		{
			moveObjectHelper.enabled = false;
		}

		cachedRigidbody.isKinematic = false;
		// The collider goes off so the falling block no longer triggers; the torque uses the
		// force's x component, so a sideways push also spins the block.
		cachedCollider.enabled = false;
		cachedRigidbody.AddForceAtPosition(hitForce, hitPosition, ForceMode2D.Impulse);
		cachedRigidbody.AddTorque(hitForce.x, ForceMode2D.Impulse);

		var joints = GetComponentsInChildren<AnchoredJoint2D>();
		foreach (var joint in joints) {
			joint.enabled = false;
		}

		if (crumParticles != null ) {
			crumParticles.Play();
		}

		GlobalVars.ShakeManager.ShakeRumble();

		if (resetOnRetry) {
			checkForResetCorutine = checkForReset();
			StartCoroutine(checkForResetCorutine);
		}
	}

	public void ResetToBeforeExplosion() {
		// Does nothing unless the block resets on retry and has actually broken.
		if (!resetOnRetry || !wasHit) {
			return;
		}
		cachedSpriteRenderer.sortingOrder = initialSortingOrder;
		wasHit = false;
		cachedRigidbody.angularVelocity = 0;
		cachedRigidbody.velocity = Vector2.zero;

		cachedRigidbody.isKinematic = true;
		transform.localPosition = initialPosition;
		transform.localRotation = initialRotation;

		cachedCollider.enabled = true;
		gameObject.SetActive(true);

		if (moveObjectHelper)
		{
			moveObjectHelper.enabled = true;
		}
	}

	IEnumerator checkForReset() {
		bool didReset = false;
		var avatar = GlobalVars.AvatarController;
		while (!didReset) {

			// Polls every frame and resets on the first frame the avatar is Idle; the avatar is
			// read once, when the coroutine starts.
			if (avatar.publicCurrentState == AvatarStates.Idle) {
				ResetToBeforeExplosion();
				didReset = true;
			}

			yield return 0;
		}
	}
}
