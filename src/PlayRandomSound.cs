/*
 * Plays one clip picked at random from audioClips on the attached AudioSource, and warns when none
 * are assigned.
 */
using UnityEngine;

public class PlayRandomSound : MonoBehaviour {

	public AudioClip[] audioClips;

	AudioSource audioSource;

	// Use this for initialization
	void Start () {

		audioSource = GetComponent<AudioSource>();	
	}

	public void PlaySound() {
		if (audioClips.Length == 0) {
			Debug.LogWarning("Play Random Sound audio clips not assigned!");
			return;
		}

		// The integer Range excludes its upper bound, so every index from 0 to Length - 1 can be
		// chosen.
		audioSource.clip = audioClips[Random.Range(0, audioClips.Length)];
		audioSource.Play();
	}
}
