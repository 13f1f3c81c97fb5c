using UnityEngine;

public class SkeletBoneHelper : MonoBehaviour
{
    public SkeletHelper skeletHelper;
    int layerMask;
    ContactFilter2D contactFilter;


    void Awake()
    {
        // layerMask starts at 0, so it holds only the Hazard layer bit.
        layerMask |= 1 << LayerMask.NameToLayer("Hazard");

        contactFilter = new ContactFilter2D();
        contactFilter.layerMask = layerMask;
        contactFilter.useLayerMask = true;

        ignoreNehgbourHazards();
    }

    /// <summary>
    /// Runs again because hazards may overlap the bone by the time it appears.
    /// </summary>
    void OnBecameVisible()
    {
        ignoreNehgbourHazards();
    }

    /// <summary>
    /// Ignores collisions with the hazards that overlap this bone now, so bones resting in hazards
    /// don't come apart at once. Overlaps past the first 10 are not ignored.
    /// </summary>
    private void ignoreNehgbourHazards()
    {
        //ignore neighbourg hazards
        Collider2D col = transform.GetComponent<Collider2D>();
        Collider2D[] hits = new Collider2D[10];
        col.OverlapCollider(contactFilter, hits);
        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i] != null)
            {
                Physics2D.IgnoreCollision(col, hits[i]);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.gameObject.CompareTag("Player") ||
            collision.collider.gameObject.CompareTag("Hazard"))
        {
            skeletHelper.Explode();
            GetComponent<Collider2D>().enabled = false;
            Rigidbody2D rb2d = GetComponent<Rigidbody2D>();
            rb2d.AddForce(Vector2.up * Random.Range(0f, 0.01f) + Vector2.right * Random.Range(-0.01f, 0.01f));
            // Integer Random.Range(-1, 1) returns -1 or 0, so the torque is either -0.003 or none.
            rb2d.AddTorque(0.003f * Random.Range(-1, 1));
        }
    }
}
