/*
 * Fires a single bullet over and over along its right direction. Every delay seconds it snaps back
 * to its start, shows itself and turns its collider on, then travels until it hits a trigger other
 * than the colliders it overlapped at start. That hit hides it, plays an explosion and kills the
 * avatar if the other collider is the player.
 */
using UnityEngine;

public class OneBulletShooterHelper : MonoBehaviour {

	public float speed;
	public float delay;
	float shootTimeStamp;

	SpriteRenderer spriteRenderer;

	bool isShooting;
	Vector3 initialLocalPosition;
	Collider2D[] initialColliders;
	AvatarController avatar;
	public ParticleSystem deathExplosion;
	Collider2D bulletCollider;
	public float ignoreRadius;

	// Use this for initialization
	void Start () {

		// Shooting starts delay seconds after Start, and the bullet stays hidden until then.
		shootTimeStamp = Time.timeSinceLevelLoad;

		spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		bulletCollider = gameObject.GetComponent<Collider2D>();
		spriteRenderer.enabled = false;
		bulletCollider.enabled = false;
		initialLocalPosition = transform.localPosition;
		avatar = GameObject.Find("Player").GetComponentInChildren<AvatarController>();

		populateIgnoreArray();
	}

	void FixedUpdate () {

		if (shootTimeStamp + delay < Time.timeSinceLevelLoad) {
			shootTimeStamp = Time.timeSinceLevelLoad;
			isShooting = true;
			resetPosition();
			print("shoot time: " + Time.timeSinceLevelLoad);
		}

		if (isShooting) {
			// Inside FixedUpdate, Time.deltaTime returns the fixed step, so speed is in units per
			// second.
			transform.Translate(transform.right * speed * Time.deltaTime, Space.World);
		}
	}

	void resetPosition() {
		transform.localPosition = initialLocalPosition;
		spriteRenderer.enabled = true;
		bulletCollider.enabled = true;
	}

	void OnTriggerEnter2D(Collider2D other) {
		// Colliders the bullet overlapped at start do not stop it.
		if (decideIfInInitialColliders(other)) {
			return;
		}

		print("trigger time: " + Time.timeSinceLevelLoad);

		spriteRenderer.enabled = false;
		bulletCollider.enabled = false;
		isShooting = false;

		deathExplosion.Play();

		if (other.CompareTag("Player")) {
			avatar.die();
		}
	}

	bool decideIfInInitialColliders(Collider2D collider) {
		if (initialColliders == null) {
			return false;
		}

		for (int i=0; i< initialColliders.Length; i++) {
			if (initialColliders[i] == collider) {
				return true;
			}
		}

		return false;
	}

	void OnDrawGizmosSelected () {
	}

	void populateIgnoreArray() {
		Vector2 center = gameObject.GetComponent<PolygonCollider2D>().bounds.center;
		// ignoreRadius is overwritten here with the half-diagonal of the bounds, replacing any
		// inspector value.
		ignoreRadius = gameObject.GetComponent<PolygonCollider2D>().bounds.extents.magnitude;
		// A circle cast of zero length over the collider's bounds acts as an overlap test; the
		// mask keeps every layer except Avatar, so the player is never ignored.
		RaycastHit2D[] hits = Physics2D.CircleCastAll(center, ignoreRadius, Vector2.zero, 0,  ~ (1 << LayerMask.NameToLayer("Avatar")));

		initialColliders = new Collider2D[hits.Length];
		for (int i=0; i< hits.Length; i++) {
			RaycastHit2D hit = hits[i];
			initialColliders[i] = hit.collider;
		}
	}
}
