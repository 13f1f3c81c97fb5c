/*
 * Decides when to show interstitial and rewarded Unity Ads videos from a restart counter kept in
 * the persistent configuration, and holds the coin amounts used around ads. Start loads thresholds
 * either from the built-in JSON string or from values saved after an earlier download.
 * StartWorking then fetches fresh JSON from adConditionsURL, and parseJson writes a successful
 * result to both the fields and the saved configuration. TryToShowAd is called per restart and
 * starts an interstitial once the counter passes the first-ad or between-ads threshold. Show
 * results come back through callbacks that notify the game UI and analytics.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using Teltavex.WorkSpacer;
using Prime31;

/// <summary>
/// Ad controller.
/// Shows ads when the player restarts the game a number of time.
/// </summary>
public class AdController : WorkSpacerWorker {
	
	/// <summary>
	/// Set only when this component wins registration with the Grid in Awake; a losing duplicate
	/// leaves it untouched.
	/// </summary>
	public static AdController instance;
	
	[Space(10)]
	public string adConditionsURL;
	/// <summary>
	/// Fallback JSON parsed at Start when no download has ever parsed successfully; replaced by the
	/// downloaded text.
	/// </summary>
	[Multiline]
	public string adConditionsString;
	
	// Parameters which can be overwritten by web file
	// number of restarts till first ad is shown
	public int playsBeforeFirstAd = 5;	
	// number of restarts between interstitial ads
	public int playsBetweenAds = 5;				
	// coins awarded for watching as choice an video (or online configurable coins for retry)
	public int coinsForIncentivised = 10;
	public int coinsToRetry = 3;
	public int coinsForShield = 2;
	
	// Local objects
	private SoundController soundController;
	private GameUIController gameUIController;
	private PlayerPrefsHelper playerPrefsHelper;
	private AnalyticsController analyticsController;

	private const string VideoAdID="video";
	private const string RewardedVideoAdID="rewardedVideo";

	void Awake()
	{
		// Registration fails when another AdController is already registered; then the first
		// AdController on this object is removed unless it is the registered one, and instance
		// stays as it was.
		if (!Grid.Instance.RegisterAdController(this))
		{
			AdController existingInstance=gameObject.GetComponent<AdController>();
			if (existingInstance!=null && existingInstance!=Grid.Instance.AdController)
			{
				Destroy(existingInstance);
			}
			return;
		}
		instance=Grid.Instance.AdController;
	}

	public override void StartWorking ()
	{
		StartCoroutine(RetrieveAdConditions());
		WorkFinished();
	}

	void Start ()
	{
		soundController=Grid.Instance.SoundController;
		gameUIController=Grid.Instance.GameUIController;
		playerPrefsHelper=Grid.Instance.PlayerPrefsHelper;
		analyticsController=Grid.Instance.AnalyticsController;

		// Needs playerPrefsHelper, so it must follow the lookups above.
		loadLocalAdConditions();
	}

	void loadLocalAdConditions()
	{
		if (playerPrefsHelper.PersistentConfiguration.DidDownloadAdConfiguration==false)
		{
			parseJson(adConditionsString);
		}
		else
		{
			useOldValuesFromPersistenConfiguration();
		}
	}

	IEnumerator RetrieveAdConditions()
	{
		if (Debug.isDebugBuild)
		{
			print ("AD CONTROLLER: Retrieving ad conditions from " + adConditionsURL + "...");
		}
		// Time.time makes each request URL differ, so a cached copy of the file is not reused.
		WWW www = new WWW(adConditionsURL + "?timestamp=" + Time.time);
		yield return www;
		if(www.isDone && www.text != string.Empty)
		{
			adConditionsString=www.text;
			// The flag follows the parse result, so text that fails to parse sends the next launch
			// back to the built-in string.
			playerPrefsHelper.PersistentConfiguration.DidDownloadAdConfiguration = parseJson(adConditionsString);
			if (Debug.isDebugBuild)
			{
				print ("AD CONTROLLER: retrieved json string:" + adConditionsString);
			}
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				print ("AD CONTROLLER: Retrieve failed from " + adConditionsURL + ", using old values");
			}
		}
		WorkFinished();
	}

	bool parseJson(string jsonString)
	{
		bool returnValue=false;
		//Parse the JSON
		System.Collections.Generic.Dictionary<string,object> decodedJson=Json.jsonDecode(jsonString) as System.Collections.Generic.Dictionary<string,object>;
		//Parse it
		try{

			// Each value must decode as a long for the cast to succeed. A missing key, another
			// type, or text that decodes to no object throws, which the catch turns into a false
			// result, while fields assigned before the throw keep their new values.
			playsBeforeFirstAd=(int)(long)decodedJson["playsBeforeFirstAd"];
			playsBetweenAds=(int)(long)decodedJson["playsBetweenAds"];
			coinsForIncentivised=(int)(long)decodedJson["coinsForIncetivisedAd"];
			coinsToRetry=(int)(long)decodedJson["coinsToRetry"];
			coinsForShield=(int)(long)decodedJson["coinsForShield"];

			// Some debugging messages
			string logString=string.Format("AD Manager: saving values: playsBeforeFirstAd={0} playsBetweenAds={1} coinsForIncentivised={2}",playsBeforeFirstAd,playsBetweenAds,coinsForIncentivised);
			LogTypeAndMessage(LogType.Log,logString);

			// Saving values to playerPrefs
			playerPrefsHelper.PersistentConfiguration.PlaysBeforeFirstAd=playsBeforeFirstAd;
			playerPrefsHelper.PersistentConfiguration.PlaysBetweenAds=playsBetweenAds;
			playerPrefsHelper.PersistentConfiguration.CoinsToRetry=coinsToRetry;
			playerPrefsHelper.PersistentConfiguration.CoinsForShield=coinsForShield;
			playerPrefsHelper.PersistentConfiguration.CoinsForIncentivised=coinsForIncentivised;
			returnValue=true;
		}
		catch{
			LogTypeAndMessage(LogType.Error,"e busit jsonul");
		}
		return returnValue;
	}

	void useOldValuesFromPersistenConfiguration()
	{
		playsBeforeFirstAd=playerPrefsHelper.PersistentConfiguration.PlaysBeforeFirstAd;
		playsBetweenAds=playerPrefsHelper.PersistentConfiguration.PlaysBetweenAds;
		coinsToRetry=playerPrefsHelper.PersistentConfiguration.CoinsToRetry;
		coinsForIncentivised=playerPrefsHelper.PersistentConfiguration.CoinsForIncentivised;
		coinsForShield=playerPrefsHelper.PersistentConfiguration.CoinsForShield;
	}

	/// <summary>
	/// Restarts left before the next interstitial is due: the active threshold minus the counter,
	/// kept within 0 to 100. For example, playsBeforeFirstAd 5 with 2 counted restarts gives 3, and
	/// 7 counted gives 0.
	/// </summary>
	public int PlaysBeforeAd
	{
		get
		{
			int remaining;
			
			if (!playerPrefsHelper.PersistentConfiguration.DidStartShowingAds)
			{
				remaining = playsBeforeFirstAd - playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar;
			}
			else
			{
				remaining = playsBetweenAds - playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar;
			}

			return Mathf.Clamp(remaining, 0, 100);
		}
		set
		{}
	}

	/// <summary>
	/// Counts one restart and returns whether an interstitial was started; buyers of ad removal get
	/// false before the counter moves.
	/// </summary>
	public bool TryToShowAd()
	{
		bool show = true;

		if(playerPrefsHelper.PurchasedRemoveAds)
			return false;

		bool isReady = Advertisement.IsReady(VideoAdID);
		
		// Count this one 
		playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar++;
		
		// Started showing ads? If not, then don't show until we reach our figure.
		if (playerPrefsHelper.PersistentConfiguration.DidStartShowingAds)
		{
			// Strictly greater: with playsBetweenAds 5 and the counter at 0 after a reset, the
			// sixth call is the first that can show. If no ad is ready, the counter keeps rising,
			// so the next ready call shows one.
			bool hasCountedEnough=playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar>playsBetweenAds;

			if(hasCountedEnough)
				analyticsController.Interstitial(isReady);
			
			isReady = isReady && hasCountedEnough;
			
		}
		else
		{
			if (playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar>playsBeforeFirstAd)
			{
				// Set once the first threshold is passed even if no ad is ready, so later calls
				// use playsBetweenAds with the counter still above it.
				playerPrefsHelper.PersistentConfiguration.DidStartShowingAds=true;
				isReady = isReady && show;
			}
			else
			{
				isReady=false;
			}
		}
		
		// Only show ad if we're supposed to, not premium, and an ad is loaded
		if (isReady)
		{
			if (Debug.isDebugBuild)
			{
				print ("AD CONTROLLER: Showing ad...");
			}
			
			// Reset skipped ad count - the next function may pause game play
			// and cause an immediate re-entry, which would show another ad before the previous one finishes!
			playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar = 0;
			ShowOptions options=new ShowOptions();
			options.resultCallback=HandleShowVideoAdResult;
			Advertisement.Show(VideoAdID,options);
		}

		return isReady;
	}

	public bool CanShowIncentivised()
	{
		// Readiness of the rewarded placement is returned as is; it is reported to analytics only
		// when the wallet holds fewer coins than the retry cost.
		bool isReady = Advertisement.IsReady(RewardedVideoAdID);

		// If retry coins > current wallet, don't analisys, because its not wanted
		if(playerPrefsHelper.TotalCurrency < playerPrefsHelper.PersistentConfiguration.CoinsToRetry)
			analyticsController.CanShowRewarded(isReady);
		
		return isReady;
	}

	public void ShowIncentivised()
	{
		ShowOptions options=new ShowOptions();
		options.resultCallback=HandleShowRewardedVideoAdResult;
		Advertisement.Show(RewardedVideoAdID,options);
		LogTypeAndMessage(LogType.Log,"Show incentivised ad");
		// A rewarded video also restarts the interstitial count.
		playerPrefsHelper.PersistentConfiguration.SkippedAdsSoFar = 0;
	}

	/// <summary>
	/// The game UI is notified after every result, a failed show included.
	/// </summary>
	void HandleShowVideoAdResult (ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			LogTypeAndMessage(LogType.Log,"Interstitial Video completed");
			break;
		case ShowResult.Skipped:
			LogTypeAndMessage(LogType.Log,"Interstitial Video was skipped");
			break;
		case ShowResult.Failed:
			LogTypeAndMessage(LogType.Error,"Interstitial Video failed to show");
			break;
		}
		
		// Notify the game
		gameUIController.AdFinishedShowing();
	}

	void HandleShowRewardedVideoAdResult (ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			LogTypeAndMessage(LogType.Log,"Video completed - Offer a reward to the player");
			gameUIController.IncentivisedAdEndedComplete(true);
			analyticsController.FinishedWatchingRewarded(true);
			break;
		case ShowResult.Skipped:
			LogTypeAndMessage(LogType.Warning,"Video was skipped - Do NOT reward the player");
			gameUIController.IncentivisedAdEndedComplete(false);
			analyticsController.FinishedWatchingRewarded(false);
			break;
		// A failed show denies the reward but sends nothing to analytics, unlike a skip.
		case ShowResult.Failed:
			LogTypeAndMessage(LogType.Error,"Video failed to show");
			gameUIController.IncentivisedAdEndedComplete(false);
			break;
		}
	}

	void LogTypeAndMessage(LogType logType,string message)
	{
		// Nothing is logged outside debug builds, and log types other than the three below are
		// dropped.
		if (Debug.isDebugBuild==false)
		{
			return;
		}

		string typeMessage="AD_MANAGER: "+message;
		
		switch(logType)
		{
			case LogType.Log:
				Debug.Log(typeMessage);
				break;
			
			case LogType.Warning:
				Debug.LogWarning(typeMessage);
				break;

			case LogType.Error:
				Debug.LogError(typeMessage);
				break;
		}
	}
}
