/*
 * Plays sounds from a list in rotation when something collides, up to TimesToPlay times, until
 * ResetTimesToPlay restores the count.
 */
using UnityEngine;

public class PlayRandomSoundOnCollision : MonoBehaviour
{
    public AudioClip[] sounds;
    public AudioSource audioSource;
    public int TimesToPlay = 1;
    [Range(0, 1)]
    public float volume = 1;

    int timesToPlay;
    int index;

    void Start()
    {
        // The start index lies between 0 and Length - 2, and each collision advances before
        // playing: with 4 sounds and a start of 2, collisions play 3, then 0.
        index = Random.Range(0, sounds.Length - 1);

        if (!audioSource)
        {
            audioSource = GetComponent<AudioSource>();
        }
        audioSource.volume = volume;

        timesToPlay = TimesToPlay;
    }


    void OnCollisionEnter2D(Collision2D coll)
    {
        // With TimesToPlay 1, the first collision takes the count to 0 and plays; the next takes
        // it to -1 and is silent.
        if (--timesToPlay < 0)
        {
            return;
        }

        if (++index > sounds.Length - 1)
        {
            index = 0;
        }

        audioSource.PlayOneShot(sounds[index]);
    }

    public void ResetTimesToPlay()
    {
        timesToPlay = TimesToPlay;
    }
}
