using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests {
	/// <summary>
	/// From World Select into a level of the menu's worlds, as its level button calls it.
	/// </summary>
	static void toLevel(int world, int level) {
		Play.ToWorldSelect();
		Play.Do("call WorldSelect_OnLevelClick " + world + " " + level, "wait 3");
	}

	/// <summary>
	/// Gives the first match by name, or null when there is none; position then throws
	/// NullReferenceException.
	/// </summary>
	static GameObject find(string name) {
		return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
	}

	static Vector3 position(string name) {
		return find(name).transform.position;
	}

	[Fact]
	public void ALevelButtonLoadsTheLevelBesideTheMenuUnderSpikesAndRevealsItAfterASecond() {
		Play.ToWorldSelect();
		// Timeline after the click: the mask shows at 0.3 s and both scenes are loaded at 0.8 s.
		// The far clip plane is still 0 at 1.3 s and above 0 by 2.3 s.
		Play.Do("click Level 1-1", "wait 0.3");
		Assert.True(find("TransitionMask").activeSelf);
		Play.Do("wait 0.5");
		Assert.True(Play.Loaded("Level1") && Play.Loaded("Menu"));
		Assert.False(Play.Loaded("Level1Hard"));
		Camera camera = Play.Avatar.transform.parent.GetComponentInChildren<Camera>();
		Assert.Equal(0, camera.farClipPlane);
		Play.Do("wait 0.5");
		Assert.Equal(0, camera.farClipPlane);
		Play.Do("wait 1");
		Assert.True(camera.farClipPlane > 0);
		Assert.Equal(UIStates.Play, Play.UI.publicCurrentState);
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(position("AvatarPosition"), Play.Avatar.transform.position);
		SoundController sound = Grid.Instance.SoundController;
		// The music must be the start clip of the first world's level music.
		Assert.Contains(sound.GetComponents<AudioSource>(), s => s.isPlaying && s.clip == sound.WorldsMusic[0].LevelMusicStart);
	}

	[Fact]
	public void ATapJumpsThenTheAvatarBumpsRunsFallsSlidesAndTurns() {
		Play.Start("PlayMoves");
		Play.Do("wait 1.5", "tap");
		AvatarController avatar = Play.Avatar;
		var states = new List<AvatarStates>();
		float top = 0;
		bool turned = false;
		// 130 steps of 0.02 s follow the tap, 2.6 s in all. The peak is taken over the first 20
		// steps and must lie in [5, 5.15]. By step 21 (0.42 s) the avatar is already below 4.5.
		for (int frame = 0; frame < 130; frame++) {
			Play.Do("wait 0.02");
			if (frame < 20) {
				top = Mathf.Max(top, avatar.transform.position.y);
			}
			if (frame == 20) {
				Assert.True(avatar.transform.position.y < 4.5f);
			}
			turned |= avatar.publicCurrentState == AvatarStates.Running && avatar.GetComponent<TouchPickerUper>().currentDirection == -1;
			// Only changes are recorded, so the list holds the distinct phases in order.
			if (states.LastOrDefault() != avatar.publicCurrentState) {
				states.Add(avatar.publicCurrentState);
			}
		}
		Assert.InRange(top, 5f, 5.15f);
		Assert.Equal(new[] { AvatarStates.Jumping, AvatarStates.Running, AvatarStates.ObliqueSliding, AvatarStates.Sliding,
			AvatarStates.Jumping, AvatarStates.ObliqueSliding, AvatarStates.Running }, states);
		Assert.True(turned);
		// 2.4 to 2.6 s against the 2.6 s of steps after the tap, so the 1.5 s before the tap must
		// not count.
		Assert.InRange(avatar.currentLevelPlayTime, 2.4f, 2.6f);
	}

	[Fact]
	public void RunningThroughPickupsTakesCoinKeyShieldsCheckpointAndEmptiesTheCoinBox() {
		toLevel(1, 0);
		// Taken before the run, so the box is still at hand once it has been deactivated.
		SpriteRenderer box = find("CoinBox").GetComponent<SpriteRenderer>();
		Play.Do("tap", "wait 2.4");
		Assert.False(Play.UI.TouchDetechButton.gameObject.activeSelf || Play.UI.ShieldButton.gameObject.activeSelf);
		Assert.Equal(3, Play.Prefs.TotalCurrency);
		Assert.False(find("Coin").GetComponent<Collider2D>().enabled);
		Assert.Equal(LevelConsumable.Collected, Play.Level(1, 0).key);
		Assert.Equal(1, Play.Prefs.TotalShields);
		Assert.Equal(2, Play.Avatar.shieldStrength);
		Assert.Equal(1, Play.Avatar.CheckpointIndex);
		Assert.Equal(position("Checkpoint"), Play.Avatar.lastCheckpointPosition);
		Assert.True(find("CheckpointFlag").activeSelf);
		// An alpha between 0.3 and 0.7 means the box is mid-fade 2.4 s after the tap; 5 s later it
		// must be inactive.
		Assert.InRange(box.color.a, 0.3f, 0.7f);
		Play.Do("wait 5");
		Assert.False(box.gameObject.activeSelf);
	}

	[Fact]
	public void AHazardKillsAndTheAvatarWaitsAtTheCheckpointWithTheRetryScreen() {
		toLevel(1, 2);
		// Fetched before the death, because the spike then falls and loses its collider.
		Rigidbody2D spike = find("Spikes").GetComponent<Rigidbody2D>();
		ParticleSystem explosion = Play.Avatar.deathExplosion;
		Assert.False(explosion.isPlaying);
		Play.Do("tap", "wait 2.2", "click PauseButton", "click ResumeButton");
		Assert.Equal(AvatarStates.Death, Play.Avatar.publicCurrentState);
		Assert.Equal(1, Play.Avatar.NumberOfDeaths);
		Assert.True(explosion.isPlaying);
		SpriteRenderer wall = find("Wall").GetComponent<SpriteRenderer>();
		// While dead, the wall draws with the grayscale material. 1.5 s later it must be off that
		// material again.
		Assert.Same(Object.FindObjectOfType<SplatterManager>().grayscaleMaterial, wall.sharedMaterial);
		Play.Do("wait 0.7");
		// 0.7 s after the death check, the spike is dynamic, without a collider and below y 0.
		Assert.True(!spike.isKinematic && !spike.GetComponent<Collider2D>().enabled && spike.position.y < 0);
		Play.Do("wait 0.8");
		Assert.Empty(Engine.Errors);
		Assert.NotSame(Object.FindObjectOfType<SplatterManager>().grayscaleMaterial, wall.sharedMaterial);
		Assert.Equal(UIStates.Retry, Play.UI.publicCurrentState);
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(position("Checkpoint"), Play.Avatar.transform.position);
		Play.Do("click UseAdButton", "wait 0.5");
		Assert.Equal(15, Play.Prefs.TotalCurrency);
		// A retry, unlike a continue, starts over: index 0 and back at StartElement.
		Play.Do("click RetryButton", "wait 1");
		Assert.Equal(UIStates.Play, Play.UI.publicCurrentState);
		Assert.Equal(0, Play.Avatar.CheckpointIndex);
		Assert.Equal(position("StartElement"), Play.Avatar.transform.position);
	}

	[Fact]
	public void ABoughtShieldTakesAHazardHitBouncesTheAvatarAndBlowsTheHazardUp() {
		toLevel(1, 1);
		Collider2D hazard = find("Spikes").GetComponent<Collider2D>();
		// A shield costs 2 coins: with 1 the button stays hidden, and with 2 it shows and buying
		// brings the balance to 0.
		Play.Prefs.TotalCurrency = 1;
		Play.Do("click PauseButton", "click ResumeButton");
		Assert.False(Play.UI.ShieldButton.gameObject.activeSelf);
		Play.Prefs.TotalCurrency = 2;
		Play.Do("click PauseButton", "click ResumeButton", "click ShieldCoinButton");
		Assert.Equal(0, Play.Prefs.TotalCurrency);
		Assert.Equal(2, Play.Avatar.shieldStrength);
		// The hit within 1.6 s takes one of the 2 strength, turns the avatar back (direction -1, x
		// below 6.5) and disables the hazard. Over the next 4 s nothing more is lost.
		Play.Do("tap", "wait 1.6");
		Assert.Equal(1, Play.Avatar.shieldStrength);
		Assert.Equal(-1, Play.Avatar.GetComponent<TouchPickerUper>().currentDirection);
		Assert.True(Play.Avatar.transform.position.x < 6.5f);
		Assert.False(hazard.enabled);
		Play.Do("wait 4");
		Assert.Equal(1, Play.Avatar.shieldStrength);
		Assert.Equal(0, Play.Avatar.NumberOfDeaths);
	}

	[Fact]
	public void TheExitEndsTheLevelAndNextUnlocksAndLoadsTheFollowingLevel() {
		Play.ToWorldSelect();
		Play.Do("click Level 1-1", "wait 3", "tap", "wait 3");
		Assert.Equal(AvatarStates.Finish, Play.Avatar.publicCurrentState);
		Play.Do("wait 7");
		Assert.Equal(UIStates.Finish, Play.UI.publicCurrentState);
		Assert.Equal("60", find("CurrentScore").GetComponent<Text>().text);
		Assert.Equal("60", find("TotalScore").GetComponent<Text>().text);
		// Next marks (0, 0) finished, unlocks (0, 1) and swaps Level1 for Level2.
		Play.Do("click NextButton", "wait 3");
		Assert.True(Play.Level(0, 0).isFinished);
		Assert.True(Play.Level(0, 1).IsUnlocked);
		Assert.True(Play.Loaded("Level2"));
		Assert.False(Play.Loaded("Level1"));
		Assert.Equal(UIStates.Play, Play.UI.publicCurrentState);
	}

	[Fact]
	public void NextBeforeALockedLevelGoesToWorldSelect() {
		Play.ToWorldSelect();
		// (2, 3) is unlocked by hand while (2, 4) after it stays locked, so Next falls back to
		// World Select without loading Bonus5.
		Play.Level(2, 3).IsUnlocked = true;
		Play.Do("call WorldSelect_OnLevelClick 2 3", "wait 3", "tap", "wait 10", "click NextButton", "wait 3");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.False(Play.Loaded("Bonus5"));
		Assert.Equal(0, Play.Level(2, 4).bestScore);
	}

	[Fact]
	public void PauseFreezesTheLevelAndBackToMenuLeavesIt() {
		Play.ToWorldSelect();
		Play.Do("click Level 1-1", "wait 3", "tap", "wait 0.5", "click PauseButton");
		// Position and play time are captured at the pause and must not change over 1 s with
		// timeScale 0.
		Vector3 paused = Play.Avatar.transform.position;
		float time = Play.Avatar.currentLevelPlayTime;
		Play.Do("wait 1");
		Assert.Equal(UIStates.Pause, Play.UI.publicCurrentState);
		Assert.True(find("PauseView").activeSelf);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(paused, Play.Avatar.transform.position);
		Assert.Equal(time, Play.Avatar.currentLevelPlayTime);
		Play.Do("click ResumeButton", "wait 0.2");
		Assert.Equal(AvatarStates.Jumping, Play.Avatar.publicCurrentState);
		Assert.NotEqual(paused, Play.Avatar.transform.position);
		Play.Do("click PauseButton", "click PauseMenuButton", "wait 2");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.False(Play.Loaded("Level1"));
		Play.Do("click Level 1-1", "wait 3", "tap", "wait 0.5");
		Assert.Equal(AvatarStates.Jumping, Play.Avatar.publicCurrentState);
	}

	[Fact]
	public void AFinishOnHardScoresInFullAndOnlyAnImprovementAddsToTheTotal() {
		Play.ToWorldSelect();
		// The finish sets the best to 120 and raises the total from 60 to 120. The later finish
		// scores 60, below that best, so neither the best nor the total changes.
		Assert.Equal(60, Play.Prefs.TotalScore);
		Play.Do("call Settings_OnEasyClick", "click Level 1-1", "wait 3");
		Assert.True(Play.Loaded("Level1Hard"));
		Play.Do("tap", "wait 10");
		Assert.Equal(120, Play.Level(0, 0).bestScore);
		Assert.Equal(120, Play.Prefs.TotalScore);
		Assert.Equal("120", find("TotalScore").GetComponent<Text>().text);
		Play.Do("click FinishMenuButton", "wait 2", "call Settings_OnHardClick", "click Level 1-1", "wait 3", "tap", "wait 10");
		Assert.Equal(UIStates.Finish, Play.UI.publicCurrentState);
		Assert.Equal("60", find("CurrentScore").GetComponent<Text>().text);
		Assert.Equal(120, Play.Level(0, 0).bestScore);
		Assert.Equal(120, Play.Prefs.TotalScore);
	}

	[Fact]
	public void AContinueCostsItsCoinsAndIsOffWhenTheBalanceFallsShort() {
		toLevel(1, 2);
		Play.Do("tap", "wait 3.6");
		Assert.Equal(UIStates.Retry, Play.UI.publicCurrentState);
		Assert.Equal(5, Play.Prefs.TotalCurrency);
		// A continue costs 3 coins, so 5 become 2. With 2 left the button is later disabled and a
		// click changes nothing.
		Play.Do("click UseCoinButton", "wait 1");
		Assert.Equal(2, Play.Prefs.TotalCurrency);
		Assert.Equal(UIStates.Play, Play.UI.publicCurrentState);
		SoundController sound = Grid.Instance.SoundController;
		Assert.DoesNotContain(sound.GetComponents<AudioSource>(), s => s.isPlaying && s.clip == sound.MenuMusic);
		// The continue resumes at the checkpoint, and the menu music must not be playing.
		Assert.Equal(position("Checkpoint"), Play.Avatar.transform.position);
		Play.Do("tap", "wait 4");
		Assert.Equal(UIStates.Retry, Play.UI.publicCurrentState);
		Assert.False(find("UseCoinButton").GetComponent<Button>().interactable);
		Play.Do("click UseCoinButton", "wait 0.5");
		Assert.Equal(2, Play.Prefs.TotalCurrency);
		Play.Do("click RetryMenuButton", "wait 2");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.False(Play.Loaded("Level6"));
	}
}
