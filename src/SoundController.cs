using UnityEngine;

/// <summary>
/// Plays the game's music and sounds through AudioSources it adds to its own object: one each for
/// the menu music, the level music, one-shots, the movement loops and the jump spin. The level
/// music comes from the current world's WorldMusic. Kept across scene loads.
/// </summary>
public class SoundController : MonoBehaviour {

	[Header("Menu")]
	public AudioClip MenuMusic;
	public AudioClip MenuButtonSound;
	public AudioClip MenuTransitionSound;
	public AudioClip IntroRunSound;
	public AudioClip IntroCrashSound;

	[Header("Avatar")]
	public AudioClip JumpSound;
	public AudioClip JumpRotateSound;
	public AudioClip SlideSound;
	public AudioClip ObliqueSlideSound;
	public AudioClip RunSound;
	public AudioClip WallHitSound;
	public AudioClip CeilingHitSound;
	public AudioClip ShieldHitSound;
	public AudioClip ShieldPickupSound;

	[Header("Levels")]
	// One per world, in the order of the game's worlds.
	public WorldMusic[] WorldsMusic;

	// The level's sounds follow the avatar while a level is loaded.
	[HideInInspector]
	public Transform AvatarTransform;

	AudioSource menuMusicSource;
	AudioSource levelMusicSource;
	AudioSource oneShotSource;
	AudioSource loopSource;
	AudioSource rotateSource;

	int currentWorldIndex;
	int currentLevelIndex;
	// Set when the spin sound stops, so it plays once per jump.
	bool jumpRotateStopped;

	void Awake() {
		if (!Grid.Instance.RegisterSoundController(this)) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);

		menuMusicSource = addSource(true);
		levelMusicSource = addSource(true);
		oneShotSource = addSource(false);
		loopSource = addSource(true);
		rotateSource = addSource(false);
		applyVolumes(PlayerPrefsHelper.SoundVolume, PlayerPrefsHelper.MusicVolume);
	}

	AudioSource addSource(bool loop) {
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.loop = loop;
		return source;
	}

	void LateUpdate() {
		if (AvatarTransform != null) {
			transform.position = AvatarTransform.position;
		}
	}

	/// <summary>
	/// Called when the game starts: the menu music begins.
	/// </summary>
	public void Init() {
		PlayMenuMusic(false);
	}

	#region Volume and level

	public void SetSoundVolume(float volume) {
		PlayerPrefsHelper.SoundVolume = volume;
		applyVolumes(volume, PlayerPrefsHelper.MusicVolume);
	}

	public void SetMusicVolume(float volume) {
		PlayerPrefsHelper.MusicVolume = volume;
		applyVolumes(PlayerPrefsHelper.SoundVolume, volume);
	}

	void applyVolumes(float sound, float music) {
		menuMusicSource.volume = music;
		levelMusicSource.volume = music;
		oneShotSource.volume = sound;
		loopSource.volume = sound;
		rotateSource.volume = sound;
	}

	public void SetCurrentWorldIndex(int worldIndex) {
		currentWorldIndex = worldIndex;
	}

	public void SetCurrentLevelIndex(int levelIndex) {
		currentLevelIndex = levelIndex;
	}

	/// <summary>
	/// A world without its own entry (the last, bonus world) uses the music of the world its level
	/// belongs to: level i * 4 to i * 4 + 3 belongs to world i, as World Select lays them out.
	/// </summary>
	WorldMusic currentWorldMusic() {
		if (WorldsMusic == null || WorldsMusic.Length == 0) {
			return null;
		}
		int index = currentWorldIndex < WorldsMusic.Length ? currentWorldIndex : currentLevelIndex / 4;
		return WorldsMusic[Mathf.Clamp(index, 0, WorldsMusic.Length - 1)];
	}

	#endregion

	#region Music

	/// <summary>
	/// With overLevel (pause, retry, finish) the level music pauses, to go on with
	/// ResumeLevelLoopMusic; without it (back to the menu) the level music stops.
	/// </summary>
	public void PlayMenuMusic(bool overLevel) {
		stopMovementSounds();
		if (overLevel) {
			levelMusicSource.Pause();
		} else {
			levelMusicSource.Stop();
		}
		if (!menuMusicSource.isPlaying) {
			playMusic(menuMusicSource, MenuMusic, true);
		}
	}

	public void PlayLevelStartMusic() {
		WorldMusic music = currentWorldMusic();
		menuMusicSource.Stop();
		stopMovementSounds();
		playMusic(levelMusicSource, music != null ? music.LevelMusicStart : null, false);
	}

	/// <summary>
	/// The loop follows the start music once the avatar first leaves Idle; already looping, it
	/// goes on.
	/// </summary>
	public void PlayLevelLoopMusic() {
		WorldMusic music = currentWorldMusic();
		AudioClip loop = music != null ? music.LevelMusicLoop : null;
		menuMusicSource.Stop();
		if (levelMusicSource.clip != loop || !levelMusicSource.isPlaying) {
			playMusic(levelMusicSource, loop, true);
		}
	}

	public void ResumeLevelLoopMusic() {
		WorldMusic music = currentWorldMusic();
		menuMusicSource.Stop();
		if (music != null && levelMusicSource.clip == music.LevelMusicLoop) {
			levelMusicSource.UnPause();
		} else {
			PlayLevelLoopMusic();
		}
	}

	void playMusic(AudioSource source, AudioClip clip, bool loop) {
		source.Stop();
		source.clip = clip;
		source.playOnAwake = false;
		source.loop = loop;
		if (clip != null) {
			source.Play();
		}
	}

	#endregion

	#region Sounds

	public void PlayMenuButtonSound() {
		playOneShot(MenuButtonSound);
	}

	public void PlayMenuTransitionSound() {
		playOneShot(MenuTransitionSound);
	}

	public void IntroRunStart() {
		playLoop(IntroRunSound);
	}

	public void IntroRunStop() {
		stopLoop(IntroRunSound);
	}

	public void IntroCrash() {
		playOneShot(IntroCrashSound);
	}

	/// <summary>
	/// The level ends: the movement sounds and the level music stop, the world's finish one-shot
	/// plays and its end music follows.
	/// </summary>
	public void PlayLevelEndFinishOneShot() {
		WorldMusic music = currentWorldMusic();
		stopMovementSounds();
		if (music == null) {
			levelMusicSource.Stop();
			return;
		}
		playOneShot(music.LevelEndFinishOneShot);
		playMusic(levelMusicSource, music.LevelMusicEnd, false);
	}

	public void PlayDeath() {
		WorldMusic music = currentWorldMusic();
		stopMovementSounds();
		if (music != null) {
			playOneShot(music.LevelEndDeathOneShot);
		}
	}

	public void PlayBrickBreakSound() {
		WorldMusic music = currentWorldMusic();
		if (music != null && music.WorldBricks != null && music.WorldBricks.Length > 0) {
			playOneShot(music.WorldBricks[Random.Range(0, music.WorldBricks.Length)]);
		}
	}

	public void Jump() {
		rotateSource.Stop();
		jumpRotateStopped = false;
		playOneShot(JumpSound);
	}

	public void JumpRotateStart() {
		if (jumpRotateStopped || rotateSource.isPlaying || JumpRotateSound == null) {
			return;
		}
		rotateSource.clip = JumpRotateSound;
		rotateSource.Play();
	}

	/// <summary>
	/// The spin has slowed to remainingSpeed (below 0.05): its sound stops until the next jump.
	/// </summary>
	public void JumpRotateStop(float remainingSpeed) {
		jumpRotateStopped = true;
		rotateSource.Stop();
	}

	public void SlideStart() {
		playLoop(SlideSound);
	}

	public void SlideStop() {
		stopLoop(SlideSound);
	}

	public void ObliqueSlideStart() {
		playLoop(ObliqueSlideSound);
	}

	public void ObliqueSlideStop() {
		stopLoop(ObliqueSlideSound);
	}

	public void RunStart() {
		playLoop(RunSound);
	}

	public void RunStop() {
		stopLoop(RunSound);
	}

	public void HitWall() {
		playOneShot(WallHitSound);
	}

	public void HitCeiling() {
		playOneShot(CeilingHitSound);
	}

	public void HitShield() {
		playOneShot(ShieldHitSound);
	}

	public void PickupShield() {
		playOneShot(ShieldPickupSound);
	}

	void playOneShot(AudioClip clip) {
		if (clip != null) {
			oneShotSource.PlayOneShot(clip);
		}
	}

	void playLoop(AudioClip clip) {
		if (clip == null || (loopSource.clip == clip && loopSource.isPlaying)) {
			return;
		}
		loopSource.clip = clip;
		loopSource.Play();
	}

	void stopLoop(AudioClip clip) {
		if (clip != null && loopSource.clip == clip) {
			loopSource.Stop();
		}
	}

	void stopMovementSounds() {
		loopSource.Stop();
		rotateSource.Stop();
	}

	#endregion
}
