using System;
using UnityEngine;
using Xunit;

public class AvatarTests {
	/// <summary>
	/// Read afresh on every use, so it always goes through Play.Avatar rather than holding one
	/// instance.
	/// </summary>
	static AvatarController avatar { get { return Play.Avatar; } }
	static int direction { get { return avatar.GetComponent<TouchPickerUper>().currentDirection; } }

	/// <summary>
	/// Starts a level scene on its own and makes the first jump.
	/// </summary>
	static void start(string scene) {
		Play.Start(scene);
		Play.Do("wait 1.5", "tap");
	}

	/// <summary>
	/// Plays frame by frame until the condition holds (at most the given seconds).
	/// </summary>
	static void until(Func<bool> condition, float seconds = 5) {
		// Steps of 0.02 s, 50 per second, so the default 5 s allows 250. The final assert checks
		// once more, so running out of time fails the test.
		for (int frame = 0; frame < seconds * 50 && !condition(); frame++) {
			Play.Do("wait 0.02");
		}
		Assert.True(condition());
	}

	[Fact]
	public void AWallHoldsTheAvatarSlidingSlowlyAFloorBelowMakesItRunAndATapJumpsAwayFromTheWall() {
		start("AvatarWalls");
		until(() => avatar.publicCurrentState == AvatarStates.Sliding);
		// The fall over 0.2 s must be 0.3 to 0.6 units, a slide of 1.5 to 3 units per second.
		float y = avatar.transform.position.y;
		Play.Do("wait 0.2");
		Assert.InRange(y - avatar.transform.position.y, 0.3f, 0.6f);
		Assert.Equal(-1, direction);
		until(() => avatar.publicCurrentState != AvatarStates.Sliding);
		Assert.Equal(AvatarStates.Running, avatar.publicCurrentState);
		Assert.Equal(-1, direction);
		until(() => avatar.publicCurrentState == AvatarStates.Running && direction == 1);
		Play.Do("tap");
		until(() => avatar.publicCurrentState == AvatarStates.Sliding, 1);
		Play.Do("wait 0.1");
		Assert.Equal(-1, direction);
		// Facing -1 on the wall, the tap must send the avatar leftward, away from it.
		Play.Do("tap", "wait 0.1");
		Assert.Equal(AvatarStates.Jumping, avatar.publicCurrentState);
		Assert.True(avatar.GetComponent<Rigidbody2D>().velocity.x < 0);
	}

	[Fact]
	public void AHazardMetHeadOnKillsAtEveryDistanceAndAnExitMetHeadOnFinishes() {
		start("AvatarSpikes");
		// Spikes stand at x 5, 8 and 12, and each death must come within the unit before one. The
		// wait also stops on a turn, so a missed spike fails the next assert instead of timing
		// out.
		foreach (int spike in new[] { 5, 8, 12 }) {
			until(() => avatar.publicCurrentState == AvatarStates.Death || direction == -1);
			Assert.Equal(AvatarStates.Death, avatar.publicCurrentState);
			Assert.InRange(avatar.transform.position.x, spike - 1, spike);
			until(() => avatar.publicCurrentState == AvatarStates.Idle);
			// Once the avatar is idle again, a pause and a tap restart the run toward the next
			// spike.
			Play.Do("wait 0.5", "tap");
		}
		until(() => avatar.publicCurrentState == AvatarStates.Finish || direction == -1);
		Assert.Equal(AvatarStates.Finish, avatar.publicCurrentState);
	}

	[Fact]
	public void AHazardCostsAShieldHitWhileOneIsWornAndKillsWithout() {
		start("AvatarShield");
		until(() => avatar.shieldStrength == 2);
		until(() => avatar.transform.position.x > 6.5f);
		Assert.Equal(4, avatar.shieldMotionController.GetComponentsInChildren<MeshRenderer>().Length);
		until(() => avatar.shieldStrength == 0);
		Assert.Equal(AvatarStates.Jumping, avatar.publicCurrentState);
		Assert.Equal(1, direction);
		Assert.Equal(0, avatar.NumberOfDeaths);
		until(() => avatar.publicCurrentState == AvatarStates.Death);
		Assert.Equal(1, avatar.NumberOfDeaths);
		until(() => avatar.publicCurrentState == AvatarStates.Idle);
		Play.Do("wait 0.1");
		Assert.Equal(new Vector3(3, 1, 0), avatar.transform.position);
	}

	[Fact]
	public void TheAvatarCannotDieRightAfterAShieldHitEvenWithTheShieldBroken() {
		start("AvatarShield");
		until(() => avatar.shieldStrength == 2);
		until(() => avatar.shieldStrength == 0);
		// The hit leaves a grace period: a death 0.3 s after the shield breaks is ignored, and one
		// 0.9 s after is not.
		Play.Do("wait 0.3");
		avatar.die();
		Assert.NotEqual(AvatarStates.Death, avatar.publicCurrentState);
		Play.Do("wait 0.6");
		avatar.die();
		Assert.Equal(AvatarStates.Death, avatar.publicCurrentState);
	}

	[Fact]
	public void SlidingOntoASpikeAtAWallsFootKillsOnce() {
		start("AvatarSpikeWall");
		until(() => avatar.publicCurrentState == AvatarStates.Sliding);
		until(() => avatar.publicCurrentState == AvatarStates.Death);
		// A further second on the spike must not count a second death.
		Play.Do("wait 1");
		Assert.Equal(AvatarStates.Death, avatar.publicCurrentState);
		Assert.Equal(1, avatar.NumberOfDeaths);
	}

	[Fact]
	public void TheCheckpointIndexRisesOnlyForACheckpointMoreThanOneUnitAboveTheLast() {
		start("AvatarCheckpoints");
		until(() => avatar.useCheckpoints);
		Assert.Equal(1, avatar.CheckpointIndex);
		until(() => avatar.lastCheckpointPosition.y == 3);
		until(() => avatar.lastCheckpointPosition.y == 1);
		// The checkpoint at y 1 lies below the last one at y 3, so the index stays at 1.
		Assert.Equal(1, avatar.CheckpointIndex);
		until(() => avatar.publicCurrentState == AvatarStates.Running && direction == 1 && avatar.transform.position.x > 6.2f);
		Play.Do("tap");
		// The jump reaches y 3 again within 1 s. That is two units above the last checkpoint at y
		// 1, so the index rises to 2.
		until(() => avatar.lastCheckpointPosition.y == 3, 1);
		Assert.Equal(2, avatar.CheckpointIndex);
	}
}
