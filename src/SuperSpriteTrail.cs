using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the avatar's "Background": while active it leaves a copy of its sprite behind each frame, and
/// each copy fades out where it was left.
/// </summary>
public class SuperSpriteTrail : MonoBehaviour {

	[HideInInspector]
	public bool isActive;

	private const float fadeDuration = 0.25f;
	private const float startAlpha = 0.5f;

	private SpriteRenderer cachedSpriteRenderer;
	private List<SpriteRenderer> copies = new List<SpriteRenderer>();
	private List<float> copyAges = new List<float>();

	void Start() {
		cachedSpriteRenderer = GetComponent<SpriteRenderer>();
	}

	void LateUpdate() {
		for (int i = copies.Count - 1; i >= 0; i--) {
			copyAges[i] += Time.deltaTime;
			if (copyAges[i] >= fadeDuration) {
				removeCopy(i);
			}
			else {
				Color color = copies[i].color;
				color.a = startAlpha * (1f - copyAges[i] / fadeDuration);
				copies[i].color = color;
			}
		}
		if (isActive && cachedSpriteRenderer != null && cachedSpriteRenderer.enabled) {
			leaveCopy();
		}
	}

	void OnDisable() {
		for (int i = copies.Count - 1; i >= 0; i--) {
			removeCopy(i);
		}
	}

	void leaveCopy() {
		GameObject copy = new GameObject("SpriteTrail");
		copy.transform.position = transform.position;
		copy.transform.rotation = transform.rotation;
		copy.transform.localScale = transform.lossyScale;
		SpriteRenderer copyRenderer = copy.AddComponent<SpriteRenderer>();
		copyRenderer.sprite = cachedSpriteRenderer.sprite;
		copyRenderer.flipX = cachedSpriteRenderer.flipX;
		copyRenderer.sortingLayerID = cachedSpriteRenderer.sortingLayerID;
		// Drawn behind the avatar.
		copyRenderer.sortingOrder = cachedSpriteRenderer.sortingOrder - 1;
		Color color = cachedSpriteRenderer.color;
		color.a = startAlpha;
		copyRenderer.color = color;
		copies.Add(copyRenderer);
		copyAges.Add(0f);
	}

	void removeCopy(int index) {
		// A copy may already be gone with its scene.
		if (copies[index] != null) {
			Destroy(copies[index].gameObject);
		}
		copies.RemoveAt(index);
		copyAges.RemoveAt(index);
	}
}
