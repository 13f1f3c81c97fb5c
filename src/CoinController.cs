/*
 * A coin pickup that restarts its "Coin 8 frames" animation at a fixed interval, picked at random
 * for each coin. Consume plays a sound and particles, while Disable stays silent; both hide the
 * sprite, turn off the collider and MoveObjectHelper, and set isConsumed.
 */
using UnityEngine;

public class CoinController : MonoBehaviour {
	public float minAnimDelay = 1.0f;
	public float maxAnimDelay = 3.0f;
	
	public ParticleSystem coinParticleSystem;
	
	public bool isConsumed = false;
	
	private float animationDelayStamp;
	private float animationDelay;
    private Animator animator;
	
	private AudioSource audioSource;
	
    private const string k6Frames = "Coin 6 frames";
    private const string k8Frames = "Coin 8 frames";
	
	// Use this for initialization
	void Start () {
        animator = GetComponent<Animator>();
        animator.Play(k8Frames, 0, 0f);
        animator.StopPlayback();

        // The delay is drawn once, so each coin keeps its own interval but different coins fall
        // out of step.
        animationDelay = Random.Range(minAnimDelay, maxAnimDelay);
		animationDelayStamp = Time.time + animationDelay;

        audioSource = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
        // When the stamp has passed, the animation state restarts from frame 0 and the next stamp
        // is set one interval ahead.
        if (animationDelayStamp < Time.time)
        {

            animationDelayStamp = Time.time + animationDelay;
            animator.Play(k8Frames, 0, 0f);
        }
	}
	
	public void Consume() {
		isConsumed = true;
		audioSource.Play();
		
		GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<Collider2D>().enabled = false;
		//ignore the move object script
		GetComponent<MoveObjectHelper>().enabled = false;
		coinParticleSystem.Play(true);
	}
	
		public void Disable() {
		isConsumed = true;
		GetComponent<SpriteRenderer>().enabled = false;
        GetComponent<Collider2D>().enabled = false;
		//ignore the move object script
		GetComponent<MoveObjectHelper>().enabled = false;
	}

}
