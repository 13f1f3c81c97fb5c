/// <summary>
/// Runtime copy of a LevelInfo asset that adds per-player progress fields such as best score,
/// unlock and finish flags.
/// </summary>
[System.Serializable]
public class LevelInfoSerialisable {
	public string SceneName;
	public string SceneNameEasy;
	public string[] UnlocksLevels;
	public LevelConsumable star;
	public LevelConsumable key;
	public WorldArtType worldType;
	public int maxCoins;
	public int maxTime;
	public int bestScore;
	public int levelIndexInGame;
	
	public bool IsUnlocked;
	public bool overwriteUserData;
	public bool showUnlockMessage;
	public bool showUnlockHard;
	public bool isTutorial;
	public bool isFinished;
	public bool isFinishedHard;
	public int impossibleUnlockIndex = -1;


	/// <summary>
	/// Builds the copy from the asset; a null UnlocksLevels array throws. Scene paths and
	/// UnlockPaths are not copied, and IsUnlocked, isTutorial, isFinished, isFinishedHard and
	/// levelIndexInGame keep default false or zero.
	/// </summary>
	public LevelInfoSerialisable(LevelInfo levelInfo) {
		SceneName = levelInfo.sceneName;
		SceneNameEasy = levelInfo.sceneNameEasy;
		// A new array, so reordering or replacing entries here leaves the asset's array unchanged.
		UnlocksLevels = new string[levelInfo.UnlocksLevels.Length];
		for(int i=0;i<levelInfo.UnlocksLevels.Length;i++) {
			UnlocksLevels[i] = levelInfo.UnlocksLevels[i];
		}
		star = levelInfo.star;
		key = levelInfo.key;
		maxCoins = levelInfo.maxCoins;
		maxTime = levelInfo.maxTime;
		bestScore = 0;
		showUnlockMessage = levelInfo.showUnlockMessage;
		showUnlockHard = levelInfo.showUnlockHard;
		impossibleUnlockIndex = levelInfo.impossibleUnlockIndex;
		overwriteUserData = levelInfo.overwriteUserData;
		worldType = levelInfo.worldType;
	}
}
