/*
 * Loads level scenes and carries play state across them, surviving scene changes as a single
 * registered instance. LoadLevel and the secret-level paths all build the loadLevel coroutine. It
 * starts an async load, polls it each frame, activates the new scene and wires up the avatar and
 * sound controller, then tells the UI through finishedLoading, no sooner than minimumLoadTime
 * after the load began. A portal pickup saves the checkpoint, portal position, shield strength,
 * accumulated time and consumable flags of the current scene before loading the secret level. The
 * return trip reloads that scene and reapplies the saved state, and the isLoading flag keeps these
 * loads from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SOPhys2D;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoadingManager : MonoBehaviour
{
	/// <summary>
	/// Stays null when Grid supplies no UI controller; Start takes that to mean it is running
	/// straight from a level scene, and the loading-screen calls are then skipped.
	/// </summary>
	GameUIController gameUIController;
	public AvatarController avatarController;
    [HideInInspector]
    // Meant to detect if this component was loaded from another level scene and thus does not need to load any other level scenes.
    public bool IsInLevelScene;

    /// <summary>
    /// Camera found beside the avatar after each load; its far clip plane is set to 0 when loading
    /// under the UI and to 40 by ShowLoadedLevel.
    /// </summary>
    Camera currentLevelCamera;

	/// <summary>
	/// Set at the start of loadLevel and cleared once the async operation is done; LoadLevel,
	/// loadSecretLevel and restoreToBeforeSecretLevel return early while it is set.
	/// </summary>
	bool isLoading = false;
    /// <summary>
    /// The scene of the current level, set to the active scene in Start or to the freshly loaded
    /// scene. It is used to unload the level, to name it for the return trip and to scan its root
    /// objects for consumables.
    /// </summary>
    Scene loadingSceneReference;
    IEnumerator loadSceneRoutine;
    /// <summary>
    /// This checkpoint, the portal position, shield strength, scene name and checkpoint flag below
    /// are captured at a portal pickup and read when the secret level loads or when the earlier
    /// level is reloaded.
    /// </summary>
    Vector3 checkpointPositionInLastLevel;
    Vector3 portalPositionInLastLevel;
    /// <summary>
    /// Handed to the avatar when it arrives in the secret level, then reset to 0, so a strength of
    /// zero means no shield is given.
    /// </summary>
    int shieldStrengthInLastLevel = 0;
    string lastSceneName;
    bool lastUseCheckpoints;
    /// <summary>
    /// True from the moment the secret level finishes loading until the reloaded earlier level
    /// finishes loading; ResumeLevelBeforeSecretLevel does nothing unless it is set.
    /// </summary>
    [HideInInspector]
    public bool isPlayinSecretLevel;
    /// <summary>
    /// Set by loadSecretLevel before its load starts and cleared by loadLevel when that load
    /// completes, which is where the saved shield is handed over.
    /// </summary>
    [HideInInspector]
    public bool isLoadingSecretLevel;
    /// <summary>
    /// Chooses the return path: true resumes at the saved checkpoint when checkpoints were in use,
    /// false replays the portal exit at the saved portal position.
    /// </summary>
    [HideInInspector]
    public bool playerDiedInSecretLevel;

    public LevelInfoSerialisable CurrentlyLoadedLevel;
    /// <summary>
    /// Play time from earlier segments of the same level, added to on each secret-level trip and
    /// return. For example, 30 s before the portal and 12 s in the secret level give 42 s once
    /// back, plus the avatar's time from there.
    /// </summary>
    float previousLeveltime;

    /// <summary>
    /// Example: a load starting at Time.time 10 with minimumLoadTime 1 may not close its loading
    /// screen before 11.
    /// </summary>
    float earliestLoadingEndTime;
    const float minimumLoadTime = 1.0f;

    SoundController cachedSoundController;

    /// <summary>
    /// One flag per component, in the order the scene's root objects and their children were
    /// scanned, inactive ones included; restoreConsumableStateBeforeSecretLevel reads them back in
    /// that same order.
    /// </summary>
    bool[] coinsWereConsumedInPreviousLevel;
    bool[] shieldsWereConsumedInPreviousLevel;
    bool[] secretPortalsWereUsedInPreviousLevel;


	/// <summary>
	/// Awake this instance.
	/// Editor Note: You must make editor scripts run in Awake for DontDestroyOnLoad to work!! The same rule 
	/// applies for prefabs loaded via Resources!!
	/// </summary>
	void Awake()
	{
        // If Grid refuses to register this instance, the whole GameObject is destroyed and
        // DontDestroyOnLoad is never reached.
        if (!Grid.Instance.RegisterLevelLoadingManager(this))
        {
            Destroy(gameObject);
            return;
        }

        // Keeping the component across scene loads lets the saved secret-level state and
        // accumulated time survive the unloading and reloading of level scenes.
        DontDestroyOnLoad(this);
	}

    void Start()
    {
        gameUIController = Grid.Instance.GameUIController;
        cachedSoundController = Grid.Instance.SoundController;

        // No UI controller means the level scene was opened by itself: the active scene becomes
        // the current level, the object named Player supplies the avatar, and level music starts
        // after minimumLoadTime.
        if (gameUIController == null)
        {
            IsInLevelScene = true;

            loadingSceneReference = SceneManager.GetActiveScene();

			var playerObj = GameObject.Find("Player");
            avatarController = playerObj.GetComponent<AvatarController>();

            cachedSoundController.AvatarTransform = playerObj.transform;

            DOVirtual.DelayedCall(minimumLoadTime, cachedSoundController.PlayLevelStartMusic);
		}
	}

	/// <summary>
	/// Determines if this instance is loading.
	/// </summary>
	/// <returns><c>true</c> if this instance is loading; otherwise, <c>false</c>.</returns>
	public bool IsLoading()
	{
		return isLoading;
	}

    /// <summary>
    /// Gets or sets the current leveltime.
    /// Editor Note: This property only works from the level scene, never from the UI scene!!
    /// </summary>
    /// <value>The current leveltime.</value>
    public float CurrentLeveltime
    {
        get
            {
                // Needs avatarController, which is only set while a level scene with a Player is
                // loaded.
                return previousLeveltime + avatarController.currentLevelPlayTime;
            }
            set
            {

            }
    }

    public bool ShowKeyForCurrentLevel()
    {
        bool show = false;
        // The key shows when no level is recorded as loaded, or when the loaded level's key is
        // still Available.
        if ((CurrentlyLoadedLevel != null && CurrentlyLoadedLevel.key == LevelConsumable.Available) || CurrentlyLoadedLevel == null)
        {
            show = true;
        }
        return show;
    }

    public void ConsumeKeyForCurrentLevel()
    {

        if (CurrentlyLoadedLevel == null)
        {
            Debug.LogError("LLM: no level currently loaded!");
            return;
        }
            
        CurrentlyLoadedLevel.key = LevelConsumable.Collected;
    }

	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <param name="levelInfo">Level info.</param>
	public void LoadLevel(LevelInfoSerialisable levelInfo)
	{
		if (isLoading)
		{
			Debug.Log("Double loading call!");
			return;
		}
        // A fresh level starts its time at zero; only the secret-level paths add to
        // previousLeveltime.
        previousLeveltime = 0;

		string sceneName;
        // Easy difficulty loads the level's SceneNameEasy; otherwise SceneName is used.
        if (PlayerPrefsHelper.DifficultyIsEasy) {
            sceneName = levelInfo.SceneNameEasy;
        }  
        else
        {
            sceneName = levelInfo.SceneName;
        }

        loadSceneRoutine = loadLevel(sceneName);
        // The earliest moment the loading screen may close; finishedLoading waits until then.
        earliestLoadingEndTime = Time.time + minimumLoadTime;

		StartCoroutine(loadSceneRoutine);
        // StartCoroutine runs loadLevel up to its first yield before returning, so isLoading is
        // already true here while the scene is still loading.
        CurrentlyLoadedLevel = levelInfo;
	}

    public void ReloadLevel()
    {

        // Reloads the active scene synchronously by name, leaving this component's loading flags
        // and saved state untouched.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

    public bool ResumeLevelBeforeSecretLevel(bool playerDied = true)
    {
        bool resume = false;
        // Only acts during a secret level and returns whether the reload of the earlier level was
        // started; playerDied is stored so that loadLevel can choose between checkpoint and
        // portal.
        if (isPlayinSecretLevel)
        {
            playerDiedInSecretLevel = playerDied;
            restoreToBeforeSecretLevel();
            resume = true;
        }
        return resume;
	}

    public void UnloadCurrentLevel()
    {
        // Both flags are cleared first so the next completed load is not handled as a trip into or
        // out of a secret level.
        isLoadingSecretLevel = false;
        isPlayinSecretLevel = false;
		unloadCurrentLevel();
    }

	/// <summary>
	/// Loads the level coroutine.
	/// </summary>
	/// <returns>The level.</returns>
	/// <param name="sceneName">Scene name.</param>
	private IEnumerator loadLevel(string sceneName)
	{

		isLoading = true;

        AsyncOperation op;

        // From the UI scene the level loads additively so the UI scene stays. From a level scene a
        // single-mode load replaces the current scene, which is why unloadCurrentLevel only
        // unloads in the UI case.
        if (!IsInLevelScene)
        {
            // Starting from main menu, don't unload the current scene
            op = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		} 
        else 
        {
            op = SceneManager.LoadSceneAsync(sceneName);
        		}
        
        // Polls once per frame; the body below runs once, since isLoading is cleared inside it and
        // the loop ends after the next yield.
        while (isLoading)
        {
            if (op.isDone)
            {
                isLoading = false;

                loadingSceneReference = SceneManager.GetSceneByName(sceneName);
                // The new scene is made active so later lookups and newly created objects belong
                // to it.
                SceneManager.SetActiveScene(loadingSceneReference);

                // The avatar is found here by the Player tag, while Start looks it up by the name
                // Player.
                GameObject avatarGO = GameObject.FindGameObjectWithTag("Player");
                if (avatarGO != null)
                {
                    avatarController = avatarGO.GetComponent<AvatarController>();

                    cachedSoundController.AvatarTransform = avatarGO.transform;

                    // Back from a secret level: the flag goes off, consumables are restored, and
                    // the avatar is placed according to how the trip ended.
                    if (isPlayinSecretLevel)
                    {
                        isPlayinSecretLevel = false;

                        // Invoke calls restoreConsumableStateBeforeSecretLevel by its name 0.05 s
                        // later, so renaming that method breaks this without a compile error.
                        Invoke("restoreConsumableStateBeforeSecretLevel", 0.05f);

                        if (lastUseCheckpoints)
                        {
                            avatarController.EnableCheckpointAtPosition(checkpointPositionInLastLevel);
                        }

                        // A death with checkpoints resumes at the saved checkpoint, a survived
                        // trip replays the portal exit at the saved portal, and a death without
                        // checkpoints takes neither branch.
                        if (playerDiedInSecretLevel && lastUseCheckpoints)
                        {
                            avatarController.ResumeAfterSecretLevelWithCheckpoint(checkpointPositionInLastLevel);
                        }
                        else if (!playerDiedInSecretLevel)
                        {
                            avatarController.StartFromPortalWithAnimation(portalPositionInLastLevel, true);
                        }                                                   

                    }

                    // Arrival in the secret level: the saved shield is handed over and zeroed, and
                    // isPlayinSecretLevel takes over from isLoadingSecretLevel.
                    if (isLoadingSecretLevel)
                    {

                        if (shieldStrengthInLastLevel > 0)
                        {
                            avatarController.StartHoldingShield(shieldStrengthInLastLevel);
                        }

                        isLoadingSecretLevel = false;
                        isPlayinSecretLevel = true;
                        shieldStrengthInLastLevel = 0;
                        avatarController.StartFromPortalWithAnimation(Vector3.zero, false);
                    }

                    // The camera is searched under the avatar's parent, so the Player object must
                    // have a parent that holds the level camera.
                    currentLevelCamera = avatarGO.transform.parent.GetComponentInChildren<Camera>();
                    if (!IsInLevelScene)
                    {
                        // With the far clip plane at 0 the level renders nothing behind the
                        // loading screen until ShowLoadedLevel restores it.
                        currentLevelCamera.farClipPlane = 0;
                    }
                }

                finishedLoading();
            }
            yield return 0;
        }

	}

    void finishedLoading()
    {
        // If the earliest end time has already passed, the UI is told at once. Otherwise the call
        // is delayed by the remainder; an end time of 11 at Time.time 10.4 delays it by 0.6 s.
        // Without a UI controller nothing is signalled.
        if (earliestLoadingEndTime < Time.time)
        {
            // Immediately stop the transition animation

            if (gameUIController != null)
            {
                gameUIController.LevelLoaderFinishedWorking();
            }

		} 
        else 
        {
            float delay = earliestLoadingEndTime - Time.time;

            if (gameUIController != null)
            {
                DOVirtual.DelayedCall(delay, () =>
                {
                    gameUIController.LevelLoaderFinishedWorking();
                });
            }
        }


    }

    public void ShowLoadedLevel()
    {
        // Relies on currentLevelCamera and avatarController from the last completed load.
        currentLevelCamera.farClipPlane = 40;
        cachedSoundController.PlayLevelStartMusic();
        avatarController.StartPlayingLevel();
    }

    void unloadCurrentLevel()
    {
        // Only a still-loaded level is cleared; references to its avatar are dropped because they
        // go with the scene.
        if (loadingSceneReference.isLoaded)
        {
            avatarController = null;
            cachedSoundController.AvatarTransform = null;
            // A paused avatar (timeScale 0) goes with its scene: time must run for the next level.
            Time.timeScale = 1f;

            // Only in the UI-scene case is the scene unloaded here; in a level scene the next
            // single-mode load replaces it.
            if (!IsInLevelScene)
            {
                SceneManager.UnloadSceneAsync(loadingSceneReference);
            }
		}
    }

    public void AvatarPickedUpPortal(Vector3 lastActivatedCheckpointPosition, Vector3 portalPosition, int shieldStrength, LevelInfo levelInfo, bool useCheckpoints = false)
    {
        // The pickup paused the avatar (timeScale 0) and that avatar goes with its scene: time must
        // run again for the trip (loadSecretLevel waits for a fixed step) and the next level.
        Time.timeScale = 1f;
        // Stored on every pickup, but only read when a secret level finishes loading.
        shieldStrengthInLastLevel = shieldStrength;

        // A portal taken inside a secret level leads back to the saved level rather than to
        // levelInfo.
        if (isPlayinSecretLevel)
        {
            if (gameUIController != null)
            {
                TweenCallback callBack = () =>
                { ResumeLevelBeforeSecretLevel(false); };
                
                gameUIController.GoToSecretLevelInAnimation(callBack);
            } 
            else
            {
                ResumeLevelBeforeSecretLevel(false);
            }
        }
        else
        {
            // The return trip needs the current scene's name and positions, so they are saved
            // before any unload.
            lastSceneName = loadingSceneReference.name;
            lastUseCheckpoints = useCheckpoints;
            checkpointPositionInLastLevel = lastActivatedCheckpointPosition;
            portalPositionInLastLevel = portalPosition;

            // With a UI controller the load waits for the secret-level transition animation to
            // call back; without one it starts at once.
            if (gameUIController != null)
            {
                TweenCallback callBack = () =>
                { startSecretLevelLoadingCoroutine(levelInfo); };
                
                gameUIController.GoToSecretLevelInAnimation(callBack);
            } 
            else
            {
                startSecretLevelLoadingCoroutine(levelInfo);
            }
            
		}

    }

    public void startSecretLevelLoadingCoroutine(LevelInfo levelInfo)
    {
        StartCoroutine(loadSecretLevel(levelInfo));
	}

	private IEnumerator loadSecretLevel(LevelInfo levelInfo)
	{
        if (isLoading)
        {
            Debug.Log("Double loading call!");
            yield break;
        }

        yield return new WaitForFixedUpdate();

        // Order matters here. Consumables are saved while the current scene is still loaded,
        // because saving scans its root objects and reads the avatar's play time, and only after
        // that is the scene unloaded.
        playerDiedInSecretLevel = false;
        saveConsumablesStateBeforeSecretLevel();
		unloadCurrentLevel();
        isLoadingSecretLevel = true;

        // A secret level uses its single sceneName, with no easy variant.
        string sceneName = levelInfo.sceneName;
        earliestLoadingEndTime = Time.time + minimumLoadTime;

        loadSceneRoutine = loadLevel(sceneName);

        StartCoroutine(loadSceneRoutine);

        SecretLevelScheduler.ResetTimeSinceSecretLevel();
    }

    void restoreToBeforeSecretLevel()
    {

        if (isLoading)
        {
            Debug.Log("Double loading call!");
            return;
        }

        // The avatar's time is added before unloading, because unloadCurrentLevel drops the avatar
        // reference.
        previousLeveltime += avatarController.currentLevelPlayTime;
        unloadCurrentLevel();

        loadSceneRoutine = loadLevel(lastSceneName);

        StartCoroutine(loadSceneRoutine);
    }

    void saveConsumablesStateBeforeSecretLevel()
    {
        previousLeveltime += avatarController.currentLevelPlayTime;

        List<CoinController> coins = new List<CoinController>();
        List<ShieldPickUpHelper> shields = new List<ShieldPickUpHelper>();
        List<SecretLevelPortal> secretPortals = new List<SecretLevelPortal>();

        GameObject[] rootGameObjects = loadingSceneReference.GetRootGameObjects();
        // Components are collected per root object, children included even when inactive, and this
        // fixes the order the saved flags follow.
        for (int i = 0; i < loadingSceneReference.rootCount; i++)
        {
            // Keep children enabled so that you can access the inactive coins
            coins.AddRange(rootGameObjects[i].GetComponentsInChildren<CoinController>(true));
            shields.AddRange(rootGameObjects[i].GetComponentsInChildren<ShieldPickUpHelper>(true));
            secretPortals.AddRange(rootGameObjects[i].GetComponentsInChildren<SecretLevelPortal>(true));
        }

        coinsWereConsumedInPreviousLevel = new bool[coins.Count];
        shieldsWereConsumedInPreviousLevel = new bool[shields.Count];
        secretPortalsWereUsedInPreviousLevel = new bool[secretPortals.Count];

        for (int i = 0; i < coins.Count; i++)
        {
            coinsWereConsumedInPreviousLevel[i] = coins[i].isConsumed;
        }

        for (int i = 0; i < shields.Count; i++)
        {
            shieldsWereConsumedInPreviousLevel[i] = shields[i].isConsumed;
        }

        for (int i = 0; i < secretPortals.Count; i++)
        {
            secretPortalsWereUsedInPreviousLevel[i] = secretPortals[i].IsUsed;
        }
    }

    void restoreConsumableStateBeforeSecretLevel()
    {

        // Each cursor runs across all root objects, so the reloaded scene must yield the same
        // components in the same order and number as when they were saved.
        int coinArrayPosition = 0;
        int shieldArrayPosition = 0;
        int portalArrayPosition = 0;

        GameObject[] rootGameObjects = loadingSceneReference.GetRootGameObjects();
        for (int i = 0; i < loadingSceneReference.rootCount; i++)
        {
            var coins = rootGameObjects[i].GetComponentsInChildren<CoinController>(true);

            for (int l = 0; l < coins.Length; l++)
            {
                if (coinsWereConsumedInPreviousLevel[coinArrayPosition++])
                {
                    coins[l].Disable();
                }
            }

            var shields = rootGameObjects[i].GetComponentsInChildren<ShieldPickUpHelper>(true);

            for (int l = 0; l < shields.Length; l++)
            {
                if (shieldsWereConsumedInPreviousLevel[shieldArrayPosition++])
                {
                    shields[l].Disable();
                }
            }

            var portals = rootGameObjects[i].GetComponentsInChildren<SecretLevelPortal>(true);

            for (int l = 0; l <portals.Length; l++)
            {
                if (secretPortalsWereUsedInPreviousLevel[portalArrayPosition++])
                {
                    // Portals that were used before the trip are marked used again through
                    // UsePortal(true).
                    portals[l].UsePortal(true);
                }
            }



        }
	}

}
