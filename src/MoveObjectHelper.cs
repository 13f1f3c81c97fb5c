/*
 * Moves the object along a sine wave around its starting local position, with a phase per object
 * so that copies do not move in step.
 */
using UnityEngine;

public class MoveObjectHelper : MonoBehaviour {

	Vector3 startPosition;
	public float speed = 1f;

	public bool useRandomOffset = true;
	Vector3 virtualPosition;

	public float xAmplitude;
	public float yAmplitude;

	[Range(-1, 1)]
	public float offset;
	float internalOffset;

	bool isVisible;

	Transform cachedTransform;

	// Use this for initialization
	void Start () {
		startPosition = transform.localPosition;

		if (useRandomOffset) {
			// The phase is in radians: random between 0 and 1.5, or offset scaled to the range
			// -1.5 to 1.5.
			internalOffset = Random.value * 1.5f;
		} else {
			internalOffset = offset * 1.5f;
		}
		cachedTransform = transform;

		var renderer = GetComponentInChildren<SpriteRenderer>();
		if (renderer == null) {
			renderer = gameObject.AddComponent<SpriteRenderer>();
		}

	}

	void OnBecameVisible() {
		isVisible = true;
	}

	void OnBecameInvisible() {
		isVisible = false;
	}

	// Update is called once per frame

	void Update () {
		// Example: with speed 1, xAmplitude 2 and a sine of 0.5, the object sits 1 unit to the
		// right of its start.
		float sin = Mathf.Sin(Time.time * speed + internalOffset);
		virtualPosition = startPosition + new Vector3(sin * xAmplitude, sin * yAmplitude, 0);

		// The wave is computed every frame but only written while a renderer reports the object
		// visible.
		if (isVisible) {
			cachedTransform.localPosition = virtualPosition;
		}
	}
}
