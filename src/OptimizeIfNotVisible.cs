/*
 * Keeps a physics body asleep and switched off while its renderer is off screen. Start sleeps the
 * body and disables it as if it were invisible, and the visibility callbacks switch its simulation
 * and collider together.
 */
using UnityEngine;

public class OptimizeIfNotVisible : MonoBehaviour {

	Rigidbody2D cachedRigidbody;
	Collider2D cachedCollider;

	void Start () {
		cachedRigidbody = GetComponent<Rigidbody2D>();
		cachedCollider = GetComponent<Collider2D>();

		cachedRigidbody.sleepMode = RigidbodySleepMode2D.StartAsleep;
		cachedRigidbody.Sleep();

		OnBecameInvisible();
	}

	void OnBecameVisible() {
		enable(true);
	}

	void OnBecameInvisible() {
		enable(false);
	}

    public void enable(bool enable)
    {
        cachedRigidbody.simulated = enable;
        cachedCollider.enabled = enable;
	}
}
