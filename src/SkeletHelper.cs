/*
 * Adds a SkeletBoneHelper to each direct child at Start, each pointing back here. On Explode, each
 * child's hinge and fixed joints are disabled with a 90% chance, so a few bones may stay joined.
 */
using UnityEngine;


public class SkeletHelper : MonoBehaviour
{
    void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            SkeletBoneHelper skeletBone = child.gameObject.AddComponent<SkeletBoneHelper>();
            skeletBone.skeletHelper = this;
        }
    }

    public void Explode()
    {
        unlink();
    }

    void unlink()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Each child is skipped with a 10% chance.
            if (Random.value < 0.1f)
                continue;

            Transform child = transform.GetChild(i);
            foreach (HingeJoint2D hinge in child.GetComponents<HingeJoint2D>())
            {
                hinge.enabled = false;
            }
            foreach (FixedJoint2D fixedJoint in child.GetComponents<FixedJoint2D>())
            {
                fixedJoint.enabled = false;
            }
        }
    }
}
