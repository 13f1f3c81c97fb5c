using UnityEngine;

/// <summary>
/// Leaderboard through the engine's Social API (Game Center / Google Play). With nobody signed in,
/// reporting and showing only log.
/// </summary>
public class GameCenterHelper : MonoBehaviour {

	public static string kLeaderboardID = "highscores";

	void Awake() {
		if (!Grid.Instance.RegisterGameCenterHelper(this)) {
			Destroy(this);
		}
	}

	void Start() {
		Social.localUser.Authenticate(success => {
			Debug.Log("GAMECENTER: sign in " + (success ? "succeeded" : "failed"));
		});
	}

	/// <summary>
	/// Reports the player's total score.
	/// </summary>
	public static void AddScore(int score) {
		if (!Social.localUser.authenticated) {
			Debug.Log("GAMECENTER: not signed in, score " + score + " not reported");
			return;
		}
		Social.ReportScore(score, kLeaderboardID, success => {
			Debug.Log("GAMECENTER: score " + score + (success ? " reported" : " not reported"));
		});
	}

	public static void ShowLeaderboards() {
		if (!Social.localUser.authenticated) {
			Debug.Log("GAMECENTER: not signed in, no leaderboard to show");
			return;
		}
		Social.ShowLeaderboardUI();
	}
}
