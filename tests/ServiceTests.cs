/*
 * Drives the game through the Play harness to check the ad, analytics and start-up services. Each
 * test calls Play.Start, steps the game with scripted Play.Do commands, and then checks what was
 * recorded: ads in Advertisement.Shown, events in Analytics.Events and FB.LoggedEvents, and values
 * in the saved preferences. Ad tests write a conditions JSON file into a fresh data folder and
 * pass its file URI as the ads address. Tests that check persistence quit and start again on the
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using Xunit;

public class ServiceTests {
	/// <summary>
	/// Each call returns a new unique folder under the temp path, so saved preferences never carry
	/// over between tests. The folder is not created here.
	/// </summary>
	static string NewData() { return Path.Combine(Path.GetTempPath(), "gametests", Guid.NewGuid().ToString("N")); }

	/// <summary>
	/// Builds the JSON with the key names exactly as written. For example, Conditions(2, 3) gives
	/// playsBeforeFirstAd 2, playsBetweenAds 3 and the defaults 10, 3 and 2.
	/// </summary>
	static string Conditions(int first, int between, int rewarded = 10, int retry = 3, int shield = 2) {
		return "{\"playsBeforeFirstAd\":" + first + ",\"playsBetweenAds\":" + between + ",\"coinsForIncetivisedAd\":" + rewarded
			+ ",\"coinsToRetry\":" + retry + ",\"coinsForShield\":" + shield + "}";
	}

	/// <summary>
	/// Starts with the ad conditions served from a file in the data folder, then runs until they have been
	/// downloaded.
	/// </summary>
	static AdController StartWithAds(string data, string json) {
		Directory.CreateDirectory(data);
		string file = Path.Combine(data, "ads.json");
		File.WriteAllText(file, json);
		Play.Start(data: data, ads: new Uri(file).AbsoluteUri);
		AdController ads = Grid.Instance.AdController;
		// Polls up to 1000 times. Each pass sleeps 2 ms of real time and advances 0.02 s of game
		// time. The Assert below fails if the downloaded string never matches.
		for (int i = 0; i < 1000 && ads.adConditionsString != json; i++) {
			Thread.Sleep(2);
			Play.Do("wait 0.02");
		}
		Assert.Equal(json, ads.adConditionsString);
		return ads;
	}

	static PersistentConfiguration Saved { get { return Play.Prefs.PersistentConfiguration; } }

	static void PauseRetry() { Play.Do("click PauseButton", "wait 1", "click PauseRetryButton", "wait 2"); }

	[Fact]
	public void AdsFollowTheDownloadedConditions() {
		StartWithAds(NewData(), Conditions(1, 1, rewarded: 7));
		Assert.True(Saved.DidDownloadAdConfiguration);
		Assert.Equal(7, Saved.CoinsForIncentivised);
		// With one play before the first ad, the first play shows nothing, and the next retry
		// shows the interstitial "video".
		Play.Do("wait 4", "click PlayButton", "wait 3");
		Assert.Empty(Advertisement.Shown);
		PauseRetry();
		Assert.Equal(new[] { "video" }, Advertisement.Shown);
		Assert.Equal("AD COUNTDOWN: 1", Play.UI.AdCountdownLabelPause.text);
		Play.Do("tap", "wait 0.2");
		Assert.Equal(AvatarStates.Jumping, Play.Avatar.publicCurrentState);
		PauseRetry();
		Assert.Equal("AD COUNTDOWN: 0", Play.UI.AdCountdownLabelRetry.text);
		// Using the ad on the retry screen shows a rewarded video, credits the 7 coins set above
		// and resets the countdown from 0 to 1.
		Play.Do("call Retry_OnUseAdClick", "wait 1");
		Assert.Equal("rewardedVideo", Advertisement.Shown.Last());
		Assert.Equal(7, Play.Prefs.TotalCurrency);
		Assert.Equal("AD COUNTDOWN: 1", Play.UI.AdCountdownLabelRetry.text);
	}

	[Fact]
	public void AnalyticsReportsLevelsAndActivations() {
		Play.Start();
		// Plays the tutorial through to its finish. The pause and resume in between must not add
		// level events.
		Play.Do("wait 4", "click PlayButton", "wait 3", "tap", "wait 3", "click PauseButton", "click ResumeButton", "wait 1");
		Dictionary<string, object> start = Analytics.Events.Single(e => e.name == "StartLevel").data;
		Assert.Equal(("Tutorial1", 0, true), (start["Scene name"], start["Level index in game"], start["Easy"]));
		Dictionary<string, object> finish = Analytics.Events.Single(e => e.name == "FinishLevel").data;
		Assert.Equal(0, finish["Deaths number"]);
		Assert.InRange((float)finish["Time to finish"], 1f, 4f);
		Assert.Equal(0, FB.LoggedEvents.Single(e => e.name == "fb_mobile_level_achieved").parameters["fb_level"]);
		Assert.Single(FB.LoggedEvents, e => e.name == "fb_mobile_activate_app");
		// Un-pausing the app counts as a second activation.
		Engine.SetApplicationPause(false);
		Assert.Equal(2, FB.LoggedEvents.Count(e => e.name == "fb_mobile_activate_app"));
		Assert.Equal("mail", AnalyticsController.ParseQueryString("https://x.io/p?utm_source=mail&utm_medium=link")["utm_source"]);
	}

	[Fact]
	public void WorkSpacerStartsTheWorkersInTurn() {
		Play.Start();
		AdController ads = Grid.Instance.AdController;
		IAPController store = Grid.Instance.GetComponent<IAPController>();
		// Holds the first frame at which each worker finished, or -1 until then. The order is ads,
		// Facebook activation, store.
		int[] at = { -1, -1, -1 };
		for (int frame = 0; frame < 200; frame++) {
			bool[] done = { ads.IsWorkFinished, FB.LoggedEvents.Any(e => e.name == "fb_mobile_activate_app"), store.IsWorkFinished };
			for (int i = 0; i < 3; i++) {
				if (at[i] < 0 && done[i]) {
					at[i] = frame;
				}
			}
			Play.Do("wait 0.02");
		}
		// The store must finish at least 100 frames, about 2 s of game time, after the Facebook
		// activation.
		Assert.True(0 < at[0] && at[0] <= at[1] && at[1] + 100 <= at[2], string.Join(", ", at));
	}

	[Fact]
	public void DownloadedConditionsAreSavedAndUsedOnTheNextStart() {
		string data = NewData();
		StartWithAds(data, Conditions(4, 6, 8, 5, 1));
		Play.Do("quit");
		Play.Start(data: data);
		Play.Do("wait 1");
		AdController ads = Grid.Instance.AdController;
		Assert.Equal((4, 6, 8, 5, 1), (ads.playsBeforeFirstAd, ads.playsBetweenAds, ads.coinsForIncentivised, ads.coinsToRetry, ads.coinsForShield));
	}

	[Fact]
	public void PartialConditionsKeepTheSavedValuesAndClearTheDownloadedFlag() {
		string data = NewData();
		StartWithAds(data, Conditions(4, 6, 8));
		Play.Do("quit");
		// This JSON lacks most keys. The saved 4, 6 and 8 must survive, and the downloaded flag
		// must become false.
		StartWithAds(data, "{\"playsBeforeFirstAd\":9,\"playsBetweenAds\":9}");
		Assert.Equal((false, 4, 6, 8), (Saved.DidDownloadAdConfiguration, Saved.PlaysBeforeFirstAd, Saved.PlaysBetweenAds, Saved.CoinsForIncentivised));
		Play.Do("quit");
		Play.Start(data: data);
		Play.Do("wait 1");
		// With the flag cleared, the next start does not use the saved 4.
		Assert.Equal(3, Grid.Instance.AdController.playsBeforeFirstAd);
	}

	[Fact]
	public void InterstitialComesAfterTheFirstCountThenStrictlyAfterTheCountBetweenAds() {
		AdController ads = StartWithAds(NewData(), Conditions(2, 3));
		Play.Do("wait 4", "click PlayButton", "wait 3");
		// The first play already counts as one skipped ad.
		Assert.Equal(1, Saved.SkippedAdsSoFar);
		// With 2 and 3, the second call shows an ad. The next three calls are skipped, and the
		// sixth call shows the next ad.
		bool[] shown = Enumerable.Range(0, 6).Select(i => ads.TryToShowAd()).ToArray();
		Assert.Equal(new[] { false, true, false, false, false, true }, shown);
		Assert.Equal(2, Advertisement.Shown.Count);
		Assert.Single(Analytics.Events, e => e.name == "Interstitial");
		// After remove-ads is bought, no ad is shown and the skip count resets to 0.
		Play.Prefs.PurchasedRemoveAds = true;
		Assert.False(ads.TryToShowAd());
		Assert.Equal(0, Saved.SkippedAdsSoFar);
	}

	[Fact]
	public void LevelEventsNeedALoadedLevel() {
		Play.Start();
		Play.Do("wait 3");
		AnalyticsController analytics = Grid.Instance.AnalyticsController;
		// Only the intro is running here, so none of these calls may record anything apart from
		// the activation.
		analytics.StartLevel();
		analytics.FinishLevel();
		analytics.QuitLevel();
		analytics.Retry(AnalyticsController.ContinueTypes.Restart);
		analytics.UseShield(AnalyticsController.ShieldType.Coin);
		Assert.Empty(Analytics.Events);
		Assert.DoesNotContain(FB.LoggedEvents, e => e.name != "fb_mobile_activate_app");
	}

	[Fact]
	public void RetryEventIsNamedByDifficulty() {
		Play.Start();
		Play.Do("wait 4", "click PlayButton", "wait 3");
		PauseRetry();
		// Switching difficulty between retries changes the event suffix from Easy to Hard.
		PlayerPrefsHelper.DifficultyIsEasy = false;
		PauseRetry();
		var retries = Analytics.Events.Where(e => e.name.StartsWith("Retry")).ToArray();
		Assert.Equal(new[] { "Retry_Easy", "Retry_Hard" }, retries.Select(e => e.name));
		Assert.Equal(("Restart", "Tutorial1"), (retries[1].data["Continue"], retries[1].data["Scene name"]));
	}

	[Fact]
	public void ParseQueryStringRules() {
		Play.Start();
		// An empty string gives one empty key. In "t=a=b" the key t gets an empty value. A
		// repeated key keeps the last value.
		Assert.Equal(new Dictionary<string, string> { { "", "" } }, AnalyticsController.ParseQueryString(""));
		Assert.Equal("", AnalyticsController.ParseQueryString("x?t=a=b")["t"]);
		Assert.Equal("2", AnalyticsController.ParseQueryString("?a=1&a=2")["a"]);
	}
}
