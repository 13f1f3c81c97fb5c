using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, in a fresh data folder, and plays typed commands.
/// </summary>
public static class Play {
	public static string Data;

	public static void Start(string scene = "Menu", string data = null, string ads = null) {
		Data = data ?? Path.Combine(Path.GetTempPath(), "gametests", Guid.NewGuid().ToString("N"));
		// A new start in the same process is a new launch: the store's static controller goes too.
		typeof(IAPController).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(IAPController).GetField("m_StoreExtensionProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(SOPhys2D.SecretLevelScheduler).GetField("lastSecretLevelTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, float.NegativeInfinity);
		Program.Start(Data, ads, scene);
		UnityEngine.Random.InitState(1);
	}

	public static void Do(params string[] commands) {
		foreach (string c in commands) {
			Program.Run(c);
		}
	}

	/// <summary>
	/// From a fresh start through the tutorial level to World Select.
	/// </summary>
	public static void ToWorldSelect() {
		Start();
		Do("wait 4", "click PlayButton", "wait 3", "tap", "wait 4", "click FinishMenuButton", "wait 3");
	}

	public static GameUIController UI { get { return Grid.Instance.GameUIController; } }
	public static AvatarController Avatar { get { return GlobalVars.AvatarController; } }
	public static PlayerPrefsHelper Prefs { get { return Grid.Instance.PlayerPrefsHelper; } }
	public static LevelInfoSerialisable Level(int world, int level) {
		return Prefs.PersistentConfiguration.GameWorlds[world].WorldLevels[level];
	}
	public static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }
}
