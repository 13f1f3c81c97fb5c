/*
 * Sends gameplay, ad and purchase events to Unity Analytics, and some of them to Facebook App
 * Events as well. Each level-related method reads the currently loaded level from
 * levelLoadingManager, builds a key/value payload, and sends it as a custom event; it returns
 * silently when no level is loaded. Facebook is activated when the worker starts and again each
 * time the app resumes from pause, initialising the SDK first if needed. Campaign data from a
 * dynamic link is pulled out of the URL's query string by ParseQueryString before being logged.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;
using Facebook.Unity;
using System.Text.RegularExpressions;

public class AnalyticsController : Teltavex.WorkSpacer.WorkSpacerWorker
{
    /// <summary>
    /// Names of these members reach analytics as text through ToString in Retry, so renaming one
    /// changes the logged value.
    /// </summary>
    public enum ContinueTypes
    {
        Restart,
        Coin,
        Ad,
        Menu
    }

    /// <summary>
    /// Logged by UseShield as its integer value: Gather is 0 and Coin is 1, so reordering the
    /// members changes the recorded data.
    /// </summary>
    public enum ShieldType
    {
        Gather,
        Coin
    }

    /// <summary>
    /// Assigned in Start from Grid; every level-related logging method dereferences it, so calling
    /// one before Start has run throws.
    /// </summary>
    private LevelLoadingManager levelLoadingManager;
    private Dictionary<string, object> deathDictionary;
    private string versionNumber;

    void Awake()
    {
        // When registration with Grid is refused, the component found here is destroyed unless
        // Grid holds it as its AnalyticsController. Start and the logging methods still rely on
        // levelLoadingManager having been set.
        if (!Grid.Instance.RegisterAnalyticsController(this))
        {
            AnalyticsController existingInstance = gameObject.GetComponent<AnalyticsController>();
            if (existingInstance != null && existingInstance != Grid.Instance.AnalyticsController)
            {
                Destroy(existingInstance);
            }
            return;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Read here rather than in Awake, so Grid's LevelLoadingManager only has to be available
        // by the first frame.
        levelLoadingManager = Grid.Instance.LevelLoadingManager;
        deathDictionary = new Dictionary<string, object>();
        versionNumber = Application.version;
    }

    public override void StartWorking()
    {
        FBActivate();
    }

    void FBActivate()
    {
        // A second activation after initialisation is simply another app-activation event; when
        // the SDK is not ready, activation waits for the Init callback.
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
        }
        else
        {
            // Initialize the Facebook SDK
            FB.Init(delegate ()
            {
                // Signal an app activation App Event
                FB.ActivateApp();
            });
        }
    }

    /// <summary>
    /// Logs the level's index, scene name and whether the easy difficulty is set.
    /// </summary>
    public void StartLevel()
    {
        LevelInfoSerialisable levelInfo = levelLoadingManager.CurrentlyLoadedLevel;
        if (levelInfo == null)
            return;
        int levelIndex = levelInfo.levelIndexInGame;
        string sceneName = levelInfo.SceneName;

        string levelString = "StartLevel";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Level index in game", levelIndex);
        eventData.Add("Scene name", sceneName);
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);

        Analytics.CustomEvent(levelString, eventData);
    }

    public void FinishLevel()
    {
        LevelInfoSerialisable levelInfo = levelLoadingManager.CurrentlyLoadedLevel;
        if (levelInfo == null)
            return;
        // Time, index, scene and death count are all read before any event is built, so both
        // services report the same level.
        float timeTheLevelWasFinished = levelLoadingManager.CurrentLeveltime;
        int levelIndex = levelInfo.levelIndexInGame;
        string sceneName = levelInfo.SceneName;
        int deathsNumber = levelLoadingManager.avatarController.NumberOfDeaths;

        string currentDifficulty = PlayerPrefsHelper.DifficultyIsEasy ? "FinishLevel_Easy" : "FinishLevel_Hard";
        string fullDetail = "FinishLevel";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Time to finish", timeTheLevelWasFinished);
        eventData.Add("Level index in game", levelIndex);
        eventData.Add("Scene name", sceneName);
        eventData.Add("Deaths number", deathsNumber);
        eventData.Add("Total Play Time", PlayerPrefsHelper.TotalPlayTime);

        // The Unity event name stays the same for both difficulties.
        Analytics.CustomEvent(fullDetail, eventData);

        string logEventName = "fb_mobile_level_achieved";
        // A null value to sum logs the level-achieved event with no numeric value; only the level
        // index and description go with it.
        float? valueToSum = null;
        var fbLogEventParameters = new Dictionary<string, object>();
        fbLogEventParameters.Add("fb_description", "User Finished Level");
        fbLogEventParameters.Add("fb_level", levelIndex);
        FB.LogAppEvent(logEventName, valueToSum, fbLogEventParameters);
    }

    /// <summary>
    /// Also records the avatar's checkpoint index, showing how far into the level the player got
    /// before quitting.
    /// </summary>
    public void QuitLevel()
    {
        LevelInfoSerialisable levelInfo = levelLoadingManager.CurrentlyLoadedLevel;
        if (levelInfo == null)
            return;
        float timeInLevel = levelLoadingManager.CurrentLeveltime;
        int levelIndex = levelInfo.levelIndexInGame;
        string sceneName = levelInfo.SceneName;
        int deathsNumber = levelLoadingManager.avatarController.NumberOfDeaths;
        int checkpointIndex = levelLoadingManager.avatarController.CheckpointIndex;

        string quitLevel = "QuitLevel";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Time in level", timeInLevel);
        eventData.Add("Level index in game", levelIndex);
        eventData.Add("Scene name", sceneName);
        eventData.Add("Deaths number", deathsNumber);
        eventData.Add("Checkpoint index", checkpointIndex);
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);

        Analytics.CustomEvent(quitLevel, eventData);
    }

    /// <summary>
    /// Also records how the player chose to continue, taken from continueType.
    /// </summary>
    public void Retry(ContinueTypes continueType)
    {
        LevelInfoSerialisable levelInfo = levelLoadingManager.CurrentlyLoadedLevel;
        if (levelInfo == null)
            return;
        int levelIndex = levelInfo.levelIndexInGame;
        string sceneName = levelInfo.SceneName;
        float timeInLevel = levelLoadingManager.CurrentLeveltime;
        int deathsNumber = levelLoadingManager.avatarController.NumberOfDeaths;
        int checkpointIndex = levelLoadingManager.avatarController.CheckpointIndex;

        string continueTypeString = continueType.ToString();
        // The difficulty picks the event name instead of going in the payload, e.g. easy mode with
        // ContinueTypes.Coin sends "Retry_Easy" with Continue = "Coin".
        string retryString = PlayerPrefsHelper.DifficultyIsEasy ? "Retry_Easy" : "Retry_Hard";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Time in level", timeInLevel);
        eventData.Add("Level index in game", levelIndex);
        eventData.Add("Scene name", sceneName);
        eventData.Add("Deaths number", deathsNumber);
        eventData.Add("Continue", continueTypeString);
        eventData.Add("Checkpoint index", checkpointIndex);
        // The result is kept only so that debug builds can print whether the event was accepted.
        AnalyticsResult result = Analytics.CustomEvent(retryString, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS:" + result);
        }
    }

    public void UseShield(ShieldType shieldType)
    {
        LevelInfoSerialisable levelInfo = levelLoadingManager.CurrentlyLoadedLevel;
        if (levelInfo == null)
            return;
        int levelIndex = levelInfo.levelIndexInGame;

        // Cast to int so the payload carries a number rather than the enum name.
        int shieldTypeInt = (int)shieldType;
        string useShield = "UseShield";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Level index in game", levelIndex);
        eventData.Add("ShieldType", shieldTypeInt);
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);

        AnalyticsResult result = Analytics.CustomEvent(useShield, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS: Use Shield" + result);
        }
    }

    /// <summary>
    /// Always logs whether an interstitial was available; a Facebook content-view event with value
    /// 1 follows only when it was.
    /// </summary>
    public void Interstitial(bool available)
    {
        string interstitialString = "Interstitial";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Available", available);
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);

        AnalyticsResult result = Analytics.CustomEvent(interstitialString, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS: Interstitial" + result);
        }
        if (available)
        {
            string logEventName = "fb_mobile_content_view";
            float? valueToSum = 1;
            var fbLogEventParameters = new Dictionary<string, object>();
            fbLogEventParameters.Add("fb_description", "Watched Interstitial");
            FB.LogAppEvent(logEventName, valueToSum, fbLogEventParameters);
        }

    }

    /// <summary>
    /// Only Unity Analytics records this availability check; no Facebook event is sent.
    /// </summary>
    public void CanShowRewarded(bool available)
    {
        string rewardedString = "Rewarded";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Available", available);
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);

        AnalyticsResult result = Analytics.CustomEvent(rewardedString, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS: Rewarded" + result);
        }
    }

    /// <summary>
    /// Sends a Facebook content-view event with value 1 only when the rewarded ad was watched to
    /// the end.
    /// </summary>
    public void FinishedWatchingRewarded(bool didFinish)
    {
        string rewardedString = "Finished Rewarded";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);
        eventData.Add("Finished", didFinish);

        AnalyticsResult result = Analytics.CustomEvent(rewardedString, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS: Rewarded" + result);
        }
        if (didFinish)
        {
            string logEventName = "fb_mobile_content_view";
            float? valueToSum = 1;
            var fbLogEventParameters = new Dictionary<string, object>();
            fbLogEventParameters.Add("fb_description", "Watched Rewarded");
            FB.LogAppEvent(logEventName, valueToSum, fbLogEventParameters);
        }

    }

    /// <summary>
    /// IAPResult goes into both payloads unchanged and into the Facebook description, e.g.
    /// "Success" becomes "Purchased Success".
    /// </summary>
    public void IAPProcessedWithResult(string IAPResult)
    {
        string rewardedString = "Finished Rewarded";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("Easy", PlayerPrefsHelper.DifficultyIsEasy);
        eventData.Add("Result", IAPResult);

        // Sent under the event name held in rewardedString, the same name FinishedWatchingRewarded
        // uses.
        AnalyticsResult result = Analytics.CustomEvent(rewardedString, eventData);
        if (Debug.isDebugBuild)
        {
            Debug.Log("ANALYTICS: Processed IAP " + IAPResult);
        }

        string logEventName = "fb_mobile_purchase";
        // A value to sum of 0 logs the purchase event without a price.
        float? valueToSum = 0;
        var fbLogEventParameters = new Dictionary<string, object>();
        fbLogEventParameters.Add("fb_description", "Purchased " + IAPResult);
        FB.LogAppEvent(logEventName, valueToSum, fbLogEventParameters);

    }

    public void PlayerDied(Vector3 position)
    {

    }

    /// <summary>
    /// Runs with false when the app returns to the foreground, so each resume counts as an app
    /// activation.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (!isPaused)
        {
            FBActivate();
        }
    }

    /// <summary>
    /// Logs the UTM campaign, medium and source from a link URL, keeping only the keys that are
    /// present and non-empty.
    /// </summary>
    void sendDynamiLinkEvent(string UrlString)
    {
        Dictionary<string, string> queryDict = ParseQueryString(UrlString);
        string campaign;
        // TryGetValue leaves campaign null when the key is absent, which the IsNullOrEmpty checks
        // below treat the same as an empty value.
        queryDict.TryGetValue(CAMPAIGN, out campaign);
        string medium;
        queryDict.TryGetValue(MEDIUM, out medium);
        string source;
        queryDict.TryGetValue(SOURCE, out source);

        bool sendEvent = false;

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        if (!string.IsNullOrEmpty(campaign))
            eventData.Add("Campaign", campaign);
        if (!string.IsNullOrEmpty(medium))
            eventData.Add("Medium", medium);
        if (!string.IsNullOrEmpty(source))
        {
            sendEvent = true;
            eventData.Add("Source", source);
        }
        // The event is sent only when a source is present; campaign and medium alone are not
        // logged, e.g. "?utm_source=mail&utm_medium=" sends Source = "mail" and leaves Medium out.
        if (sendEvent)
        {
            AnalyticsResult result = Analytics.CustomEvent("DynamicLink", eventData);
            if (Debug.isDebugBuild)
            {
                Debug.Log("ANALYTICS: DynamicLink" + result);
            }
        }
    }

    /// <summary>
    /// Key lookups are case-sensitive, so only these lower-case UTM names are matched.
    /// </summary>
    private const string CAMPAIGN = "utm_campaign";
    private const string MEDIUM = "utm_medium";
    private const string SOURCE = "utm_source";

    /// <summary>
    /// Splits the query part of url into a key/value map; a null url throws at Contains.
    /// </summary>
    public static Dictionary<string, string> ParseQueryString(string url)
    {
        Dictionary<string, string> queryParameters = new Dictionary<string, string>();
        // remove anything other than query string from url
        if (url.Contains("?"))
        {
            // Everything up to and including the first '?' is dropped; a url with no '?' is parsed
            // whole as a query string.
            url = url.Substring(url.IndexOf('?') + 1);
        }
        // A repeated key keeps its last value, so "a=1&a=2" gives a = 2. A value holding a second
        // '=' is dropped and its key maps to an empty string.
        foreach (string pair in Regex.Split(url, "&"))
        {
            // Keys and values are stored as written, with no percent-decoding.
            string[] singlePair = Regex.Split(pair, "=");
            if (singlePair.Length == 2)
            {
                queryParameters[singlePair[0]] = singlePair[1];
            }
            else
            {
                // A pair with no '=' maps its key to an empty string, e.g. "flag" gives flag = "",
                // and an empty url gives one entry with an empty key.
                queryParameters[singlePair[0]] = string.Empty;
            }
        }
        return queryParameters;
    }
}
