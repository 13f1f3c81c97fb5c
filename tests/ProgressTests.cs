/*
 * Checks what the save keeps across restarts and how finishing levels unlocks others. Restarts
 * reuse Play.Data, so each launch reads what the one before it wrote. RestartWithEditorChange
 * resets the engine and rebuilds only the menu scene, letting a test edit the
 * PersistentConfigurationHolder to see how saved levels merge with the editor's worlds.
 * RestartWithCharacterFile writes CharacterInfo.dat directly to test loading good, partial and
 * broken JSON.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ProgressTests {
	static CharacterInfoSerialisable Character(int i) { return CharacterPersistenceHelper.instance.Characters[i].CharacterInfoSerialisable; }

	// A new launch on the same data whose menu scene the editor changed before it woke.
	static void RestartWithEditorChange(Action<PersistentConfigurationHolder> change) {
		// The loader is registered before LoadScene, so the change runs right after
		// MenuScene.Build and before Engine.Frame runs the scene.
		Engine.Reset();
		SceneManager.Register(MenuScene.Name, () => {
			MenuScene.Build(null);
			change(GameObject.Find("UI").GetComponent<PersistentConfigurationHolder>());
		});
		SceneManager.LoadScene(MenuScene.Name);
		Engine.Frame();
	}

	static void RestartWithCharacterFile(string json) {
		File.WriteAllText(Path.Combine(Play.Data, "CharacterInfo.dat"), json);
		Play.Start(data: Play.Data);
	}

	[Fact]
	public void ProgressSettingsAndCountersSurviveARestart() {
		Play.ToWorldSelect();
		// World index 1 and a sound volume of 0.4 are set before the restart, so the test can
		// check that both were saved.
		Play.Do("click NextWorldButton", "wait 1", "click SettingsButton", "set SettingsSound 0.4", "click SettingsBackButton");
		Play.Prefs.TotalShields = 3;
		PlayerPrefsHelper.DifficultyIsEasy = false;
		int playsBeforeAd = Grid.Instance.AdController.PlaysBeforeAd;

		// On the restart the tutorial's 2 coins and score of 60, the shields, the difficulty, the
		// volume and the ad counter all come back.
		Play.Start(data: Play.Data);
		Assert.Equal(2, Play.Prefs.TotalCurrency);
		Assert.Equal(3, Play.Prefs.TotalShields);
		Assert.Equal(60, Play.Prefs.TotalScore);
		Assert.True(Play.Level(0, 0).isFinished);
		Assert.Equal(60, Play.Level(0, 0).bestScore);
		Assert.True(Play.Level(0, 1).IsUnlocked);
		Assert.False(Play.Level(0, 2).IsUnlocked);
		Assert.False(PlayerPrefsHelper.DifficultyIsEasy);
		Assert.Equal(0.4f, PlayerPrefsHelper.SoundVolume);
		Assert.Equal(playsBeforeAd, Grid.Instance.AdController.PlaysBeforeAd);
		// Play now skips the tutorial and reopens world select at the saved world index 1.
		Play.Do("wait 4", "click PlayButton", "wait 2");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.Equal(1, PlayerPrefsHelper.WorldIndex);
		Assert.True(Play.UI.PrevWorldBtn.activeSelf);
	}

	[Fact]
	public void AFinishedLevelUnlocksItsLevelsStarAndTheWorldsBonusLevels() {
		Play.ToWorldSelect();
		PlayerPrefsHelper prefs = Play.Prefs;
		WorldInfoSerializable forest = prefs.PersistentConfiguration.GameWorlds[0];
		// The same level is finished twice, but the forest counts one star, so a repeated finish
		// does not add a star again.
		prefs.UnlockDependenciesForFinishedLevel(0, 1);
		prefs.UnlockDependenciesForFinishedLevel(0, 1);
		Assert.True(Play.Level(0, 1).isFinished);
		Assert.False(Play.Level(0, 1).isFinishedHard);
		Assert.Equal(LevelConsumable.Collected, Play.Level(0, 1).star);
		Assert.Equal(1, forest.UnlockedStars);
		Assert.True(Play.Level(0, 2).IsUnlocked);
		Assert.False(forest.UnlockedImpossibleLevels);

		// A finish with DifficultyIsEasy false also sets isFinishedHard. Finishing level index 2
		// opens the next world and the forest's impossible levels, which unlocks levels 0 to 3 of
		// world index 2 but not level 4.
		PlayerPrefsHelper.DifficultyIsEasy = false;
		prefs.UnlockDependenciesForFinishedLevel(0, 2);
		Assert.True(Play.Level(0, 2).isFinishedHard);
		Assert.Equal(2, forest.UnlockedStars);
		Assert.True(Play.Level(1, 0).IsUnlocked);
		Assert.True(forest.UnlockedImpossibleLevels);
		Assert.True(Enumerable.Range(0, 4).All(i => Play.Level(2, i).IsUnlocked));
		Assert.False(Play.Level(2, 4).IsUnlocked);

		// Finishing the first level of world index 1 does not unlock that world's impossible
		// levels.
		prefs.UnlockDependenciesForFinishedLevel(1, 0);
		Assert.False(prefs.PersistentConfiguration.GameWorlds[1].UnlockedImpossibleLevels);
		// Visiting settings and coming back rebuilds world select, which now shows Level 3-4 but
		// not 3-5, and no bonus lock.
		Play.Do("click SettingsButton", "click SettingsBackButton", "wait 1");
		Assert.NotNull(GameObject.Find("Level 3-4"));
		Assert.Null(GameObject.Find("Level 3-5"));
		Assert.Null(GameObject.Find("Bonus Lock 1"));
	}

	[Fact]
	public void SavedLevelsMergeIntoTheEditorsWorldsByNameUnlessTheEditorOverwrites() {
		Play.Start();
		Play.Prefs.UnlockDependenciesForFinishedLevel(0, 0);
		Play.Prefs.UnlockDependenciesForFinishedLevel(0, 1);
		// The change reverses the forest's levels, marks the new index 1 to overwrite saved data
		// and drops world index 1. Progress follows levels by name, so Level1Hard, now at index 2,
		// keeps its finish. The overwrite level comes back unfinished with its star available, and
		// the world count comes from the editor.
		RestartWithEditorChange(holder => {
			LevelInfo[] forest = holder.GameWorlds[0].WorldLevels;
			Array.Reverse(forest);
			forest[1].overwriteUserData = true;
			holder.GameWorlds.RemoveAt(1);
		});
		Assert.Equal(2, Play.Prefs.PersistentConfiguration.GameWorlds.Length);
		Assert.Equal("Level1Hard", Play.Level(0, 2).SceneName);
		Assert.True(Play.Level(0, 2).isFinished);
		Assert.False(Play.Level(0, 1).isFinished);
		Assert.Equal(LevelConsumable.Available, Play.Level(0, 1).star);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ResetProgressStartsAgainFromTheEditorsWorldsAndCharacters() {
		Play.ToWorldSelect();
		// The 50 coins buy the second character, so after the pause CharacterInfo.dat exists on
		// disk.
		Play.Prefs.TotalCurrency = 50;
		Play.Prefs.PurchasedRemoveAds = true;
		Play.Do("click NextWorldButton", "click NextCharacterButton", "wait 1", "click PurchaseButton");
		Engine.SetApplicationPause(true);
		Assert.True(File.Exists(Path.Combine(Play.Data, "CharacterInfo.dat")));
		int playsBetweenAds = Play.Prefs.PersistentConfiguration.PlaysBetweenAds;

		// Reset clears the currency, score, levels, tutorial flag, world index and avatar, and
		// deletes the character file. It keeps the remove-ads purchase and the editor's
		// PlaysBetweenAds.
		Play.Do("click SettingsButton", "click ResetProgressButton");
		Assert.Equal(0, Play.Prefs.TotalCurrency);
		Assert.Equal(0, Play.Prefs.TotalScore);
		Assert.False(Play.Level(0, 0).isFinished);
		Assert.False(Play.Level(0, 1).IsUnlocked);
		Assert.False(PlayerPrefsHelper.DidFinishTutorial);
		Assert.Equal(0, PlayerPrefsHelper.WorldIndex);
		Assert.Equal(0, PlayerPrefsHelper.AvatarId);
		Assert.True(Play.Prefs.PurchasedRemoveAds);
		Assert.Equal(playsBetweenAds, Play.Prefs.PersistentConfiguration.PlaysBetweenAds);
		Assert.False(File.Exists(Path.Combine(Play.Data, "CharacterInfo.dat")));
		Assert.False(Character(1).IsUnlocked);

		Play.Start(data: Play.Data);
		Assert.False(Play.Level(0, 0).isFinished);
		Assert.False(Character(1).IsUnlocked);
		// With the tutorial flag cleared, Play leads into Tutorial1 again.
		Play.Do("wait 4", "click PlayButton", "wait 3");
		Assert.True(Play.Loaded("Tutorial1"));
	}

	[Fact]
	public void TheCharacterFileMergesWithTheEditorListAndABadOneFallsBack() {
		Play.Start();
		// The file holds id 2 and an unknown id 9. The list keeps the editor's three entries and
		// takes only the unlock flag for id 2, with its name and price coming from the editor. Id
		// 9 is dropped.
		RestartWithCharacterFile("{\"Characters\":[{\"Name\":\"Old\",\"Id\":2,\"IsUnlocked\":true,\"PurchacePrice\":1},{\"Id\":9,\"IsUnlocked\":true}]}");
		Assert.Equal(3, CharacterPersistenceHelper.instance.Characters.Length);
		Assert.False(Character(0).IsUnlocked);
		Assert.False(Character(1).IsUnlocked);
		Assert.True(Character(2).IsUnlocked);
		Assert.Equal("Character 3", Character(2).Name);
		Assert.Equal(100, Character(2).PurchacePrice);
		Assert.Null(CharacterPersistenceHelper.instance.getCharacterWithId(9));

		// Truncated JSON and an empty object both fall back to the editor list, where the first
		// character is unlocked and the third is locked.
		RestartWithCharacterFile("{\"Characters\":[{\"Id\":0,");
		Assert.True(Character(0).IsUnlocked);
		Assert.False(Character(2).IsUnlocked);
		RestartWithCharacterFile("{}");
		Assert.True(Character(0).IsUnlocked);
	}
}
