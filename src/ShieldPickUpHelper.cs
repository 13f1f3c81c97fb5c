/*
 * A pickup that hides its sprite, collider and mover when consumed, and shows them again in
 * Respawn. If EnableOnPickUp is set, Consume hands the pickup to the avatar controller's
 * AddRespawnableObject. Disable hides the pickup silently, and only when EnableOnPickUp is false.
 */
using UnityEngine;

public class ShieldPickUpHelper : RespawnableObject
{
    public bool EnableOnPickUp;
    public ParticleSystem pickupParticleSystem;
    public ParticleSystem sparkParticleSystem;
    
    public bool isConsumed;

    private AvatarController avatarController;

    
    void Start()
    {
    }

    public void Consume()
    {
        if (EnableOnPickUp)
        {
            avatarController = Grid.Instance.LevelLoadingManager.avatarController;
            avatarController.AddRespawnableObject(this);
        }
        isConsumed = true;
        gameObject.GetComponent<SpriteRenderer>().enabled = false;
        gameObject.GetComponent<Collider2D>().enabled = false;
        GetComponent<MoveObjectHelper>().enabled = false;
        
        // Plays the pickup burst and stops the idle sparks.
        pickupParticleSystem.Play();
        sparkParticleSystem.Stop();
    }

    /// <summary>
    /// Removes pickupable if only disabling it (as oppposed to destroy)
    /// </summary>
    public void Disable()
    {
        // Pickups flagged EnableOnPickUp are left untouched here.
        if (!EnableOnPickUp)
        {
            isConsumed = true;
            gameObject.GetComponent<SpriteRenderer>().enabled = false;
            gameObject.GetComponent<Collider2D>().enabled = false;
            GetComponent<MoveObjectHelper>().enabled = false;
            sparkParticleSystem.Stop();
        }
    }

    public override void Respawn()
    {
        // Undoes Consume and Disable, marking the pickup available again.
        isConsumed = false;
        gameObject.GetComponent<SpriteRenderer>().enabled = true;
        gameObject.GetComponent<Collider2D>().enabled = true;
        GetComponent<MoveObjectHelper>().enabled = true;
        
        pickupParticleSystem.Play(false); //particle doesn't seem to properly stop w/ Clear
        sparkParticleSystem.Play();
    }
}
