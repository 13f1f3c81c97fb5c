/*
 * Plays portal levels that load a secret scene and later lead back, and checks what carries
 * across. That covers shield strength, taken pickups, the checkpoint, the ad play count and the
 * level time. IntoSecretLevel is the shared setup, and its takeShield flag decides whether the
 * second tap happens. Shown reads a pickup's SpriteRenderer, since these tests treat a hidden
 * sprite as a taken pickup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SecretLevelTests {
	static bool Shown(string name) { return GameObject.Find(name).GetComponent<SpriteRenderer>().enabled; }
	/// <summary>
	/// Portal level: the first jump takes the coin, a second tap takes the worn shield, then the checkpoint,
	/// a stocked shield and the portal.
	/// </summary>
	static void IntoSecretLevel(bool takeShield) {
		Play.Start("Portal");
		Play.Do("wait 0.5", "tap", "wait 0.3");
		if (takeShield) {
			Play.Do("tap");
		}
		Play.Do("wait 3");
		// Secret1 replaces Portal rather than loading beside it.
		Assert.True(Play.Loaded("Secret1"));
		Assert.False(Play.Loaded("Portal"));
		Play.Do("wait 1", "tap", "wait 1");
	}

	[Fact]
	public void APortalCarriesTheShieldIntoAScrollingSecretLevelAndItsPortalLeadsBack() {
		IntoSecretLevel(true);
		Assert.Equal(2, Play.Avatar.shieldStrength);
		Assert.True(Play.Avatar.isInSecretLevel);
		float cameraX = GameObject.FindWithTag("MainCamera").transform.position.x;
		Play.Do("wait 0.5");
		Assert.True(GameObject.FindWithTag("MainCamera").transform.position.x > cameraX + 0.5f);
		// The secret level's portal returns to Portal at x 9 with the pickups still hidden and the
		// secret portal gone. The checkpoint at (6, 1) is in use.
		Play.Do("wait 2.5");
		Assert.True(Play.Loaded("Portal"));
		Assert.False(Play.Avatar.isInSecretLevel);
		Assert.Equal(9, Play.Avatar.transform.position.x, 1);
		Assert.False(Shown("Coin"));
		// Array.Find picks the ShieldPickUpHelper without EnableOnPickUp, and its sprite must stay
		// hidden.
		Assert.False(System.Array.Find(Object.FindObjectsOfType<ShieldPickUpHelper>(), s => !s.EnableOnPickUp).GetComponent<SpriteRenderer>().enabled);
		Assert.Null(GameObject.Find("SecretPortal"));
		Assert.True(Play.Avatar.useCheckpoints);
		Assert.Equal(new Vector3(6, 1, 0), Play.Avatar.lastCheckpointPosition);
	}

	[Fact]
	public void ADeathInTheSecretLevelReturnsToTheCheckpointWithThePickupsTaken() {
		IntoSecretLevel(false);
		Assert.Equal(0, Play.Avatar.shieldStrength);
		// A death in the secret level reloads Portal with the avatar idle at checkpoint x 6 and
		// the coin still taken. A tap then jumps normally.
		Play.Do("wait 0.1", "tap", "wait 1");
		Assert.True(Play.Loaded("Portal"));
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(6, Play.Avatar.transform.position.x, 1);
		Assert.False(Shown("Coin"));
		Assert.Null(GameObject.Find("SecretPortal"));
		Play.Do("wait 1", "tap", "wait 0.3");
		Assert.Equal(AvatarStates.Jumping, Play.Avatar.publicCurrentState);
	}

	[Fact]
	public void ATripFromAMenuLevelCountsNoPlayAndPauseStopsTheSecretCamera() {
		Play.ToWorldSelect();
		// The handler opens level index 7 of world index 2 directly. The play count read after
		// loading must be the same once the trip is over.
		Play.Do("call WorldSelect_OnLevelClick 2 7", "wait 3");
		int plays = Grid.Instance.AdController.PlaysBeforeAd;
		Play.Do("tap", "wait 4", "tap", "wait 1", "click PauseButton");
		// While paused, the secret camera's x must not move for the whole second.
		Transform cam = Object.FindObjectOfType<CameraControllerSecretLevel>().transform;
		float x = cam.position.x;
		Play.Do("wait 1");
		Assert.Equal(x, cam.position.x);
		Play.Do("click ResumeButton", "wait 3");
		Assert.True(Play.Loaded("Bonus8"));
		Assert.Equal(plays, Grid.Instance.AdController.PlaysBeforeAd);
	}

	/// <summary>
	/// Portals level: a coin, a stocked shield, then two portals; the second opens once the wait between
	/// secret levels is over.
	/// </summary>
	[Fact]
	public void PickupsTakenBeforeTwoTripsStayTakenAndTheLevelTimeAddsUp() {
		Play.Start("Portals");
		var avatars = new List<AvatarController> { Play.Avatar };
		// The waits of 1, 0, 60 and 0 s come before each tap, and the 60 s wait lets the second
		// portal open. Each tap and 4 s wait ends with a new avatar, five in all.
		foreach (string wait in new[] { "wait 1", "wait 0", "wait 60", "wait 0" }) {
			Play.Do(wait, "tap", "wait 4");
			avatars.Add(Play.Avatar);
		}
		Assert.Equal(5, avatars.Distinct().Count());
		Assert.False(Shown("Coin") || Shown("ShieldPickUp"));
		Play.Do("tap", "wait 1");
		// The manager's level time must equal the sum of every avatar's play time, to three
		// decimal places.
		Assert.Equal(avatars.Sum(a => a.currentLevelPlayTime), Grid.Instance.LevelLoadingManager.CurrentLeveltime, 3);
	}
}
