/*
 * Makes a shield sprite follow an avatar's motion, then breaks it into pieces when it is cracked
 * or destroyed. External code calls one UpdatePosition method per state with a direction, and the
 * shield is offset and tilted by how far the avatar moved since the previous call, which is kept
 * in lastFramePosition. ShowShield (or SetAvatarTransform) must set the avatar transform before
 * these calls. ShowShield also cuts the sprite into hidden quad shards, which CrackShield and
 * BreakShield need. LateUpdate advances one shared timer and moves shards along the serialized
 * curves; when the time runs out it destroys an exploded set or hides the cracked piece.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Logic;
using Logic.Tools;
using Random = UnityEngine.Random;

public class ShieldMotionController : MonoBehaviour
{
    // *** logic Values
    public ParticleSystem ShieldHitSparks;

    //cached components
    private SpriteRenderer cachedSpriteRenderer;
    private AvatarController avatarController;
    /// <summary>
    /// The avatar whose movement drives the shield; it is set by ShowShield or SetAvatarTransform.
    /// </summary>
    private Transform cachedAvatarTransform;
    /// <summary>
    /// Avatar position at the previous UpdatePosition call, so velocities here are displacement per
    /// call, not per second.
    /// </summary>
    private Vector3 lastFramePosition;
    private SuperSpriteTrail shieldSpriteTrail;
    /// <summary>
    /// The one shard that flies off during an animated crack; it stays in the shards array.
    /// </summary>
    private Shard crackedShard;

    //jump data
    private bool alreadyJumping;
    /// <summary>
    /// Time the current jump began; it is restarted when a jump starts or when its direction flips.
    /// </summary>
    private float jumpingTimestamp;
    private float jumpRotation;
    private int oldJumpDirection;

    [SerializeField]
    [Header("Break shield")] private List<AnimationCurve> m_xCurves;
    [SerializeField] private List<AnimationCurve> m_yCurves;
    [SerializeField] private List<AnimationCurve> m_rCurves;
    /// <summary>
    /// Length in seconds of both the crack and the explosion animations.
    /// </summary>
    [Range(0.1f, 10)] [SerializeField] private float blastDuration = 1;

    //cached
    private Sprite cachedSprite;
    private Transform cachedTransform;

    //references
    private Material sharedMaterialReference;

    /// <summary>
    /// Null until ShowShield cuts the sprite, and null again once an explosion finishes.
    /// </summary>
    private Shard[] shards;
    private bool isExploding = false;
    private bool isCracking = false;

    /// <summary>
    /// Shared by the crack and explosion animations and reset when either starts.
    /// </summary>
    private float explosionTimer = 0;

    /// <summary>
    /// ShowShield and breakSprite use these cached references, so they need Start to have run
    /// first.
    /// </summary>
    void Start()
    {
        cachedSpriteRenderer = GetComponent<SpriteRenderer>();
        // breakSprite cuts this cached sprite, so a sprite swapped on the renderer later is not
        // picked up.
        cachedSprite = cachedSpriteRenderer.sprite;
        cachedSpriteRenderer.enabled = false;
        cachedTransform = transform;
    }

    public void UpdatePositionForJumping(int jumpDirection)
    {
        // Entering a jump or reversing it restarts the spin from 0 degrees.
        if (!alreadyJumping || (jumpDirection != oldJumpDirection))
        {
            alreadyJumping = true;
            jumpingTimestamp = Time.time;
            jumpRotation = 0;
            oldJumpDirection = jumpDirection;
        }

        Vector3 velocity = cachedAvatarTransform.position - lastFramePosition;
        lastFramePosition = cachedAvatarTransform.position;

        //the goal now is to get the shield down if y speede is negative
        float tweakyYSpeed = Mathf.Abs(velocity.y) - velocity.y;
        // tweakyYSpeed is 0 when moving up and -2y when moving down, so y becomes |y|. For
        // example, y = -0.1 gives 0.1. The target -velocity*2 therefore always pulls the shield
        // downward.
        velocity = new Vector3(velocity.x, velocity.y + tweakyYSpeed, velocity.z);

        // "move" the shield to the opposite direction we're actually moving with a little lag
        transform.localPosition = Vector3.Lerp(transform.localPosition, -velocity * 2, 0.2F);

        //some more motion
        jumpRotation = (Time.time - jumpingTimestamp) * 50;
        // jumpRotation grows by 50 degrees per second without limit, so 2 s into a jump the tilt
        // is 100 degrees, opposite in sign to jumpDirection.
        transform.localRotation = Quaternion.Euler(0, 0, (-jumpDirection * jumpRotation));
    }

    public void UpdatePositionForSliding(int freeSide)
    {
        // Clearing the flag makes the next jump call restart its timestamp and rotation.
        alreadyJumping = false;
        Vector3 velocity = cachedAvatarTransform.position - lastFramePosition;
        lastFramePosition = cachedAvatarTransform.position;

        // A sine at 20 rad/s (about 3.2 Hz), used below with amplitude 0.05 as a bob.
        float curveValue = Mathf.Sin(Time.time * 20);

        // Because the offset is added before each halfway lerp, position p settles where p =
        // 0.5(p+o) + 0.5t, that is p = o + t. A still avatar with freeSide 1 gives about (-0.3,
        // 0.2) plus the bob.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition + new Vector3(-freeSide * 0.3F, 0.2F, 0),
            velocity * 2.5F + new Vector3(0, curveValue * 0.05F, 0), 0.5f);
        // LerpAngle handles the 0..360 wrap of localEulerAngles.z and covers 60% of the gap to
        // -40*freeSide each call.
        transform.localRotation = Quaternion.Euler(0, 0, (Mathf.LerpAngle(transform.localEulerAngles.z, -freeSide * 40, 0.6f)));
    }

    public void UpdatePositionForObliqueSliding(int freeSide)
    {
        alreadyJumping = false;
        // Updated even though no velocity is used here, so the next call that does use one
        // measures only a single step.
        lastFramePosition = cachedAvatarTransform.position;

        float curveValue = Mathf.Sin(Time.time * 20);

        // Settles at (-0.39*freeSide, -0.19) plus the bob, with no velocity term.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition + new Vector3(-freeSide * 0.39F, -0.19F, 0),
            new Vector3(0, curveValue * 0.05F, 0), 0.5f);
        transform.localRotation = Quaternion.Euler(0, 0, (Mathf.LerpAngle(transform.localEulerAngles.z, -freeSide * 90, 0.6f)));
    }

    public void UpdatePositionForIdle(int runDirection)
    {
        alreadyJumping = false;
        Vector3 velocity = cachedAvatarTransform.position - lastFramePosition;
        lastFramePosition = cachedAvatarTransform.position;

        // Unscaled time gives a slow bob with a period of about 6.3 s.
        float curveValue = Mathf.Sin(Time.time);

        // Settles near (0, -0.45) plus twice the per-call velocity.
        transform.localPosition = Vector3.Lerp(transform.localPosition + new Vector3(0, -0.45F, 0),
            velocity * 2 + new Vector3(0, curveValue * 0.05F, 0), 0.5f);
        // Both ends of the lerp are equal, so the tilt is set straight to runDirection*10 degrees
        // with no easing.
        transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(runDirection * 10, runDirection * 10, 1f));
    }

    public void UpdatePositionForRunning(int runDirection)
    {
        alreadyJumping = false;
        Vector3 velocity = cachedAvatarTransform.position - lastFramePosition;
        lastFramePosition = cachedAvatarTransform.position;

        float curveValue = Mathf.Sin(Time.time * 20);

        // Settles near (-0.3*runDirection, -0.15) plus twice the velocity.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition + new Vector3(-runDirection * 0.3F, -0.15F, 0),
            velocity * 2 + new Vector3(0, curveValue * 0.05F, 0), 0.5f);
        transform.localRotation =
            Quaternion.Euler(0, 0, (Mathf.Lerp(-runDirection * 40, -runDirection * 40, 1f)));
    }

    public void ShowShield(Transform avatarTransform)
    {
        cachedAvatarTransform = avatarTransform;
        // Starting from the avatar's current position makes the first measured velocity zero
        // instead of a jump from a stale position.
        lastFramePosition = cachedAvatarTransform.position;
        cachedSpriteRenderer.enabled = true;

        // Shards from an earlier show, cracked, exploding or whole, are destroyed before a new set is
        // cut.
        if (this.shards != null)
        {
            crackedShard = null;
            // Also clears the crack and explosion flags, so LateUpdate stops moving shards that
            // are about to be destroyed.
            this.resetExplosion();
        }

        // Each show gets a fresh random grid and fresh curve picks.
        this.breakSprite();
    }


    public void CrackShield(UnityEngine.Vector3 collisionPosition, bool animated = true)
    {
        // Needs shards from ShowShield. Every piece becomes visible and takes the place of the
        // whole sprite.
        for (var i = 0; i < this.shards.Length; i++)
        {
            this.shards[i].shardRenderer.enabled = true;
        }

        // The chosen shard's current world position becomes the origin its curves are added to.
        int index = UnityEngine.Random.Range(0, this.shards.Length);
        this.crackedShard = this.shards[index];
        this.crackedShard.explosionPosition = this.crackedShard.shardTransform.position;
        this.crackedShard.shardRenderer.enabled = false;
        // Marked broken so that a later explode leaves it hidden.
        this.crackedShard.isBroken = true;

        cachedSpriteRenderer.enabled = false;

        // Without animation, the piece simply stays hidden and no timer runs. With animation, it
        // is shown again, flies for blastDuration, and is then hidden by LateUpdate.
        if (animated)
        {
            this.isCracking = true;
            this.explosionTimer = 0;

            this.crackedShard.shardRenderer.enabled = true;

            this.emitBreakShieldParticles(collisionPosition);
        }
    }

    public void HideShield()
    {
        cachedSpriteRenderer.enabled = false;

        // Shards are hidden, not destroyed; the next ShowShield destroys and rebuilds them.
        if (this.shards != null)
        {
            for (var i = 0; i < this.shards.Length; i++)
            {
                this.shards[i].shardRenderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Breaks the shield and removes all traces of it being there
    /// </summary>
    /// <param name="collisionPosition">Collision position.</param>
    public void BreakShield(UnityEngine.Vector3 collisionPosition)
    {
        cachedSpriteRenderer.enabled = false;

        this.emitBreakShieldParticles(collisionPosition);
        // Needs shards from ShowShield. After blastDuration, LateUpdate destroys the whole set.
        this.explode();
    }

    private void emitBreakShieldParticles(Vector3 position)
    {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        // The first burst of 30 is placed at the collision point, offset by the emitter's shape.
        // The two later bursts use the system's own emission position.
        emitParams.applyShapeToPosition = true;
        emitParams.position = position;

        ShieldHitSparks.Emit(emitParams, 30);


        float delay1 = Random.value * 0.05f;
        // delay1 lies in [0, 0.05] and delay2 in delay1 plus [0.03, 0.05]; two random values of
        // 0.5 give 0.025 s and 0.065 s.
        float delay2 = delay1 + 0.05f - Random.value * 0.02f;

        DOVirtual.DelayedCall(delay1, () =>
        {
            ShieldHitSparks.Emit(15);
        });

        DOVirtual.DelayedCall(delay2, () =>
        {
            ShieldHitSparks.Emit(5);
        });
    }

    public void SetAvatarTransform(Transform avatarTransform)
    {
        // Unlike ShowShield, this leaves lastFramePosition as it was, so the next velocity is
        // measured from the old position.
        cachedAvatarTransform = avatarTransform;
    }


    private void explode()
    {
        this.explosionTimer = 0;
        this.isExploding = true;

        if (this.isCracking)
        {
            // Explosion takes over from a running crack. The cracked shard is still in the array,
            // so it keeps animating from where it has got to.
            this.isCracking = false;
        }

        foreach (var shard in this.shards)
        {
            // Each shard's origin is its position at this moment.
            shard.explosionPosition = shard.shardTransform.position;

            if (!shard.isBroken)
            {
                shard.shardRenderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// Destroys the shard objects, their meshes and a copied material, and nulls the array.
    /// </summary>
    private void resetExplosion()
    {
        this.isExploding = false;
        this.isCracking = false;
        this.explosionTimer = 0;

        if (this.shards != null)
        {
            for (var i = 0; i < this.shards.Length; i++)
            {
                // Meshes instanced through MeshFilter.mesh are not freed with their GameObject, so
                // they are destroyed explicitly.
                Destroy(this.shards[i].shardTransform.GetComponent<MeshFilter>().sharedMesh);
                Destroy(this.shards[i].shardTransform.gameObject);
                this.shards[i] = null;
            }

            // Only the copy made in breakSprite is destroyed; the renderer's own shared material
            // is left alone.
            if (this.sharedMaterialReference != cachedSpriteRenderer.sharedMaterial)
            {
                Destroy(this.sharedMaterialReference);
            }

            this.shards = null;
        }
    }

    private void LateUpdate()
    {
        // An explosion takes priority over a crack, and both advance the same timer.
        if (this.isExploding)
        {
            this.explosionTimer += Time.deltaTime;


            // With blastDuration 1, the reset happens on the first frame after the timer passes 1,
            // so normalizedTime never exceeds 1.
            if (this.explosionTimer > this.blastDuration)
            {
                this.resetExplosion();
            }
            else
            {
                // For example, a timer of 0.25 with a duration of 0.5 gives 0.5 along the curves.
                float normalizedTime = this.explosionTimer / this.blastDuration;

                for (var i = 0; i < this.shards.Length; i++)
                {
                    var shard = this.shards[i];

                    this.animateShard(shard, normalizedTime);
                }
            }
        }
        else if (this.isCracking)
        {
            this.explosionTimer += Time.deltaTime;

            if (this.explosionTimer > this.blastDuration)
            {
                this.isCracking = false;
                // The cracked shard is hidden but kept, so a later explode still moves it while
                // leaving it invisible.
                this.crackedShard.shardRenderer.enabled = false;
            }
            else
            {
                float normalizedTime = this.explosionTimer / this.blastDuration;

                this.animateShard(this.crackedShard, normalizedTime);
            }
        }
    }

    private void animateShard(Shard shard, float normalizedTime)
    {
        // Sideways travel is scaled by 1.3/sizeMultiplier, so larger shards move less. The y
        // offset and rotation are not scaled.
        UnityEngine.Vector3 curveOffset = new UnityEngine.Vector3(
            this.m_xCurves[shard.xCurveIndex].Evaluate(normalizedTime) * 1.3f / shard.sizeMultiplier,
            this.m_yCurves[shard.yCurveIndex].Evaluate(normalizedTime), 0f);
        float rotation = this.m_rCurves[shard.rCurveIndex].Evaluate(normalizedTime);

        // Sets world position and an absolute z rotation, overriding any motion inherited from the
        // parent shield.
        shard.shardTransform.SetPositionAndRotation(shard.explosionPosition + curveOffset,
            Quaternion.Euler(new UnityEngine.Vector3(0, 0, rotation)));
    }

    private void breakSprite()
    {
        int hCount = 2;
        // Integer Random.Range excludes its upper bound, so this is 2, giving a 2×2 grid and four
        // shards.
        int vCount = Random.Range(2, 3);
        // Grid corners in normalized 0..1 sprite space, (hCount+1)×(vCount+1) of them.
        var gridPoints = new Vector2[hCount + 1, vCount + 1];
        this.shards = new Shard[hCount * vCount];


        float hFragment = 1f / hCount;
        float vFragment = 1f / vCount;

        // Bottom and top edge points are evenly spaced, so the outline stays straight.
        for (var i = 0; i < hCount + 1; i++)
        {
            gridPoints[i, 0] = new Vector2(hFragment * i, 0);
            gridPoints[i, vCount] = new Vector2(hFragment * i, vCount * vFragment);
        }

        for (var i = 0; i < vCount + 1; i++)
        {
            gridPoints[0, i] = new Vector2(0, vFragment * i);
            gridPoints[hCount, i] = new Vector2(hCount * hFragment, vFragment * i);
        }

        // Each interior point falls between 0.6 and 1.0 of a cell past its left or lower
        // neighbour. With h = 0.5 and a random value of 0.5, x = 0 + 0.3 + 0.1 = 0.4.
        for (var i = 1; i < hCount; i++)
        {
            for (var j = 1; j < vCount; j++)
            {
                float valX = gridPoints[(i - 1), j].x + (hFragment * 0.6f) +
                             (hFragment - Random.value * hFragment) * 0.4f;
                float valY = gridPoints[i, (j - 1)].y + (vFragment * 0.6f) +
                             (vFragment - Random.value * vFragment) * 0.4f;
                gridPoints[i, j] = new Vector2(valX, valY);
            }
        }

        // The material is reused when it already shows the sprite's texture; otherwise a copy is
        // given that texture so the shard UVs sample the right image.
        if (cachedSpriteRenderer.sharedMaterial.mainTexture == cachedSprite.texture)
        {
            this.sharedMaterialReference = cachedSpriteRenderer.sharedMaterial;
        }
        else
        {
            this.sharedMaterialReference = new Material(cachedSpriteRenderer.sharedMaterial);
            this.sharedMaterialReference.mainTexture = cachedSprite.texture;
        }

        // Generating the shards now
        Rect spriteRect = cachedSprite.textureRect;
        int shardIndex = 0;
        for (var i = 0; i < hCount; i++)
        {
            for (var j = 0; j < vCount; j++)
            {
                // Creating a quad GameObject for the shard
                GameObject shardGameObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
                shardGameObject.name = "Shard" + i + j;

                var shardRenderer = shardGameObject.GetComponent<MeshRenderer>();

                shardRenderer.receiveShadows = false;
                shardRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                shardRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                shardRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                shardRenderer.sortingLayerID = this.cachedSpriteRenderer.sortingLayerID;
                // Same sorting layer as the sprite, but 100 orders higher, so shards draw above
                // it.
                shardRenderer.sortingOrder = this.cachedSpriteRenderer.sortingOrder + 100;
                shardRenderer.material = this.sharedMaterialReference;

                // given the four positions of the slice, generate a quad for it.
                Vector3 quadLeftBottom =
                    new Vector3(cachedSprite.bounds.size.x * gridPoints[i, j].x,
                        cachedSprite.bounds.size.y * gridPoints[i, j].y, 0);
                Vector3 quadLeftTop = new Vector3(cachedSprite.bounds.size.x * gridPoints[i, j + 1].x,
                    cachedSprite.bounds.size.y * gridPoints[i, j + 1].y, 0);
                Vector3 quadRightTop = new Vector3(
                    cachedSprite.bounds.size.x * gridPoints[i + 1, j + 1].x,
                    cachedSprite.bounds.size.y * gridPoints[i + 1, j + 1].y, 0);
                Vector3 quadRightBottom = new Vector3(
                    cachedSprite.bounds.size.x * gridPoints[i + 1, j].x,
                    cachedSprite.bounds.size.y * gridPoints[i + 1, j].y, 0);

                // Centre of the slice in sprite-size units. With a 1×1 sprite and interior point
                // (0.4, 0.55), the lower-left slice has corners (0,0), (0,0.5), (0.4,0.55),
                // (0.5,0) and centre (0.225, 0.2625).
                Vector3 initalPosition = (quadLeftBottom + quadLeftTop + quadRightTop + quadRightBottom) / 4;

                // Parented to the shield so shards follow it until LateUpdate sets their world
                // positions.
                shardGameObject.transform.parent = cachedTransform;
                shardGameObject.transform.localPosition = initalPosition + cachedSprite.bounds.min;


                // Generating Mesh, Tries, UVs
                MeshFilter shardMesh = shardGameObject.GetComponent<MeshFilter>();
                // Corners are converted from shield space to shard space, so the mesh covers its
                // slice while the object sits at the slice centre. Reading .mesh creates the
                // instance that resetExplosion destroys.
                shardMesh.mesh.vertices = new Vector3[]
                {
                    shardGameObject.transform.InverseTransformPoint(
                        cachedTransform.TransformPoint(
                            quadLeftBottom + cachedSprite.bounds.min)),
                    shardGameObject.transform.InverseTransformPoint(
                        cachedTransform.TransformPoint(
                            quadLeftTop + cachedSprite.bounds.min)),
                    shardGameObject.transform.InverseTransformPoint(
                        cachedTransform.TransformPoint(
                            quadRightTop + cachedSprite.bounds.min)),
                    shardGameObject.transform.InverseTransformPoint(
                        cachedTransform.TransformPoint(
                            quadRightBottom + cachedSprite.bounds.min))
                };
                // Two triangles, LB-LT-RT and RT-RB-LB, cover the four-cornered slice.
                shardMesh.mesh.triangles = new[] {0, 1, 2, 2, 3, 0};

                // Grid fractions are mapped into the sprite's texture rect in pixels and then
                // divided by the texture size, so atlas-packed sprites get the right UVs.
                Vector2 uvQuadLB = new Vector2((spriteRect.xMin + (spriteRect.width * gridPoints[i, j].x)) /
                                               cachedSprite.texture.width,
                    (spriteRect.yMin + (spriteRect.height * gridPoints[i, j].y)) /
                    cachedSprite.texture.height);
                Vector2 uvQuadLT = new Vector2(
                    (spriteRect.xMin + (spriteRect.width * gridPoints[i, j + 1].x)) /
                    cachedSprite.texture.width,
                    (spriteRect.yMin + (spriteRect.height * gridPoints[i, j + 1].y)) /
                    cachedSprite.texture.height);
                Vector2 uvQuadRT = new Vector2(
                    (spriteRect.xMin + (spriteRect.width * gridPoints[i + 1, j + 1].x)) /
                    cachedSprite.texture.width,
                    (spriteRect.yMin + (spriteRect.height * gridPoints[i + 1, j + 1].y)) /
                    cachedSprite.texture.height);
                Vector2 uvQuadRB = new Vector2(
                    (spriteRect.xMin + (spriteRect.width * gridPoints[i + 1, j].x)) /
                    cachedSprite.texture.width,
                    (spriteRect.yMin + (spriteRect.height * gridPoints[i + 1, j].y)) /
                    cachedSprite.texture.height);

                shardMesh.mesh.uv = new[] {uvQuadLB, uvQuadLT, uvQuadRT, uvQuadRB};

                var mCollider = shardGameObject.GetComponent<MeshCollider>();

                // The collider that comes with the quad primitive is removed.
                Destroy(mCollider);

                Shard shard = new Shard();
                shard.shardTransform = shardGameObject.transform;
                shard.initialLocalPosition = shardGameObject.transform.localPosition;
                shard.initialLocalRotation = shardGameObject.transform.localRotation;
                // An index of -1 marks an empty curve list.
                shard.xCurveIndex = this.m_xCurves.Count > 0 ? UnityEngine.Random.Range(0, this.m_xCurves.Count) : -1;
                shard.yCurveIndex = this.m_yCurves.Count > 0 ? UnityEngine.Random.Range(0, this.m_yCurves.Count) : -1;
                shard.rCurveIndex = this.m_rCurves.Count > 0 ? UnityEngine.Random.Range(0, this.m_rCurves.Count) : -1;
                shard.shardRenderer = shardRenderer;

                // Half-width plus half-height of the slice, plus 0.7. For 0.25 + 0.25 this gives
                // 1.2, so x travel is scaled by 1.3/1.2, about 1.08.
                float sizeMultiplier = initalPosition.x - quadLeftBottom.x + initalPosition.y - quadLeftBottom.y + 0.7f;

                shard.sizeMultiplier = sizeMultiplier;

                this.shards[shardIndex++] = shard;

                // Shards stay hidden until CrackShield or explode shows them.
                shardRenderer.enabled = false;
            }
        }
    }
}
