/*
 * A trigger box the player can hit a limited number of times. Each hit may pay one coin with a
 * sound and particles, and it fades the sprite; after the last hit the collider and then the whole
 * object are turned off.
 */
using UnityEngine;

public class CoinBoxHelper : MonoBehaviour {

	public ParticleSystem coinPS;
	
	public AudioClip[] coinClips;
	
	private AudioSource coinSource;
	
	public int NumberOfHits = 3;
	
	public float CoinChanceOnHit = 0.5f;
	
	private float numberOfHits;
	
	private SpriteRenderer spriteRenderer;
	// Use this for initialization
	void Start () {
		
		spriteRenderer = GetComponent<SpriteRenderer>();
		coinSource = GetComponent<AudioSource>();
		numberOfHits = NumberOfHits;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnTriggerEnter2D(Collider2D collider) {
		if(collider.CompareTag("Player") && numberOfHits > 0) {
			// Random.value lies between 0 and 1, so a chance of 0.5 pays on about half of the
			// hits.
			if (Random.value < CoinChanceOnHit) {
				coinPS.Play();
				coinSource.PlayOneShot(coinClips[Random.Range(0, coinClips.Length)]);
				if (PrefabSingleton<Grid>.Instance.GameUIController != null) {
					PrefabSingleton<Grid>.Instance.GameUIController.IncreaseCurrency(1);
				}
			}
			
			numberOfHits--;
			
			Color newColor = spriteRenderer.color;
			// Alpha is hits left over total hits: with 3 hits it goes 2/3, 1/3, then 0.
			newColor.a = numberOfHits / NumberOfHits;
			spriteRenderer.color = newColor;
			
			if (numberOfHits <= 0) {
				// The collider goes off after 0.1 s, so no more hits register, and the object is
				// hidden after 1 s.
				Invoke("deactivate", 1.0f);
				Invoke ("deactivateCollider", 0.1f);
			}
		}
	}
	
	void deactivateCollider() {
		gameObject.GetComponent<Collider2D>().enabled = false;
	}
	
	
	void deactivate() {
		gameObject.SetActive(false);
	}
}
