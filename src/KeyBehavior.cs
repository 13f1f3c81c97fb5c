/*
 * Collectible key that exists only when the level loading manager asks for it, and reports its
 * pickup to that manager.
 */
using UnityEngine;

public class KeyBehavior : MonoBehaviour {
	public ParticleSystem keyParticleSystem;
	private AudioSource cachedAudioSource;

	private LevelLoadingManager loadingManager;

	
	void Start () {
		loadingManager = Grid.Instance.LevelLoadingManager;
		if(loadingManager != null) {
			if(!loadingManager.ShowKeyForCurrentLevel()) {
				Destroy(gameObject);
			}
		}
		// Reached even after Destroy, which takes effect only at the end of the frame.
		cachedAudioSource = GetComponent<AudioSource>();
	}
	
	/// <summary>
	/// Hides the key and stops its collider and mover instead of destroying it, so the sound and
	/// particles can finish; requires those components on the object.
	/// </summary>
	public void Consume() {
		cachedAudioSource.Play();
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		gameObject.GetComponent<Collider2D>().enabled = false;
		GetComponent<MoveObjectHelper>().enabled = false;
		keyParticleSystem.Play(true);
		if(loadingManager != null) {
			loadingManager.ConsumeKeyForCurrentLevel();
		}
	}
}
