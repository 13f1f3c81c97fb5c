using UnityEngine;

/// <summary>
/// Plays the avatar's animator states for its moves and faces its sprite. The animator plays the
/// character chosen in World Select. It sits on the avatar's "Background" child, which holds the
/// sprite and the animator.
/// </summary>
public class PlayerSpriteAnimationController : MonoBehaviour {

	private const string kIdle = "Idle";
	private const string kJump = "Jump";
	private const string kJumpSlow = "JumpSlow";
	private const string kSlide = "Slide";
	private const string kObliqueSlide = "ObliqueSlide";
	private const string kRun = "Run";
	private const string kDeath = "Death";

	// A jump takes off upright for this many ticks before the body may spin.
	private const int takeOffTicks = 6;
	// From an oblique slide the avatar is already on the wall, so the slide starts past its impact.
	private const float slideWithoutImpact = 0.5f;

	[HideInInspector]
	public bool canRotate;

	private Animator animator;
	private SpriteRenderer spriteRenderer;
	private string currentAnimation;
	private int jumpTicks;

	public void IdleEnter() {
		setup();
		spriteRenderer.enabled = true;
		play(kIdle, 0f);
	}

	public void JumpEnter() {
		startJump();
	}

	public void JumpChangeDirection(int direction) {
		ChangeDirection(direction);
		startJump();
	}

	public void JumpTick() {
		jumpTicks++;
		canRotate = jumpTicks >= takeOffTicks;
	}

	public void JumpSlow() {
		if (currentAnimation != kJumpSlow) {
			play(kJumpSlow, 0f);
		}
	}

	public void SlideEnter(int direction, bool fromObliqueSlide) {
		ChangeDirection(direction);
		play(kSlide, fromObliqueSlide ? slideWithoutImpact : 0f);
	}

	// The animator loops the slides by itself. The avatar calls these ticks after a possible change
	// to another state, so they must not play anything.
	public void SlideTick() {
	}

	public void ObliqueSlideTick() {
	}

	public void ObliqueSlideEnter(int direction) {
		ChangeDirection(direction);
		play(kObliqueSlide, 0f);
	}

	public void ChangeDirection(int direction) {
		setup();
		// 0 (no side known yet) keeps the current facing.
		if (direction != 0) {
			spriteRenderer.flipX = direction < 0;
		}
	}

	public void RunEnter() {
		play(kRun, 0f);
	}

	public void die() {
		play(kDeath, 0f);
	}

	public void HideCharacter() {
		setup();
		spriteRenderer.enabled = false;
	}

	public void FreezeCurrentAnimation() {
		setup();
		animator.enabled = false;
	}

	public void ResumeCurrentAnimation() {
		setup();
		animator.enabled = true;
	}

	void startJump() {
		jumpTicks = 0;
		canRotate = false;
		play(kJump, 0f);
	}

	void play(string state, float normalizedTime) {
		setup();
		currentAnimation = state;
		animator.Play(state, 0, normalizedTime);
	}

	/// <summary>
	/// Runs at the first call rather than in Awake: the avatar adds this component in its Start and
	/// calls it right away, and the art may be built under the avatar after this component.
	/// </summary>
	void setup() {
		if (animator != null) {
			return;
		}
		spriteRenderer = GetComponent<SpriteRenderer>();
		animator = GetComponent<Animator>();
		CharacterPersistenceHelper characters = CharacterPersistenceHelper.instance;
		if (characters != null) {
			CharacterInfo character = characters.getCharacterWithId(PlayerPrefsHelper.AvatarId);
			if (character != null && character.CharacterAvatarAnimation != null) {
				animator.runtimeAnimatorController = character.CharacterAvatarAnimation;
			}
		}
	}
}
