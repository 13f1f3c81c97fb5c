/*
 * Loads small scenes one at a time with Play.Start, waits set times and reads positions and
 * states. It checks avatar states, moving and animated props, the skeleton, hazards and the three
 * camera scripts. An assertion with a third argument compares to that many decimal places, so most
 * positions are checked loosely. One<T> fetches a script's instance from the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PropsTests {
	[Fact]
	public void ALevelSceneOnItsOwnPlaysRespawnsReloadsOnFinishAndItsButtonsLoadByBuildIndex() {
		Play.Start("Level1");
		AvatarController first = Play.Avatar;
		Assert.Equal(AvatarStates.Idle, first.publicCurrentState);
		// The jump lands on the finish, and a die call while in Finish changes nothing. After 2.5
		// s the scene has reloaded: Unity's overloaded == makes the old avatar equal null, and a
		// new idle avatar stands at x 1.
		Play.Do("wait 1", "tap", "wait 2");
		Assert.Equal(AvatarStates.Finish, first.publicCurrentState);
		first.die();
		Assert.Equal(AvatarStates.Finish, first.publicCurrentState);
		Play.Do("wait 2.5");
		Assert.True(first == null);
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(1, Play.Avatar.transform.position.x, 1);
		// A normal death enters Death and is idle again after 2 s, with NumberOfDeaths at 1.
		Play.Avatar.die();
		Assert.Equal(AvatarStates.Death, Play.Avatar.publicCurrentState);
		Play.Do("wait 2");
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(1, Play.Avatar.NumberOfDeaths);
		// The scene buttons step by build index. Next goes to index + 1, and the chain Previous,
		// GoToNext, Previous ends back in Level1.
		int index = SceneManager.GetActiveScene().buildIndex;
		Play.Do("click NextSceneButton");
		Assert.Equal(index + 1, SceneManager.GetActiveScene().buildIndex);
		Play.Do("click PreviousSceneButton", "click GoToNextSceneButton", "click PreviousSceneButton");
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		Play.Do("wait 1");
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
	}

	/// <summary>
	/// FindObjectOfType returns the first active instance it finds, or null when there is none.
	/// </summary>
	static T One<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	[Fact]
	public void PropsMoveAnimateAndPlayTheirEffectsOnTheirOwn() {
		Play.Start("Props");
		Transform yoyo = One<DTMoveObjectHelper>().transform, legs = One<DTMoveObjectStartEndDelay>().transform, coin = GameObject.Find("Coin").transform;
		HingeJoint2D joint = One<DTMoveJointHelper>().joint;
		Material tiles = One<AnimateTiledTexture>().material;
		AudioSource sound = One<PlayRandomSound>().GetComponent<AudioSource>();
		Assert.All(GameObject.FindGameObjectsWithTag("Hazard"), h => Assert.NotNull(h.GetComponent<HazardBehavior>()));
		// A _Mask scale of 0.5 shows half the texture on each axis. The offset is read now so that
		// a later change shows the tiles animating.
		Assert.Equal(new Vector2(0.5f, 0.5f), tiles.GetTextureScale("_Mask"));
		Vector2 tile = tiles.GetTextureOffset("_Mask");
		// After 0.5 s the yoyo is at x 4, the legs at y 7 and the joint at x 4.5. About 0.5 s
		// later they reach x 5 and y 8, and 2 s after that the legs are back at y 6.
		Play.Do("wait 0.5");
		Assert.Equal(4, yoyo.position.x, 1);
		Assert.Equal(7, legs.position.y, 1);
		Assert.Equal(4.5f, joint.connectedAnchor.x, 1);
		Assert.Equal(4.5f, joint.transform.position.x, 1);
		Assert.Equal(2, joint.transform.position.y, 2);
		Assert.NotEqual(tile, tiles.GetTextureOffset("_Mask"));
		Assert.InRange(coin.position.y, 4.9f, 5.1f);
		Assert.NotEqual(5, coin.position.y);
		Assert.True(sound.isPlaying);
		Play.Do("wait 0.52");
		Assert.Equal(5, yoyo.position.x, 0);
		Assert.Equal(8, legs.position.y, 0);
		Play.Do("wait 2");
		Assert.Equal(6, legs.position.y, 0);
		Assert.Equal(5, joint.connectedAnchor.x, 0);
		// After 1.1 s more, hiding the yoyo's sprite turns off its body and collider within one
		// frame, and showing it turns both back on.
		Play.Do("wait 1.1");
		Rigidbody2D body = yoyo.GetComponent<Rigidbody2D>();
		Assert.True(body.simulated && yoyo.GetComponent<Collider2D>().enabled);
		yoyo.GetComponent<SpriteRenderer>().enabled = false;
		Play.Do("wait 0.02");
		Assert.False(body.simulated || yoyo.GetComponent<Collider2D>().enabled);
		yoyo.GetComponent<SpriteRenderer>().enabled = true;
		Play.Do("wait 0.02");
		Assert.True(body.simulated && yoyo.GetComponent<Collider2D>().enabled);
	}

	[Fact]
	public void ASkeletonBoneBornTouchingTheFloorStillLandsOnIt() {
		Play.Start("Props");
		var skeleton = new GameObject("Skeleton", typeof(SkeletHelper));
		var bone = new GameObject("Bone", typeof(BoxCollider2D), typeof(Rigidbody2D));
		bone.GetComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.25f);
		bone.transform.SetParent(skeleton.transform, false);
		bone.transform.position = new Vector3(5, 0.6f, 0);
		Play.Do("wait 1");
		Assert.True(bone.transform.position.y > 0.5f);
	}

	[Fact]
	public void ARunBreaksPropsAndSkeletonLightsTheCheckpointAndTheShotKillsThenTheRetryMendsTheProp() {
		Play.Start("Props");
		ObjectDestroyedByHazard prop = One<ObjectDestroyedByHazard>();
		GameObject flag = One<CheckpointBehavior>().enableOnActivation[0];
		var bones = GameObject.Find("Skeleton").GetComponentsInChildren<Rigidbody2D>();
		PlayRandomSoundOnCollision silent = bones[1].GetComponent<PlayRandomSoundOnCollision>();
		// Setting zero plays and then calling ResetTimesToPlay keeps bone 1 silent, while bone 2
		// is expected to play one clip.
		silent.TimesToPlay = 0;
		silent.ResetTimesToPlay();
		// The run breaks the prop (collider off, crumble particles, falling) and the skeleton
		// (every hinge off). The checkpoint flag lights 1.5 s later, by which time the bones have
		// fallen below 0.
		Play.Do("wait 0.5", "tap", "wait 1.5");
		Assert.False(prop.GetComponent<Collider2D>().enabled);
		Assert.True(prop.crumParticles.isPlaying);
		Assert.True(prop.transform.position.y < 4);
		Assert.All(bones, b => Assert.False(b.GetComponent<HingeJoint2D>().enabled));
		Assert.Equal(1, bones[2].GetComponent<AudioSource>().oneShotCount);
		Assert.Equal(0, silent.GetComponent<AudioSource>().oneShotCount);
		Assert.False(flag.activeSelf);
		Play.Do("wait 1.5");
		Assert.True(flag.activeSelf);
		Assert.All(bones, b => Assert.True(!b.GetComponent<Collider2D>().enabled && b.position.y < 0));
		Assert.Equal(AvatarStates.Running, Play.Avatar.publicCurrentState);
		// The shot kills the avatar between x 2.5 and 4.5. After 2 s it is idle at the checkpoint
		// (9, 1), and the prop is back at (3, 4) with its collider on.
		Play.Do("wait 1");
		Assert.Equal(AvatarStates.Death, Play.Avatar.publicCurrentState);
		Assert.InRange(Play.Avatar.transform.position.x, 2.5f, 4.5f);
		Assert.Contains(Object.FindObjectsOfType<OneBulletShooterHelper>(), s => s.deathExplosion.isPlaying && s.transform.position.y == 1);
		Assert.True(prop.transform.position.y < 0);
		Play.Do("wait 2");
		Assert.Equal(AvatarStates.Idle, Play.Avatar.publicCurrentState);
		Assert.Equal(new Vector3(9, 1, 0), Play.Avatar.transform.position);
		Assert.Equal(new Vector3(3, 4, 0), prop.transform.position);
		Assert.True(prop.GetComponent<Collider2D>().enabled);
	}

	[Fact]
	public void LevelCameraFollowsTheJumpWithinItsClampsSecretCameraScrollsOntoAnUnseenHazardAndResortCameraIsPulledAlong() {
		// Tall: the camera starts at 9.1, rises to 9.9 during the jump and settles back to 9.1.
		Play.Start("Tall");
		Transform cam = GameObject.FindWithTag("MainCamera").transform;
		Assert.Equal(9.1f, cam.position.y, 2);
		Play.Do("wait 0.5", "tap", "wait 0.7");
		Assert.Equal(9.9f, cam.position.y, 1);
		Play.Do("wait 1.5");
		Assert.Equal(9.1f, cam.position.y, 1);
		// Secret1: the camera scrolls on its own to about 0.3 and then stays between 2.5 and the
		// avatar. The hazard ahead stays switched off until 0.5 s later.
		Play.Start("Secret1");
		cam = GameObject.FindWithTag("MainCamera").transform;
		Rigidbody2D hazard = One<OptimizeIfNotVisible>().GetComponent<Rigidbody2D>();
		Play.Do("wait 0.5");
		Assert.InRange(cam.position.x, 0.2f, 0.4f);
		Play.Do("tap", "wait 1.5");
		Assert.InRange(cam.position.x, 2.5f, Play.Avatar.transform.position.x);
		Assert.False(hazard.simulated || hazard.GetComponent<Collider2D>().enabled);
		Play.Do("wait 0.5");
		Assert.True(hazard.simulated && hazard.GetComponent<Collider2D>().enabled);
		// Resort: the jump lifts the camera more than 0.8, and 3 s later it is back within 0.5 of
		// its start.
		Play.Start("Resort");
		cam = GameObject.FindWithTag("MainCamera").transform;
		float y = cam.position.y;
		Play.Do("wait 0.5", "tap", "wait 0.5");
		Assert.True(cam.position.y > y + 0.8f);
		Play.Do("wait 3");
		Assert.InRange(cam.position.y, y - 0.5f, y + 0.5f);
	}
}
