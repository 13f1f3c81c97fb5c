using UnityEngine;

/// <summary>
/// Saved progress. Settings are single PlayerPrefs keys read through the static members; the
/// worlds, levels, coins, shields, score and ad counters live in one PersistentConfiguration kept
/// as JSON, merged on load with the worlds set up in the editor (PersistentConfigurationHolder).
/// </summary>
public class PlayerPrefsHelper : MonoBehaviour {

	const string kPersistentConfiguration = "PersistentConfiguration";
	const string kDifficultyIsEasy = "DifficultyIsEasy";
	const string kAllowUserToSwitchDifficulty = "AllowUserToSwitchDifficulty";
	const string kDidFinishTutorial = "DidFinishTutorial";
	const string kTotalPlayTime = "TotalPlayTime";
	const string kAvatarId = "AvatarId";
	const string kWorldIndex = "WorldIndex";
	const string kSoundVolume = "SoundVolume";
	const string kMusicVolume = "MusicVolume";

	// Finish score: a level is worth levelIndexInGame x LevelIndexScoreMultiplier, and every coin
	// collected in it CoinToScoreConversionFactor.
	public int LevelIndexScoreMultiplier = 100;
	public int CoinToScoreConversionFactor = 10;

	PersistentConfiguration persistentConfiguration;

	// Play time of this run not yet written to the saved total.
	static float unsavedPlayTime;

	void Awake() {
		Grid.Instance.RegisterPlayerPrefsHelper(this);
		loadPersistentConfiguration();
	}

	void Update() {
		unsavedPlayTime += Time.unscaledDeltaTime;
	}

	void OnApplicationPause(bool paused) {
		if (paused) {
			save();
		}
	}

	void OnApplicationQuit() {
		save();
	}

	#region Settings

	public static bool DifficultyIsEasy {
		get { return PlayerPrefs.GetInt(kDifficultyIsEasy, 1) == 1; }
		set { setInt(kDifficultyIsEasy, value ? 1 : 0); }
	}

	public static bool DidFinishTutorial {
		get { return PlayerPrefs.GetInt(kDidFinishTutorial, 0) == 1; }
		private set { setInt(kDidFinishTutorial, value ? 1 : 0); }
	}

	/// <summary>
	/// Seconds the game has run, over all runs.
	/// </summary>
	public static float TotalPlayTime {
		get { return PlayerPrefs.GetFloat(kTotalPlayTime, 0) + unsavedPlayTime; }
	}

	public static int AvatarId {
		get { return PlayerPrefs.GetInt(kAvatarId, 0); }
	}

	public static void SetAvatarId(int id) {
		setInt(kAvatarId, id);
	}

	public static int WorldIndex {
		get { return PlayerPrefs.GetInt(kWorldIndex, 0); }
	}

	public static void SetWorldIndex(int index) {
		setInt(kWorldIndex, index);
	}

	public static float SoundVolume {
		get { return PlayerPrefs.GetFloat(kSoundVolume, 1); }
		set { PlayerPrefs.SetFloat(kSoundVolume, value); PlayerPrefs.Save(); }
	}

	public static float MusicVolume {
		get { return PlayerPrefs.GetFloat(kMusicVolume, 1); }
		set { PlayerPrefs.SetFloat(kMusicVolume, value); PlayerPrefs.Save(); }
	}

	public bool AllowUserToSwitchDifficulty {
		get { return PlayerPrefs.GetInt(kAllowUserToSwitchDifficulty, 0) == 1; }
		set { setInt(kAllowUserToSwitchDifficulty, value ? 1 : 0); }
	}

	static void setInt(string key, int value) {
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}

	#endregion

	#region Progress

	public PersistentConfiguration PersistentConfiguration {
		get { return persistentConfiguration; }
	}

	public int TotalCurrency {
		get { return persistentConfiguration.TotalCurrency; }
		set { persistentConfiguration.TotalCurrency = value; save(); }
	}

	public int TotalShields {
		get { return persistentConfiguration.TotalShields; }
		set { persistentConfiguration.TotalShields = value; save(); }
	}

	public int TotalScore {
		get { return persistentConfiguration.TotalScore; }
		set { persistentConfiguration.TotalScore = value; save(); }
	}

	public bool PurchasedRemoveAds {
		get { return persistentConfiguration.PurchasedRemoveAds; }
		set { persistentConfiguration.PurchasedRemoveAds = value; save(); }
	}

	/// <summary>
	/// Called on every exit from the Finish view. For example, finishing the last starred level of
	/// world 0 unlocks levels 0 to 3 of the last (bonus) world.
	/// </summary>
	public void UnlockDependenciesForFinishedLevel(int worldIndex, int levelIndex) {
		WorldInfoSerializable world = persistentConfiguration.GameWorlds[worldIndex];
		LevelInfoSerialisable level = world.WorldLevels[levelIndex];

		level.isFinished = true;
		if (!DifficultyIsEasy) {
			level.isFinishedHard = true;
		}
		if (level.star == LevelConsumable.Available) {
			level.star = LevelConsumable.Collected;
			world.UnlockedStars++;
		}

		if (level.UnlocksLevels != null) {
			foreach (string sceneName in level.UnlocksLevels) {
				foreach (WorldInfoSerializable w in persistentConfiguration.GameWorlds) {
					LevelInfoSerialisable unlocked = w.getLevelWithName(sceneName);
					if (unlocked != null) {
						unlocked.IsUnlocked = true;
					}
				}
			}
		}

		int lastWorldIndex = persistentConfiguration.GameWorlds.Length - 1;
		if (worldIndex < lastWorldIndex && !world.UnlockedImpossibleLevels && allStarsCollected(world)) {
			world.UnlockedImpossibleLevels = true;
			LevelInfoSerialisable[] bonusLevels = persistentConfiguration.GameWorlds[lastWorldIndex].WorldLevels;
			for (int i = worldIndex * 4; i < worldIndex * 4 + 4 && i < bonusLevels.Length; i++) {
				bonusLevels[i].IsUnlocked = true;
			}
		}

		DidFinishTutorial = true;
		save();
	}

	bool allStarsCollected(WorldInfoSerializable world) {
		bool hasStars = false;
		foreach (LevelInfoSerialisable level in world.WorldLevels) {
			if (level.star == LevelConsumable.Available) {
				return false;
			}
			hasStars |= level.star == LevelConsumable.Collected;
		}
		return hasStars;
	}

	public void UnlockAllLevels() {
		foreach (WorldInfoSerializable world in persistentConfiguration.GameWorlds) {
			world.UnlockedImpossibleLevels = true;
			foreach (LevelInfoSerialisable level in world.WorldLevels) {
				level.IsUnlocked = true;
			}
		}
		save();
	}

	/// <summary>
	/// Clears the saved progress and starts it again from the editor's worlds. The ad conditions
	/// and a purchased ad removal are kept; the volumes and play time too.
	/// </summary>
	public void ResetPlayerPrefs() {
		PlayerPrefs.DeleteKey(kPersistentConfiguration);
		PlayerPrefs.DeleteKey(kDifficultyIsEasy);
		PlayerPrefs.DeleteKey(kAllowUserToSwitchDifficulty);
		PlayerPrefs.DeleteKey(kDidFinishTutorial);
		PlayerPrefs.DeleteKey(kAvatarId);
		PlayerPrefs.DeleteKey(kWorldIndex);

		PersistentConfiguration old = persistentConfiguration;
		persistentConfiguration = editorConfiguration();
		persistentConfiguration.DidDownloadAdConfiguration = old.DidDownloadAdConfiguration;
		persistentConfiguration.PlaysBeforeFirstAd = old.PlaysBeforeFirstAd;
		persistentConfiguration.PlaysBetweenAds = old.PlaysBetweenAds;
		persistentConfiguration.CoinsForIncentivised = old.CoinsForIncentivised;
		persistentConfiguration.CoinsToRetry = old.CoinsToRetry;
		persistentConfiguration.CoinsForShield = old.CoinsForShield;
		persistentConfiguration.PurchasedRemoveAds = old.PurchasedRemoveAds;
		save();
	}

	void save() {
		PlayerPrefs.SetFloat(kTotalPlayTime, TotalPlayTime);
		unsavedPlayTime = 0;
		if (persistentConfiguration != null) {
			PlayerPrefs.SetString(kPersistentConfiguration, JsonUtility.ToJson(persistentConfiguration));
		}
		PlayerPrefs.Save();
	}

	#endregion

	#region Loading

	void loadPersistentConfiguration() {
		PersistentConfiguration saved = null;
		string json = PlayerPrefs.GetString(kPersistentConfiguration, string.Empty);
		if (!string.IsNullOrEmpty(json)) {
			try {
				saved = new PersistentConfiguration();
				JsonUtility.FromJsonOverwrite(json, saved);
			}
			catch (System.Exception e) {
				Debug.LogWarning("PLAYER PREFS: saved configuration unreadable, using the editor's: " + e.Message);
				saved = null;
			}
		}

		persistentConfiguration = editorConfiguration();
		if (saved != null && saved.GameWorlds != null) {
			mergeSavedIntoEditorWorlds(saved, persistentConfiguration);
			// The saved counters and totals stay; the worlds are the editor's, with the saved
			// progress.
			saved.GameWorlds = persistentConfiguration.GameWorlds;
			persistentConfiguration = saved;
		}
	}

	PersistentConfiguration editorConfiguration() {
		PersistentConfiguration configuration = new PersistentConfiguration(GetComponent<PersistentConfigurationHolder>().GameWorlds);
		numberLevels(configuration);
		return configuration;
	}

	/// <summary>
	/// Worlds and levels are matched by name, so levels added, removed or reordered in the editor keep
	/// the progress saved for them. Where the editor's level has overwriteUserData, it wins.
	/// </summary>
	void mergeSavedIntoEditorWorlds(PersistentConfiguration saved, PersistentConfiguration editor) {
		foreach (WorldInfoSerializable world in editor.GameWorlds) {
			WorldInfoSerializable savedWorld = saved.getWorldWithName(world.WorldName);
			if (savedWorld == null) {
				continue;
			}
			world.UnlockedImpossibleLevels = savedWorld.UnlockedImpossibleLevels;
			world.UnlockedStars = savedWorld.UnlockedStars;
			for (int i = 0; i < world.WorldLevels.Length; i++) {
				LevelInfoSerialisable level = world.WorldLevels[i];
				LevelInfoSerialisable savedLevel = savedWorld.getLevelWithName(level.SceneName);
				if (savedLevel == null || level.overwriteUserData) {
					continue;
				}
				level.IsUnlocked = savedLevel.IsUnlocked;
				level.isFinished = savedLevel.isFinished;
				level.isFinishedHard = savedLevel.isFinishedHard;
				level.bestScore = savedLevel.bestScore;
				level.star = savedLevel.star;
				level.key = savedLevel.key;
				level.showUnlockMessage = savedLevel.showUnlockMessage;
				level.showUnlockHard = savedLevel.showUnlockHard;
			}
		}
	}

	/// <summary>
	/// levelIndexInGame counts from 1 through all the worlds in order; the first level of the
	/// first world is always open.
	/// </summary>
	void numberLevels(PersistentConfiguration configuration) {
		int index = 1;
		foreach (WorldInfoSerializable world in configuration.GameWorlds) {
			foreach (LevelInfoSerialisable level in world.WorldLevels) {
				level.levelIndexInGame = index++;
			}
		}
		if (configuration.GameWorlds.Length > 0 && configuration.GameWorlds[0].WorldLevels.Length > 0) {
			configuration.GameWorlds[0].WorldLevels[0].IsUnlocked = true;
		}
	}

	#endregion
}
