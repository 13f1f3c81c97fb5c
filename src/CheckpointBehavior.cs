/*
 * Enables the listed objects the first time a Player-tagged collider enters; later entries change
 * nothing.
 */
using UnityEngine;


public class CheckpointBehavior : MonoBehaviour {


	public GameObject[] enableOnActivation;

	private bool isActive;

	void OnTriggerEnter2D(Collider2D collider) {
		if(collider.CompareTag("Player")) {
			decorateActive();
		}
	}


	void decorateActive() {
		if (isActive)
			return;
		isActive = true;
		for (int i = 0; i < enableOnActivation.Length; i++) {
			enableOnActivation[i].SetActive(true);
		}
	}
}
