using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One in each level: leaves a splatter on the hazard that killed the avatar, and turns the level's
/// sprites grayscale while the avatar is dead.
/// </summary>
public class SplatterManager : MonoBehaviour {

	public Sprite[] splatterSprites;
	public Material grayscaleMaterial;

	private List<SpriteRenderer> grayRenderers = new List<SpriteRenderer>();
	private List<Material> normalMaterials = new List<Material>();

	/// <summary>
	/// The splatter sticks to the hazard (and moves with it), drawn just above it and turned along
	/// the avatar's motion.
	/// </summary>
	public void splatterGO(GameObject hazardGO, Vector3 position, Vector3 direction) {
		GameObject splatter = new GameObject("Splatter");
		SpriteRenderer splatterRenderer = splatter.AddComponent<SpriteRenderer>();
		splatterRenderer.sprite = splatterSprites[Random.Range(0, splatterSprites.Length)];
		SpriteRenderer hazardRenderer = hazardGO.GetComponent<SpriteRenderer>();
		splatterRenderer.sortingLayerID = hazardRenderer.sortingLayerID;
		splatterRenderer.sortingOrder = hazardRenderer.sortingOrder + 1;
		Transform splatterTransform = splatter.transform;
		splatterTransform.parent = hazardGO.transform;
		splatterTransform.position = new Vector3(position.x, position.y, hazardGO.transform.position.z);
		splatterTransform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
	}

	public void ChangeAllSpriteMatsToGrayscale() {
		// Already gray: the first call keeps the normal materials to go back to.
		if (grayRenderers.Count > 0) {
			return;
		}
		SpriteRenderer[] renderers = FindObjectsOfType<SpriteRenderer>();
		for (int i = 0; i < renderers.Length; i++) {
			grayRenderers.Add(renderers[i]);
			normalMaterials.Add(renderers[i].sharedMaterial);
			renderers[i].material = grayscaleMaterial;
		}
	}

	public void ChangeAllSpriteMatsToNormal() {
		for (int i = 0; i < grayRenderers.Count; i++) {
			// Renderers destroyed meanwhile (an exploded hazard) are skipped.
			if (grayRenderers[i] != null) {
				grayRenderers[i].material = normalMaterials[i];
			}
		}
		grayRenderers.Clear();
		normalMaterials.Clear();
	}
}
