/*
 * Drives the player avatar as a state machine: Start caches components and picks Idle or Inactive,
 * then the StateKitLite base runs the methods named after AvatarStates values with _Enter, _Tick
 * and _Exit suffixes. Touch input arrives through TouchPickerUper.switchDirection, which Idle,
 * Sliding, ObliqueSliding and Running turn into Jumping, and Jumping_Tick consumes it in
 * doJumpSwitchDirection. Each moving state sets the rigidbody velocity directly and asks
 * getWallTypeIfColliding what it is touching; that overlap test also kills the avatar on hazard
 * contact and updates currentlyFreeSide, which later steps use to pick directions. Deaths and
 * shield hits route through die and useShield, checkpoints and pickups come from trigger
 * callbacks, and Finish hands control back to the UI or level loader.
 */
using DG.Tweening;
using Prime31.StateKitLite;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AvatarController : StateKitLite<AvatarStates>
{
    /// <summary>
    /// Seconds Death_Tick waits after Death_Enter before returning the avatar to Idle.
    /// </summary>
    public static float DeathAnimationTime = 1.3f;
    [HideInInspector]
    public float lastTouchTime;

    [HideInInspector]
    public int wallLayerMask;

    [HideInInspector]
    public int NumberOfDeaths;

    public bool isInSecretLevel;

    public Grid GridPrefab;

    public StartElementController startElementController;

    public ShieldMotionController shieldMotionController;
    [HideInInspector]
    public float currentLevelPlayTime;

    private TouchPickerUper touchPickerUper;

    private SoundController soundController;

	/// <summary>
	/// Becomes true on the first jump switch; until then Jumping_Tick only animates and skips wall
	/// checks and movement.
	/// </summary>
	private bool started;

	private bool didCallFinish;

	private Collider2D playerCollider;

	private GameObject rotatingBackground;

	/// <summary>
	/// Static, so every avatar shares the ShakerManager found in Start; calls are guarded because
	/// the "ScreenShake" object may be absent.
	/// </summary>
	private static ShakerManager screenShake;

	private SplatterManager splatterManager;

	private PlayerSpriteAnimationController animationController;

	private SuperSpriteTrail trail;

	private TrailRenderer playerTrail;

	private GameUIController gameUIController;

	private LevelLoadingManager levelLoadingManager;

	private Rigidbody2D cachedRigidbody;

	private Transform cachedTransform;

	private Transform cachedRotatingBackgroundTransform;

	/// <summary>
	/// Layers hit by the circle casts: all except Avatar, Rope and Water, so the avatar never
	/// detects itself.
	/// </summary>
	private int sphereCastMask;

	/// <summary>
	/// True while StartFromPortalWithAnimation owns the transform, so Idle and Pause do not snap
	/// the avatar to the start element.
	/// </summary>
	private bool startingFromPortal;

	public Vector3 startPosition;

	public Vector3 lastCheckpointPosition;
	public bool useCheckpoints;

	/// <summary>
	/// State restored by ResumeFromPause.
	/// </summary>
	private AvatarStates stateBeforePause;

	/// <summary>
	/// Position at the previous jump or death tick; the difference from the current position gives
	/// the splatter direction in die.
	/// </summary>
	private Vector3 lastTransformPosition = Vector3.zero;

	/// <summary>
	/// Ticks since Jumping was entered; Jumping_Tick ignores walls while it is below 3.
	/// </summary>
	private float pointInJump;

	private float jumpingFrames;

	/// <summary>
	/// Per-tick displacement of a jump in world units; doJumpingMotion divides it by fixedDeltaTime
	/// to get a velocity and decays it toward zero.
	/// </summary>
	private float xAddition;

	private float yAddition;

	/// <summary>
	/// While true the background keeps spinning and the jump trail stays off; it is cleared on each
	/// jump switch and set again on entering Jumping or bumping a ceiling.
	/// </summary>
	private bool didHitHead;

	/// <summary>
	/// Ticks since the last jump switch; the trail is shown only for the first five.
	/// </summary>
	private float trailFrames;

	private float currentSlidingSpeed;

	private float currentObliqueSlidingSpeed;

	private const float minJumpingFrames = 1f;

	private Collider2D lastHorizontal;

    private Collider2D lastOblique;

	private Collider2D lastVertical;

    private Collider2D lastCeiling;

	/// <summary>
	/// One tick of grace before Running gives up the floor and falls.
	/// </summary>
	private float runningFramesWithNoCollider;

	public ParticleSystem deathExplosion;

	public ParticleSystem shieldParticle;

	private float deathEnterTimeStamp;

	private float deathGravity;

	public float gravity = 0.1f;

	public float xJumpSpeed = 1f;

	public float yJumpSpeed = 1f;

	public bool GodMode;

	[HideInInspector]
	public int shieldStrength;

	[Range(0.05f, 10f)]
	public float slidingSpeed = 0.3f;

	[Range(0.05f, 3f)]
	public float obliqueSlidingSpeed = 1.5f;

	[Range(0.05f, 10f)]
	public float runningSpeed = 5.8f;

	/// <summary>
	/// Starts very large so the first hazard contact is never inside the shield's ignore window.
	/// </summary>
	private float timeSinceShieldCollision = 60000f;

	/// <summary>
	/// Seconds after a shield hit during which hazards do not cost another shield point and walls
	/// do not stop a jump.
	/// </summary>
	private float ignoreCollisionDuration = 0.4f;

	private float finishEnterTimeStamp;

	public int CheckpointIndex;

	/// <summary>
	/// +1 when the wall or floor touched last lies to the avatar's left (free space to the right),
	/// -1 when it lies to the right; set in typeOfContactPoint.
	/// </summary>
	private int currentlyFreeSide;

	public float jumpRotationSpeed = 800f;

	public float wallDetectionRadius = 0.9f;

	/// <summary>
	/// Radius of the CircleCollider2D, compared with hazard contact distances to tell a real touch
	/// from one inside the larger probe radius.
	/// </summary>
	private float colliderRadious;

	private Vector2 collisionPoint;

	private List<RespawnableObject> respownableObjects;

	/// <summary>
	/// Allows one ad attempt in showAd; re-armed on death and RestartFromBeginning.
	/// </summary>
	private bool canTryToShowAd = true;

	/// <summary>
	/// Extra velocity added by addExplosionForceAtPoint and decayed every time it is applied.
	/// </summary>
	private Vector3 explosionForce = Vector3.zero;

	private void Start()
	{
		// The motion code counts ticks (jump frames, trail frames), so its speed is tied to the
		// tick rate.
		Application.targetFrameRate = 60;
		cachedRigidbody = GetComponent<Rigidbody2D>();
		cachedTransform = GetComponent<Transform>();
		wallLayerMask = 1 << LayerMask.NameToLayer("Wall");
		touchPickerUper = gameObject.GetComponent<TouchPickerUper>();
		playerCollider = gameObject.GetComponent<CircleCollider2D>();
		animationController = gameObject.GetComponent<PlayerSpriteAnimationController>();
		rotatingBackground = gameObject.transform.Find("Background").gameObject;
		cachedRotatingBackgroundTransform = rotatingBackground.transform;
		gameUIController = Grid.Instance.GameUIController;
		levelLoadingManager = Grid.Instance.LevelLoadingManager;
		trail = rotatingBackground.GetComponent<SuperSpriteTrail>();
		playerTrail = rotatingBackground.GetComponent<TrailRenderer>();
		if(playerTrail != null) {
			playerTrail.enabled = false;
		}
		cachedRigidbody.freezeRotation = true;
		soundController = Grid.Instance.SoundController;
		startPosition = transform.position;
		GameObject screenShakeObject = GameObject.Find("ScreenShake");
		if (screenShakeObject)
		{
			screenShake = screenShakeObject.GetComponent<ShakerManager>();
		}
		splatterManager = UnityEngine.Object.FindObjectOfType<SplatterManager>();
		shieldMotionController.SetAvatarTransform(transform);
		if (!animationController)
		{
			animationController = rotatingBackground.gameObject.AddComponent<PlayerSpriteAnimationController>();
		}
		// Scales the inspector values once, so changing gravity or jump speeds in the inspector is
		// relative to these factors. With the defaults gravity becomes 0.1 * 0.78 = 0.078 and each
		// jump speed 0.774.
		gravity *= 0.78f;
		xJumpSpeed *= 0.774f;
		yJumpSpeed *= 0.774f;
		currentSlidingSpeed = slidingSpeed;
		currentObliqueSlidingSpeed = obliqueSlidingSpeed;
		sphereCastMask = ~(1 << LayerMask.NameToLayer("Avatar"));
		sphereCastMask &= ~(1 << LayerMask.NameToLayer("Rope"));
		sphereCastMask &= ~(1 << LayerMask.NameToLayer("Water"));
		colliderRadious = GetComponent<CircleCollider2D>().radius;

		// Without a game UI controller the avatar is live at once; with one it stays Inactive
		// until StartPlayingLevel moves it to Idle.
		if (Grid.Instance.GameUIController == null)
		{
			initialState = AvatarStates.Idle;
		}
		else
		{
			initialState = AvatarStates.Inactive;
		}
		GlobalVars.AvatarController = this;
		currentLevelPlayTime = 0;
		AnalyticsController analyticsController = Grid.Instance.AnalyticsController;
		if(analyticsController != null) {
			analyticsController.StartLevel();
		}
	}

	/// <summary>
	/// Plays the arrival from a portal: the avatar starts 0.4 units higher, scaled to 0.1, with its
	/// background turned 1000 degrees, and after a 0.7 s delay all three animate back over 0.5 s.
	/// Input and the sprite trail are off until the callback at the end of the sequence, about 1.2
	/// s in, so the player cannot jump mid-animation. Setting Idle here makes Idle_Tick and
	/// Pause_Tick leave the transform to the tween because startingFromPortal is true.
	/// </summary>
	public void StartFromPortalWithAnimation(Vector3 portalPosition, bool usePosition = false) {
		canTryToShowAd = false;
		currentState = AvatarStates.Idle;
		startingFromPortal = true;
		trail.enabled = false;
		touchPickerUper.enabled = false;
		if (usePosition) {
			cachedTransform.position = portalPosition;
		}
		// Holds the local position before the 0.4 offset so the tween can return to it.
		Vector3 oldWorldPosition = cachedTransform.localPosition;
		cachedTransform.localPosition = cachedTransform.localPosition + new Vector3(0, 0.4f, 0);
		cachedTransform.localScale = Vector3.one * 0.1f;
		cachedRotatingBackgroundTransform.localRotation = Quaternion.Euler(0, 0, 1000);
		float bounceAnimationDuration = 0.5f;
		float finishAnimationDelay = 0.7f;
		Sequence mySequence = DOTween.Sequence();
		mySequence.AppendInterval(finishAnimationDelay);
		mySequence.Insert(finishAnimationDelay, cachedTransform.DOLocalMove(oldWorldPosition, bounceAnimationDuration, false).SetEase(Ease.InCubic));
		mySequence.Insert(finishAnimationDelay, cachedTransform.DOScale(Vector3.one, bounceAnimationDuration).SetEase(Ease.InOutBack));
		mySequence.Insert(finishAnimationDelay, cachedRotatingBackgroundTransform.DOBlendableLocalRotateBy(new Vector3(0, 0, -1000), bounceAnimationDuration, RotateMode.WorldAxisAdd).SetEase(Ease.InCubic));
		mySequence.AppendCallback(() => { 
			touchPickerUper.enabled = true;
			trail.enabled = true;
		});
	}

	/// <summary>
	/// Re-enables touch input and restores normal sprite materials first, because the early return
	/// below for a resume from Pause must still leave input working. On a real entry it resets
	/// motion, respawns registered objects and places the start element either at the last
	/// checkpoint or the level start; only the start-position branch attempts an ad. Input is
	/// ignored for 0.5 s so the tap that caused the transition cannot start a jump at once.
	/// </summary>
	private void Idle_Enter()
	{
		touchPickerUper.ResetStartDirection();
		touchPickerUper.switchDirection = false;
		touchPickerUper.enabled = true;
		splatterManager.ChangeAllSpriteMatsToNormal();
		if(previousState == AvatarStates.Pause) {
			return;
		}
		if (gameUIController != null) {
			gameUIController.AvatarControllerChangedStateToIdle();
		}
		animationController.IdleEnter();
		resetPositionRotationInertia();
		cachedRigidbody.freezeRotation = false;
		if (useCheckpoints)
		{
			// The retry screen is shown only after the player has jumped at least once, and only
			// if ads were not removed.
			if (gameUIController != null && !Grid.Instance.PlayerPrefsHelper.PurchasedRemoveAds && started) {
				gameUIController.changeStateToRetry();
			}
			startElementController.MoveToCheckpointPosition(new Vector2(lastCheckpointPosition.x, lastCheckpointPosition.y));
		}
		else
		{
			startElementController.MoveToStartPosition();
			showAd();
			
		}
		trail.isActive = false;
		updateRespawnableObjects();
		touchPickerUper.IgnoreForTime(0.5f);
    }

	/// <summary>
	/// Waits for a tap, but only while the UI is in Play or there is no UI, then hands the jump to
	/// Jumping_Tick via switchDirection which is still set. Until then the avatar copies the start
	/// element's transform every tick unless a portal animation is moving it.
	/// </summary>
	private void Idle_Tick()
	{
		if(gameUIController == null || (gameUIController != null && gameUIController.publicCurrentState == UIStates.Play)) {
			if (touchPickerUper.switchDirection) {
				currentState = AvatarStates.Jumping;
				return;
			}
		}
		if (!startingFromPortal) {
			cachedTransform.position = startElementController.avatarTransform.position;
			cachedTransform.rotation = startElementController.avatarTransform.rotation;
		}
		if(shieldStrength > 0) {
			shieldMotionController.UpdatePositionForIdle(touchPickerUper.currentDirection);
		}
	}

	/// <summary>
	/// Skipped when entering Pause so pausing from Idle does not start the level music or the start
	/// element.
	/// </summary>
	private void Idle_Exit()
	{
		if(currentState == AvatarStates.Pause) {
			return;
		}
		if (!startingFromPortal) {
			startElementController.StartElementBegin();
		}
		soundController.PlayLevelLoopMusic();
		cachedTransform.rotation = Quaternion.identity;
		cachedRigidbody.freezeRotation = true;
		startingFromPortal = false;
	}

	/// <summary>
	/// Clears all velocity and the leftover explosion force and puts the avatar at the start
	/// element, or at the position saved in Start when that element has no avatar transform.
	/// </summary>
	private void resetPositionRotationInertia()
	{
		cachedRigidbody.velocity = Vector2.zero;
		cachedRigidbody.angularVelocity = 0f;
		cachedRotatingBackgroundTransform.rotation = Quaternion.identity;
		if (startElementController.avatarTransform != null)
		{
			cachedTransform.position = startElementController.avatarTransform.position;
		}
		else
		{
			cachedTransform.position = new Vector3(startPosition.x, startPosition.y, startPosition.z);
		}
		explosionForce = Vector3.zero;
	}

	public void StartPlayingLevel()
	{
		currentState = AvatarStates.Idle;
		showAd();
	}

	public void ResumeFromCheckpoint()
	{
		touchPickerUper.switchDirection = false;
	}

	/// <summary>
	/// Passing through Inactive makes Idle the new state with Inactive as its previous state, so
	/// Idle_Enter does not take its Pause return and showAd is not blocked by a previous Idle.
	/// Clearing the checkpoint flag first makes Idle_Enter move to the level start.
	/// </summary>
	public void RestartFromBeginning()
	{
		currentState = AvatarStates.Inactive;
		useCheckpoints = false;
		CheckpointIndex = 0;
		canTryToShowAd = true;
		currentState = AvatarStates.Idle;
        // Re-shows a shield the player still holds after the restart.
        if(shieldStrength > 0) {
            StartHoldingShield(shieldStrength);
        }
	}

	private void Pause_Enter()
	{
		freeze();
	}

	/// <summary>
	/// While paused from Idle the avatar keeps following the start element, as Idle_Tick does.
	/// </summary>
	private void Pause_Tick()
	{
		if (previousState == AvatarStates.Idle && !startingFromPortal)
		{
			transform.position = startElementController.avatarTransform.position;
			transform.rotation = startElementController.avatarTransform.rotation;
		}
	}

	private void Pause_Exit()
	{
		unfreeze();
	}

	/// <summary>
	/// Remembers the running state so ResumeFromPause can return to it; calling this twice in a row
	/// would store Pause itself.
	/// </summary>
	public void ChangeStateToPause()
	{
		stateBeforePause = currentState;
		currentState = AvatarStates.Pause;
	}

	public void ResumeFromPause()
	{
		if (currentState == AvatarStates.Pause)
		{
			currentState = stateBeforePause;
		}
	}

	/// <summary>
	/// Stops the game with Time.timeScale 0 and makes the body kinematic. detectTouch is called
	/// after clearing switchDirection, presumably so the touch handler reads the current input
	/// state before being disabled.
	/// </summary>
	private void freeze()
	{
		touchPickerUper.switchDirection = false;
		touchPickerUper.enabled = false;
		touchPickerUper.detectTouch();
		Time.timeScale = 0f;
		cachedRigidbody.isKinematic = true;
		cachedRigidbody.freezeRotation = false;
		cachedRigidbody.velocity = Vector3.zero;
		cachedRigidbody.angularVelocity = 0f;
		animationController.FreezeCurrentAnimation();
	}

	/// <summary>
	/// Undoes freeze and restores timeScale 1 last, after the body and input are back.
	/// </summary>
	private void unfreeze()
	{
		cachedRigidbody.isKinematic = false;
		cachedRigidbody.freezeRotation = true;
		transform.rotation = Quaternion.identity;
		animationController.ResumeCurrentAnimation();
		touchPickerUper.enabled = true;
		Time.timeScale = 1f;
	}

	private void Inactive_Enter()
	{
	}

	private void Inactive_Tick()
	{
	}

	private void Inactive_Exit()
	{
	}

	/// <summary>
	/// Coming back from Pause keeps the jump's xAddition and yAddition so the arc continues; any
	/// other entry starts with no momentum and falls until a switch.
	/// </summary>
	private void Jumping_Enter()
	{
		jumpingFrames = 0f;
		if (previousState != AvatarStates.Pause)
		{
			xAddition = yAddition = 0f;
		}
		animationController.JumpChangeDirection(currentlyFreeSide);
		animationController.JumpEnter();
		didHitHead = true;
		if(playerTrail != null) {
			playerTrail.enabled = true;
			playerTrail.Clear();
		}
	}

	/// <summary>
	/// Each tick reads touch input, applies a direction switch, checks walls, then either continues
	/// the arc or lands. Wall detection can call die, which is why the state is rechecked right
	/// after it.
	/// </summary>
	private void Jumping_Tick()
	{
		jumpingFrames += 1f;
		trailFrames += 1f;
		touchPickerUper.detectTouch();
		if (touchPickerUper.switchDirection)
		{
			doJumpSwitchDirection();
		}
		else
		{
			animationController.JumpTick();
		}
		if(!started) {
			return;
		}
		WallType typeOfWall = getWallTypeIfColliding(wallDetectionRadius);
		if(currentState == AvatarStates.Death) {
			return;
		}
		// A ceiling bump halves the sideways displacement and keeps 20% of the upward one, then
		// the arc continues.
		if (HasFlag(typeOfWall, WallType.Ceiling))
		{
			xAddition *= 0.5f;
			yAddition *= 0.2f;
			if(screenShake) {
				screenShake.ShakeHeadBump();
			}
			soundController.HitCeiling();
			didHitHead = true;
			if(playerTrail != null) {
				playerTrail.Clear();
			}
		}
		float fixedDeltaTime = Time.fixedDeltaTime;
		updateLevelTimer(fixedDeltaTime);
		// During the first three ticks walls are ignored so the wall the avatar jumped off is not
		// taken as a new landing.
		if (typeOfWall == WallType.None || jumpingFrames < 3f || HasFlag(typeOfWall, WallType.Ceiling))
		{
			doJumpingMotion();
		}
		else if (currentState == AvatarStates.Jumping && timeSinceShieldCollision > ignoreCollisionDuration)
		{
			trail.isActive = false;
			// The checks run in this order and each overwrites the last, so with several flags
			// Horizontal wins over Oblique, which wins over Vertical: a corner reporting Vertical
			// and Horizontal lands in Running.
			if (HasFlag(typeOfWall, WallType.Vertical))
			{
				currentState = AvatarStates.Sliding;
			}
			if (HasFlag(typeOfWall, WallType.Oblique))
			{
				currentState = AvatarStates.ObliqueSliding;
			}
			if (HasFlag(typeOfWall, WallType.Horizontal))
			{
				currentState = AvatarStates.Running;
			}
		}
	}

	/// <summary>
	/// Starts a new jump in touchPickerUper.currentDirection. With default speeds xAddition becomes
	/// 0.774 * 0.01 * direction = ±0.00774 and yAddition 0.00774 units per tick. In a secret level,
	/// a blocker within 1.2 units straight above flips the direction after the first tick of a
	/// jump.
	/// </summary>
	private void doJumpSwitchDirection()
	{
		if(isInSecretLevel) {
			RaycastHit2D hit = Physics2D.Raycast(cachedTransform.position, Vector3.up, 1.2f, sphereCastMask);
			if(hit.collider != null && jumpingFrames > 1) {
				touchPickerUper.currentDirection = -touchPickerUper.currentDirection;
			}
		}
		touchPickerUper.switchDirection = false;
		cachedRigidbody.velocity = Vector3.zero;
		lastTouchTime = Time.time;
		started = true;
		xAddition = xJumpSpeed * 0.01f * touchPickerUper.currentDirection;
		yAddition = yJumpSpeed * 0.01f;
		soundController.Jump();
		animationController.JumpChangeDirection(touchPickerUper.currentDirection);
		didHitHead = false;
		trailFrames = 0f;
	}

	/// <summary>
	/// Each call moves xAddition and yAddition a fraction fixedDeltaTime of the way to zero, then
	/// turns them into a velocity and subtracts gravity. For a fixedDeltaTime of 0.02, xAddition
	/// 0.00774 becomes 0.0075852 and gives an x velocity of about 0.379. The background spins by
	/// -xAddition * jumpRotationSpeed * 2 degrees per call, and JumpSlow fires once the sideways
	/// displacement drops below 0.05.
	/// </summary>
	private void doJumpingMotion()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		xAddition = Mathf.Lerp(xAddition, 0f, fixedDeltaTime);
		yAddition = Mathf.Lerp(yAddition, 0f, fixedDeltaTime);
		Vector2 velocity = new Vector2(xAddition / fixedDeltaTime, yAddition / fixedDeltaTime - gravity);
		velocity = addExlosionForceToVector(velocity);
		cachedRigidbody.velocity = velocity;
		if(shieldStrength > 0) {
			shieldMotionController.UpdatePositionForJumping(touchPickerUper.currentDirection);
		}
		lastTransformPosition = cachedTransform.position;
		if (animationController.canRotate || didHitHead)
		{
			cachedRotatingBackgroundTransform.Rotate(new Vector3(0f, 0f, -xAddition * jumpRotationSpeed * 2f));
			soundController.JumpRotateStart();
			if (Mathf.Abs(xAddition) < 0.05f)
			{
				animationController.JumpSlow();
				soundController.JumpRotateStop(Mathf.Abs(xAddition));
			}
		}
		else
		{
			cachedRotatingBackgroundTransform.rotation = Quaternion.identity;
		}
		if (trailFrames < 5f && !didHitHead)
		{
			trail.isActive = true;
		}
		else
		{
			trail.isActive = false;
		}
	}

	private void Jumping_Exit()
	{
		trail.isActive = false;
		if(playerTrail != null) {
			playerTrail.enabled = false;
		}
	}

	/// <summary>
	/// Decays the stored explosion force by a factor of 15 * fixedDeltaTime per call and adds what
	/// remains; at 0.02 that keeps 70% each call.
	/// </summary>
	private Vector2 addExlosionForceToVector(Vector2 force)
	{
		explosionForce = Vector3.Lerp(explosionForce, Vector3.zero, 15f * Time.fixedDeltaTime);
		return force + new Vector2(explosionForce.x, explosionForce.y);
	}

	public void addExplosionForceAtPoint(Vector3 force, Vector2 point)
	{
		explosionForce += force;
	}

	/// <summary>
	/// Starting a slide from an oblique slope is passed on so the animation can blend from it.
	/// </summary>
	private void Sliding_Enter()
	{
		cachedRigidbody.velocity = Vector3.zero;
		cachedRotatingBackgroundTransform.rotation = Quaternion.identity;
		animationController.SlideEnter(-currentlyFreeSide, previousState == AvatarStates.ObliqueSliding);
		soundController.SlideStart();
		soundController.HitWall();
	}

	/// <summary>
	/// Slides straight down at gravity * currentSlidingSpeed; with defaults 0.078 * 0.3 = 0.0234.
	/// </summary>
	private void doSlidingMotion()
	{
		Vector2 force = new Vector2(0f, -gravity * currentSlidingSpeed);
		updateLevelTimer(Time.deltaTime);
		force = addExlosionForceToVector(force);
		cachedRigidbody.velocity = force;
		if(shieldStrength > 0) {
			shieldMotionController.UpdatePositionForSliding(currentlyFreeSide);
		}
	}

	/// <summary>
	/// Faces input away from the wall so a tap jumps off it. If only a ceiling or nothing is
	/// touched, a probe 10% larger decides between falling into Jumping and keeping on sliding,
	/// which stops the avatar dropping off a wall over a tiny gap. A tap always wins, because it is
	/// checked after every other transition.
	/// </summary>
	private void Sliding_Tick()
	{
		WallType typeOfWall = getWallTypeIfColliding(wallDetectionRadius);
		if(currentState != AvatarStates.Sliding) {
			return;
		}
		touchPickerUper.currentDirection = currentlyFreeSide;
		if (HasFlag(typeOfWall, WallType.Vertical) && !HasFlag(typeOfWall, WallType.Horizontal))
		{
			doSlidingMotion();
		}
		else if (typeOfWall == WallType.None || typeOfWall == WallType.Ceiling)
		{
			typeOfWall = getWallTypeIfColliding(wallDetectionRadius * 1.1f);
			if(typeOfWall == WallType.None) {
				touchPickerUper.currentDirection = -currentlyFreeSide;
				currentState = AvatarStates.Jumping;
			}
			else {
				doSlidingMotion();
			}
		}
		else if (HasFlag(typeOfWall, WallType.Horizontal))
		{   
			currentState = AvatarStates.Running;
		}
		else if (HasFlag(typeOfWall, WallType.Oblique))
		{
			currentState = AvatarStates.ObliqueSliding;
		}
		if (touchPickerUper.switchDirection)
		{
			currentState = AvatarStates.Jumping;
		}
		animationController.SlideTick();
	}

	private void Sliding_Exit()
	{
		soundController.SlideStop();
	}

	/// <summary>
	/// Tilts the background 45 degrees toward the free side to match the slope.
	/// </summary>
	private void ObliqueSliding_Enter()
	{
		cachedRotatingBackgroundTransform.rotation = Quaternion.Euler(0f, 0f, 45 * currentlyFreeSide);
		animationController.ObliqueSlideEnter(-currentlyFreeSide);
		cachedRigidbody.velocity = Vector3.zero;
		cachedRigidbody.angularVelocity = 0f;
		soundController.ObliqueSlideStart();
		soundController.HitWall();
	}

	/// <summary>
	/// Moves along the slope: horizontally currentlyFreeSide * speed / 3 and down gravity * speed.
	/// With defaults that is 0.5 sideways and 0.078 * 1.5 = 0.117 down.
	/// </summary>
	private void doObliqueSlidingMotion()
	{
		updateLevelTimer(Time.deltaTime);
		Vector2 force = new Vector2(currentlyFreeSide * currentObliqueSlidingSpeed / 3f, -gravity * currentObliqueSlidingSpeed);
		force = addExlosionForceToVector(force);
		cachedRigidbody.velocity = force;
		if(shieldStrength > 0) {
			shieldMotionController.UpdatePositionForObliqueSliding(currentlyFreeSide);
		}
	}

	private void ObliqueSliding_Tick()
	{
		WallType typeOfWall = getWallTypeIfColliding(wallDetectionRadius);
		if(currentState != AvatarStates.ObliqueSliding) {
			return;
		}
		// Any of these flags alongside Oblique means the slope is no longer the only contact, so
		// the wider probe below decides the next state.
		WallType badWalls = WallType.Ceiling | WallType.Horizontal | WallType.Vertical;
		if (HasFlag(typeOfWall, WallType.Oblique) && (typeOfWall & (badWalls)) == 0)
		{
			doObliqueSlidingMotion();
		}
		else
		{
			typeOfWall = getWallTypeIfColliding(wallDetectionRadius * 1.1f);
			if (typeOfWall == WallType.None)
			{
				currentState = AvatarStates.Jumping;
			}
			else if (HasFlag(typeOfWall, WallType.Horizontal))
			{
				currentState = AvatarStates.Running;
			}
			else if (HasFlag(typeOfWall, WallType.Oblique))
			{
				doObliqueSlidingMotion();
			}
			else if (HasFlag(typeOfWall, WallType.Vertical))
			{
				currentState = AvatarStates.Sliding;
			}
		}
		touchPickerUper.currentDirection = currentlyFreeSide;
		if (touchPickerUper.switchDirection)
		{
			currentState = AvatarStates.Jumping;
		}
        Debug.DrawRay(cachedTransform.position, lastTransformPosition - cachedTransform.position, Color.green, 1000f);
		animationController.ObliqueSlideTick();
	}

	private void ObliqueSliding_Exit()
	{
		soundController.ObliqueSlideStop();
	}

	/// <summary>
	/// Nudges the avatar 0.05 units down toward the floor it just landed on.
	/// </summary>
	private void Running_Enter()
	{
		cachedRotatingBackgroundTransform.rotation = Quaternion.identity;
		animationController.ChangeDirection(touchPickerUper.currentDirection);
		animationController.RunEnter();
		soundController.RunStart();
		runningFramesWithNoCollider = 0f;
		cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y - 0.05f, cachedTransform.position.z);
	}

	/// <summary>
	/// On a floor the avatar runs at runningSpeed in its current direction and turns around when it
	/// also touches a wall or slope that is not flagged as the one it last touched. Off the floor,
	/// a wider probe sends it to Sliding or ObliqueSliding; with nothing at all it waits one tick
	/// and then falls into Jumping.
	/// </summary>
	private void Running_Tick()
	{
		WallType typeOfWall = getWallTypeIfColliding(wallDetectionRadius);
		if(currentState != AvatarStates.Running) {
			return;
		}
		if (HasFlag(typeOfWall, WallType.Horizontal))
		{
			// lastVertical is only recorded while Sliding, so a wall the avatar just slid down
			// does not turn it around when it lands beside it.
			if(HasFlag(typeOfWall, WallType.Vertical) && !HasFlag(typeOfWall, WallType.IsLastVertical)) {
				touchPickerUper.currentDirection = -touchPickerUper.currentDirection;
				animationController.ChangeDirection(touchPickerUper.currentDirection);
				soundController.HitWall();
			}
			else if (HasFlag(typeOfWall, WallType.Oblique) && !HasFlag(typeOfWall, WallType.IsLastOblique)) {
				touchPickerUper.currentDirection = -touchPickerUper.currentDirection;
				animationController.ChangeDirection(touchPickerUper.currentDirection);
				soundController.HitWall();
			}
			// With defaults this is 5.8 * direction sideways and -0.078 downward, which keeps the
			// body pressed to the floor.
			Vector2 force = new Vector2(runningSpeed * touchPickerUper.currentDirection, -gravity);
			force = addExlosionForceToVector(force);
			cachedRigidbody.velocity = force;
			runningFramesWithNoCollider = 0f;
			updateLevelTimer(Time.deltaTime);
			if(shieldStrength > 0) {
				shieldMotionController.UpdatePositionForRunning(touchPickerUper.currentDirection);
			}
		}
		else
		{
			typeOfWall = getWallTypeIfColliding(wallDetectionRadius * 1.1f);
			if (HasFlag(typeOfWall, WallType.Vertical))
			{
				currentState = AvatarStates.Sliding;
				runningFramesWithNoCollider = 0f;
			}
			else if (HasFlag(typeOfWall, WallType.Oblique))
			{
				currentState = AvatarStates.ObliqueSliding;
				runningFramesWithNoCollider = 0f;
			}
			else if (typeOfWall == WallType.None)
			{
				if (runningFramesWithNoCollider > 0f)
				{
					currentState = AvatarStates.Jumping;
				}
				else
				{
					runningFramesWithNoCollider += 1f;
				}
			}
		}
		if (touchPickerUper.switchDirection)
		{
			currentState = AvatarStates.Jumping;
		}
		Debug.DrawRay(cachedTransform.position, lastTransformPosition - cachedTransform.position, Color.green, 1000f);
	}

	private void Running_Exit()
	{
		soundController.RunStop();
	}

	/// <summary>
	/// A Pause in between skips the setup so resuming does not count a second death or replay the
	/// effects. Without a UI controller the death immediately asks the level loading manager to
	/// resume the level before the secret level.
	/// </summary>
	private void Death_Enter()
	{
		if(previousState == AvatarStates.Pause) {
			return;
		}
        // Death_Tick returns to Idle once Time.time passes this, 1.3 s later by default.
        deathEnterTimeStamp = Time.time + DeathAnimationTime;
		NumberOfDeaths++;
		deathExplosion.Play();
		deathGravity = 0f;
		// Disabling the collider stops further hazard and exit collisions during the animation;
		// Death_Exit turns it back on.
		playerCollider.enabled = false;
		soundController.PlayDeath();
		animationController.die();
		touchPickerUper.enabled = false;
        if(gameUIController) {
            gameUIController.OnPlayerDied();
        }
        else {
            levelLoadingManager.ResumeLevelBeforeSecretLevel(true);
        }
	}

	/// <summary>
	/// Lets the knock-back set in die fade while a growing death gravity pulls the avatar down,
	/// then ends the death once the timer has passed.
	/// </summary>
	private void Death_Tick()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		xAddition = Mathf.Lerp(xAddition, 0f, fixedDeltaTime);
		yAddition = Mathf.Lerp(yAddition, 0f, fixedDeltaTime);
		deathGravity = Mathf.Lerp(deathGravity, gravity * 0.05f, fixedDeltaTime);
		cachedRigidbody.velocity = new Vector2(xAddition / fixedDeltaTime, yAddition / fixedDeltaTime - deathGravity / fixedDeltaTime);
		cachedRotatingBackgroundTransform.Rotate(new Vector3(0f, 0f, -xAddition * jumpRotationSpeed));
		lastTransformPosition = cachedTransform.position;
        if (deathEnterTimeStamp < Time.time) {
		    deathExplosion.Stop(true);
		    currentState = AvatarStates.Idle;
		}
    }

	private void Death_Exit()
	{
		rotatingBackground.GetComponent<Renderer>().enabled = true;
		playerCollider.enabled = true;
		xAddition = yAddition = 0f;
		cachedRigidbody.velocity = Vector3.zero;
		cachedRigidbody.angularVelocity = 0f;
	}

	/// <summary>
	/// Public entry point for deaths with no hazard object; it still goes through the shield check.
	/// </summary>
	public void die()
	{
		die(null, Vector3.zero, WallType.None);
	}

	/// <summary>
	/// A shield, god mode or a hit inside the ignore window is spent on a bounce instead of a
	/// death, and the hazard is told where it was hit using the direction from the contact point to
	/// the avatar.
	/// </summary>
	private void die(GameObject hazardSpriteGO, Vector3 collisionPosition, WallType wallType)
	{
		if(GodMode || shieldStrength > 0 || timeSinceShieldCollision < ignoreCollisionDuration) {
			useShield(collisionPosition, wallType);
			Vector2 hitNormal = new Vector2(cachedTransform.position.x, cachedTransform.position.y) - new Vector2(collisionPosition.x, collisionPosition.y);
			hitNormal = hitNormal.normalized;
			HazardBehavior hazardBehavior = hazardSpriteGO != null ? hazardSpriteGO.GetComponent<HazardBehavior>() : null;
			if (hazardBehavior != null)
			{
				hazardBehavior.WasHit(hitNormal, collisionPosition);
			}
		}
		else {
			die(hazardSpriteGO, collisionPosition);
		}
	}
	/// <summary>
	/// Ignored while already dead or finishing, so repeated contacts in one tick count once. A
	/// hazard object gets a splatter along the last movement and knocks the avatar back along the
	/// contact normal at 0.4% of the jump speeds.
	/// </summary>
	private void die(GameObject hazardSpriteGO, Vector3 collisionPosition)
	{
		if(currentState == AvatarStates.Death || currentState == AvatarStates.Finish) {
			return;
		}
		if (hazardSpriteGO)
		{
			splatterManager.splatterGO(hazardSpriteGO, collisionPosition, cachedTransform.position - lastTransformPosition);
			Vector2 hitNormal = new Vector2(cachedTransform.position.x, cachedTransform.position.y) - new Vector2(collisionPosition.x, collisionPosition.y);
			hitNormal = hitNormal.normalized;
			xAddition = hitNormal.x * xJumpSpeed * 0.004f;
			yAddition = yJumpSpeed * 0.004f;
			HazardBehavior hazardBehavior = hazardSpriteGO.GetComponent<HazardBehavior>();
			if (hazardBehavior != null)
			{
				hazardBehavior.WasHit(hitNormal, collisionPosition);
			}
		}
		splatterManager.ChangeAllSpriteMatsToGrayscale();
		currentState = AvatarStates.Death;
		canTryToShowAd = true;
		if(screenShake) {
			screenShake.ShakeDeath();
		}
	}

	/// <summary>
	/// Outside the ignore window each hit costs one point: from 2 the shield cracks, from 1 it
	/// breaks, and the window restarts. A hit inside the first 0.1 s while jumping only continues
	/// the arc. Otherwise the avatar is turned toward the free side, unless a side-wall hit finds
	/// nothing within 1 unit diagonally in its current direction, and a new jump is forced
	/// immediately.
	/// </summary>
	private void useShield(Vector3 collisionPosition, WallType wallType)
	{
		if(timeSinceShieldCollision > ignoreCollisionDuration) {
			shieldStrength--;
			if(shieldStrength > 0) {
				shieldMotionController.CrackShield(collisionPosition);
			} else {
				shieldMotionController.BreakShield(collisionPosition);
			}
			timeSinceShieldCollision = 0f;
			touchPickerUper.IgnoreForTime(0.14f);
		}
		else if(currentState == AvatarStates.Jumping && timeSinceShieldCollision < 0.1f) {
			doJumpingMotion();
			return;
		}
		if(screenShake) {
			screenShake.ShakeShield();
		}
		soundController.HitShield();
		if (currentState == AvatarStates.Jumping) {
			if(HasFlag(wallType, WallType.Ceiling)) {
				xAddition *= 0.5f;
				yAddition *= 0.2f;
				doJumpingMotion();
				return;
			}
		}
		if (HasFlag(wallType, WallType.Oblique) || HasFlag(wallType, WallType.Vertical)) {
			RaycastHit2D hit = Physics2D.CircleCast(cachedTransform.position, 0.1f, Vector2.one * touchPickerUper.currentDirection, 1f, sphereCastMask);
			if (hit.collider != null) {
				touchPickerUper.currentDirection = currentlyFreeSide;
			}
		}
		else {
			touchPickerUper.currentDirection = currentlyFreeSide;
		}
		// Editor-only debug drawing of the chosen direction and the hit position.
		Debug.DrawRay(cachedTransform.position, new Vector3(1f, 0f, 0f) * touchPickerUper.currentDirection, Color.magenta, 100000f);
		drawPlusAtPoint(cachedTransform.position, Color.red);
		currentState = AvatarStates.Jumping;
		doJumpSwitchDirection();
		doJumpingMotion();
	}

	private void Finish_Enter()
	{
		if(previousState == AvatarStates.Pause) {
			return;
		}
		AnalyticsController analyticsController = Grid.Instance.AnalyticsController;
		if(analyticsController != null) {
			analyticsController.FinishLevel();
		}
		finishEnterTimeStamp = Time.time;
		cachedRigidbody.velocity = Vector3.zero;
		animationController.HideCharacter();
		shieldMotionController.HideShield();
		soundController.PlayLevelEndFinishOneShot();
	}

	/// <summary>
	/// Waits 2 seconds of scaled time after Finish_Enter, then reports the finish once;
	/// didCallFinish stops repeats until Finish_Exit.
	/// </summary>
	private void Finish_Tick()
	{
		if ((finishEnterTimeStamp + 2f) < Time.time && !didCallFinish)
		{
			didCallFinish = true;
			if(gameUIController != null) {
				gameUIController.changeStateToFinish();
			}
			else {
				Grid.Instance.LevelLoadingManager.ReloadLevel();
			}
			
		}
	}

	private void Finish_Exit()
	{
		didCallFinish = false;
	}

	private void OnCollisionEnter2D(Collision2D coll)
	{
		doCollisionCheck(coll);
	}

	private void OnCollisionStay2D(Collision2D coll)
	{
		doCollisionCheck(coll);
	}

	/// <summary>
	/// For hazards the contact itself does not kill; getWallTypeIfColliding with the small 0.09
	/// radius finds the contact and calls die when it lies on the collider's edge.
	/// </summary>
	private void doCollisionCheck(Collision2D coll)
	{
		Collider2D otherCollider = coll.collider;
		// Only states ordered before Death in AvatarStates react to hazards and the exit. The check
		// relies on that enum order.
		if(currentState < AvatarStates.Death) {
			if (otherCollider.CompareTag("Hazard"))
			{
				getWallTypeIfColliding(0.09f);
			} else if(otherCollider.CompareTag("Exit")) {
				currentState = AvatarStates.Finish;
			}
		}
	}

	/// <summary>
	/// Checks run in order and only the first matching tag is handled.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D collider)
	{
		if(collider.CompareTag("Checkpoint")) {
			saveCheckpoint(collider.transform);
		}
		else if(collider.CompareTag("Coin")) {
			pickupCoin(collider);
		}
		else if(collider.CompareTag("Key")) {
			pickupKey(collider);
		}
		else if(collider.CompareTag("Shield")) {
			pickupShield(collider);
		}
		else if (collider.CompareTag("SecretLevel"))
		{
			pickupPortal(collider);
		}
	}

	/// <summary>
	/// Bit flags that getWallTypeIfColliding ORs together, one contact type per hit plus the IsLast
	/// markers for colliders seen before.
	/// </summary>
	private enum WallType
	{
		None = 0,
		Ceiling = 1,
		Oblique = 2,
		Horizontal = 4,
		Vertical = 8,
		IsLastVertical = 0x10,
		IsLastOblique = 0x20,
		IsLastCeiling = 0x40,
	}

	/// <summary>
	/// A circle cast with zero direction and distance works as an overlap test around the avatar.
	/// Each hit adds the flag from typeOfContactPoint, and a hazard kills when its contact point is
	/// within 0.03 of the collider radius. With the default radius 0.9 this reports walls well
	/// before the collider touches them.
	/// </summary>
	private WallType getWallTypeIfColliding(float radius = 0.09f)
	{
		RaycastHit2D[] hits = Physics2D.CircleCastAll(cachedTransform.position, radius, Vector2.zero, 0f, sphereCastMask);
		WallType wallType = WallType.None;
		for (int i = 0; i < hits.Length; i++)
		{
			RaycastHit2D rc = hits[i];
			wallType = SetFlag(wallType, typeOfContactPoint(rc));
			drawPlusAtPoint(rc.point, Color.red);
			if (rc.collider.CompareTag("Hazard"))
			{
				float contactDistance = Vector2.Distance(rc.point, cachedTransform.position);
				if (Mathf.Abs(colliderRadious - contactDistance) < 0.03f)
				{
					// The flags collected so far are passed on, so useShield knows what kind of
					// surface the hazard hit was on.
					die(rc.collider.gameObject, rc.point, wallType);
				}
			}
		}
		// Forgetting lastVertical once no wall is touched lets the same wall turn the avatar
		// around in Running later.
		if(!HasFlag(wallType, WallType.Vertical)) {
			lastVertical = null;
		}
		return wallType;
	}

	/// <summary>
	/// Classifies one contact by the angle between straight down and the direction to the contact:
	/// up to 20 degrees Horizontal (floor), above 20 Oblique, above 68 Vertical, above 120 Ceiling.
	/// A contact directly beside the avatar is at 90 degrees and so Vertical. Later tests replace
	/// the earlier result, so an IsLastOblique marker is dropped once the angle passes 68.
	/// </summary>
	private WallType typeOfContactPoint(RaycastHit2D hit)
	{
		WallType result = WallType.Horizontal;
		float xOffset = cachedTransform.position.x - hit.point.x;
		// Contacts almost straight above or below the center leave the free side unchanged.
		if (Mathf.Abs(xOffset) > 0.05f)
		{
			currentlyFreeSide = (int)Mathf.Sign(xOffset);
		}
		float angle = Vector2.Angle(Vector2.down, hit.point - new Vector2(cachedTransform.position.x, cachedTransform.position.y));
		if (angle > 20f)
		{
			result = WallType.Oblique;
            if(lastOblique == hit.collider) {
                result |= WallType.IsLastOblique;
            }
            else {
                lastOblique = hit.collider;
            }
		}
		if (angle > 68f)
		{
			result = WallType.Vertical;
            if(lastVertical == hit.collider) {
                result |= WallType.IsLastVertical;
            }
            else if(currentState == AvatarStates.Sliding) {
                lastVertical = hit.collider;
            }
		}
		if (angle > 120f)
		{
			result = WallType.Ceiling;
		}
		return result;
	}

	private void drawPlusAtPoint(Vector3 point, Color col)
	{
		Debug.DrawLine(point + new Vector3(-0.5f, 0f, 0f), point + new Vector3(0.5f, 0f, 0f), col, 60f);
		Debug.DrawLine(point + new Vector3(0f, -0.5f, 0f), point + new Vector3(0f, 0.5f, 0f), col, 60f);
	}

	/// <summary>
	/// The index grows only when the new checkpoint is more than 1 unit above the stored one: from
	/// y 5, a checkpoint at y 6.5 counts, one at y 5.8 does not, though its position is stored
	/// either way.
	/// </summary>
	private void saveCheckpoint(Transform checkpointTr)
	{
		if (checkpointTr.position.y > lastCheckpointPosition.y + 1f)
		{
			CheckpointIndex++;
		}
		lastCheckpointPosition = checkpointTr.position;
		useCheckpoints = true;
	}

	/// <summary>
	/// With a checkpoint the respawn height is 2.7 below it, for example 10 gives 7.3.
	/// </summary>
	public float PlayerRespawnHeight() {
		if(useCheckpoints) {
			return lastCheckpointPosition.y - 2.7f;
		}
		else {
			return startPosition.y;
		}
	}

	/// <summary>
	/// A zero vector leaves the stored checkpoint in place; either way the start element is moved
	/// to the stored checkpoint and no ad is tried.
	/// </summary>
	public void ResumeAfterSecretLevelWithCheckpoint(Vector3 checkpointPosition) {
		canTryToShowAd = false;
		if(checkpointPosition != Vector3.zero) {
			lastCheckpointPosition = checkpointPosition;
			useCheckpoints = true;
		}
		startElementController.MoveToCheckpointPosition(new Vector2(lastCheckpointPosition.x, lastCheckpointPosition.y));
	}

	public void EnableCheckpointAtPosition(Vector3 checkpointPosition) {
		if(checkpointPosition != Vector3.zero) {
			lastCheckpointPosition = checkpointPosition;
			useCheckpoints = true;
		}
	}

	private void pickupCoin(Collider2D coinCollider)
	{
		coinCollider.GetComponent<CoinController>().Consume();
		if(gameUIController != null) {
			gameUIController.IncreaseCurrency(1);
		}
	}

	private void pickupKey(Collider2D keyCollider)
	{
		keyCollider.GetComponent<KeyBehavior>().Consume();
	}

	/// <summary>
	/// A shield that enables on pickup is worn at once with strength 2; otherwise it is only added
	/// to the UI's shield count.
	/// </summary>
	private void pickupShield(Collider2D collider)
	{
		ShieldPickUpHelper shieldPickUpHelper = collider.gameObject.GetComponent<ShieldPickUpHelper>();
		soundController.PickupShield();
		shieldPickUpHelper.Consume();
		if(shieldPickUpHelper.EnableOnPickUp) {
			shieldStrength = 2;
			shieldMotionController.ShowShield(cachedTransform);
		}
		else if(gameUIController != null) {
			gameUIController.IncreaseShield(1);
		}
	}

	/// <summary>
	/// A portal that passes CheckPortal pauses the avatar, pulls it into the portal for 0.5 s and
	/// then hands the checkpoint, shield and level info to the level loader. The delayed call
	/// ignores time scale, so it fires even though Pause has set timeScale to 0.
	/// </summary>
	private void pickupPortal(Collider2D collider)
	{
		if(currentState == AvatarStates.Death) {
			return;
		}
		SecretLevelPortal portal = collider.gameObject.GetComponent<SecretLevelPortal>();
		if (portal.CheckPortal())
		{
			float duration = 0.5f;
			portal.UsePortal(false);
			currentState = AvatarStates.Pause;
			transform.DOMove(portal.transform.position, duration, false).SetEase(Ease.InCubic);
			transform.DOScale(Vector3.one * 0.1f, duration).SetEase(Ease.InOutBack);
			cachedRotatingBackgroundTransform.DOBlendableLocalRotateBy(new Vector3(0, 0, -touchPickerUper.currentDirection * 3000), duration, RotateMode.WorldAxisAdd).SetEase(Ease.InOutBack);
			DOVirtual.DelayedCall(duration, () => { 
            levelLoadingManager.AvatarPickedUpPortal(lastCheckpointPosition, collider.transform.position - new Vector3(0, 0.3f, 0), shieldStrength, portal.LevelInfo, useCheckpoints); }, true);
		}
	}

	/// <summary>
	/// Only moving ticks call this, so idle, paused and dead time add neither to the play time nor
	/// to the shield ignore window.
	/// </summary>
	private void updateLevelTimer(float time)
	{
		currentLevelPlayTime += time;
		timeSinceShieldCollision += time;
	}

	/// <summary>
	/// At most one ad attempt per arming of canTryToShowAd: the flag is cleared before the UI is
	/// asked, even if no ad is shown. Nothing is tried straight after Idle or inside a secret
	/// level.
	/// </summary>
	private bool showAd()
	{
		if(previousState == AvatarStates.Idle ||  !canTryToShowAd || levelLoadingManager.isPlayinSecretLevel) {
			return false;
		}
		canTryToShowAd = false;
		if(gameUIController != null) {
			return gameUIController.TryToShowAdd();
		}
		else {
			return false;
		}
	}

	public void ConfigureForShowingAd() {
		touchPickerUper.enabled = false;
	}

	public void ConfigureAfterShowingAd() {
		touchPickerUper.enabled = true;
	}

	/// <summary>
	/// Clears any pending switch so showing the shield does not trigger a jump. A strength of 1
	/// starts the shield already cracked.
	/// </summary>
	public void StartHoldingShield(int shieldHits = 2)
	{
		touchPickerUper.switchDirection = false;
		touchPickerUper.detectTouch();
		shieldStrength = shieldHits;
		soundController.PickupShield();
		shieldMotionController.ShowShield(transform);
		if(shieldHits == 1) {
			shieldMotionController.CrackShield(Vector3.zero, false);
		}
	}

	/// <summary>
	/// The list is created on first use and holds each object once; Idle_Enter respawns every
	/// non-null entry.
	/// </summary>
	public void AddRespawnableObject(RespawnableObject objectToAdd) {
		if(respownableObjects == null) {
			respownableObjects = new List<RespawnableObject>();
		}
		if (!respownableObjects.Contains(objectToAdd))
		{
			respownableObjects.Add(objectToAdd);
		}
	}

	public void RemoveRespawnableObject(RespawnableObject objectToRemove) {
		if(respownableObjects.Contains(objectToRemove)) {
			respownableObjects.Remove(objectToRemove);
		}
	}

	private void updateRespawnableObjects() {
		if(respownableObjects == null) {
			return;
		}
		for (int i = 0; i < respownableObjects.Count; ++i) {
			if(respownableObjects[i] != null) {
				respownableObjects[i].Respawn();
			}
		}
	}

	private static WallType SetFlag(WallType a, WallType b)
	{
		return a | b;
	}

	private static WallType UnsetFlag(WallType a, WallType b)
	{
		return a & (~b);
	}

	/// <summary>
	/// True only when every bit of b is set in a, so passing a combination requires all of its
	/// flags.
	/// </summary>
	private bool HasFlag(WallType a, WallType b)
	{
		return (a & b) == b;
	}

	private static WallType ToogleFlag(WallType a, WallType b)
	{
		return a ^ b;
	}
}
