/*
 * Asset describing one level: scenes, unlock targets, collectibles, limits and display flags,
 * copied into LevelInfoSerialisable at runtime.
 */
using UnityEngine;

public class LevelInfo : ScriptableObject {
	[SerializeField]	public string sceneName;
	[SerializeField]	public string scenePath;

	public string sceneNameEasy;
	public string scenePathEasy;

	[SerializeField]	public string[] UnlocksLevels;
	[SerializeField]	public string[] UnlockPaths;
	public LevelConsumable star;
	public LevelConsumable key;
	public int maxCoins;
	public int maxTime;
	public bool overwriteUserData;
	public bool showUnlockMessage;
	public bool showUnlockHard;
	public WorldArtType worldType;
	/// <summary>
	/// Defaults to -1 when not set.
	/// </summary>
	public int impossibleUnlockIndex = -1;

}
