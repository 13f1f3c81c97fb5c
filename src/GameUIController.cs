/*
 * Runs every menu and in-level screen of the game as a state machine over UIStates, where the
 * Enter, Tick and Exit methods named after each state run as currentState changes. Start caches
 * the shared services, runs the init methods in a fixed order, plays the intro and then sets the
 * initial state to Start. Button handlers switch state or ask the level loader, sound, ad,
 * analytics and purchase controllers to act. Moving into or out of a level goes through spike
 * tween sequences: upDownSpikesIn covers the screen and runs a callback that unloads or loads, and
 * upDownSpikesOut uncovers it. The world and level indices picked in World Select, the run's coin
 * counter and the screenIsBlack flag are shared across these states, and Finish and the Escape key
 * depend on them.
 */
using System;
using Prime31.StateKitLite;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;


/// <summary>
/// By the time an Exit method runs, currentState already holds the state being entered, and the
/// Exit methods rely on that to decide what to hide; previousState is what Settings and Shop go
/// back to.
/// </summary>
public class GameUIController : StateKitLite<UIStates>
{
    /// <summary>
    /// Set in Start; every handler below uses these and assumes Start has already run.
    /// </summary>
    private PlayerPrefsHelper playerPrefsHelper;
    private LevelLoadingManager levelLoadingManager;
    private AdController adCondtoller;
    private AnalyticsController analyticsController;

    #region StartView
    [Header("Start")]
    public GameObject StartView;

    public GameObject CharacterSquashedGO;

    public RectTransform TitleRT;
    public RectTransform ArcadeRT;
    public RectTransform BackgroundRT;
    public RectTransform CharacterRT;

    public Animator CharacterAnimator;

    public Button SettingsButton;
    public Button ShopButton;
    public Button PlayButton;

    public Image ChainImage;


    /// <summary>
    /// Rest positions recorded by initStartView, so the intro and World Select slides can return
    /// each piece to its layout position.
    /// </summary>
    private float initialBGY;
    private float initialTitleY;
    private float initialArcadeY;
    /// <summary>
    /// Filled by playIntroAnimation from this object's rect, and reused by every later slide, the
    /// spike transitions and the preloader; until the intro has run they stay at zero.
    /// </summary>
    private float screenHeight;
    private float screenWidth;
    private Vector2 initialCharacterPos;

    /// <summary>
    /// Holds the intro timeline and is later reused by the slide into World Select; Start_Exit
    /// completes whichever of the two is still running.
    /// </summary>
    private Sequence startAnimationSequence;

    /// <summary>
    /// Set when a level button is clicked and advanced by loadNextLevelOrGoToNextWorld;
    /// Finish_Enter and the unlock calls read them to find the level just played.
    /// </summary>
    private int currentWorldIndex = 0;
    private int currentLevelIndex = 0;

    /// <summary>
    /// Turns back on the title pieces that Start_Exit or the slide into World Select may have
    /// switched off.
    /// </summary>
    void Start_Enter()
    {
        TitleRT.gameObject.SetActive(true);
        BackgroundRT.gameObject.SetActive(true);
        ArcadeRT.gameObject.SetActive(true);
        ChainImage.gameObject.SetActive(true);
    }

    void Start_Tick()
    {
    }

    void Start_Exit()
    {
        // Leaving Start before the intro ends jumps the sequence to its end so every piece sits at
        // its final layout, and the running character is hidden because the crash pose is no
        // longer played out.
        if (!startAnimationSequence.IsComplete())
        {
            startAnimationSequence.Complete();
            CharacterAnimator.gameObject.SetActive(false);
        }


        // Settings and Shop draw over the start art, so it stays visible behind them; World Select
        // keeps the title on because playStartToWorldSelectAnimation slides it away and then hides
        // it.
        if (currentState != UIStates.Settings && currentState != UIStates.Shop)
        {
            BackgroundRT.gameObject.SetActive(false);
            ArcadeRT.gameObject.SetActive(false);
            ChainImage.gameObject.SetActive(false);
            CharacterSquashedGO.SetActive(false);

            if (currentState != UIStates.WorldSelect)
            {
                TitleRT.gameObject.SetActive(false);
            }
        }

        // Stops the run loop in case the player left during the window between the intro's
        // run-start and run-stop callbacks.
        cachedSoundController.IntroRunStop();
    }

    public void Start_OnPlayClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        // willLoadTutorialLevel starts the tutorial load itself and returns true when it did; only
        // a player with no tutorial left to load goes on to World Select.
        if (!willLoadTutorialLevel())
        {
            currentState = UIStates.WorldSelect;
        }
    }

    public void Start_OnSettingsClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        currentState = UIStates.Settings;
    }

    public void Start_OnShopClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        currentState = UIStates.Shop;
    }

    /// <summary>
    /// The chain and squashed character stay hidden until shakeFromStart shows them at the end of
    /// the intro.
    /// </summary>
    void initStartView()
    {
        ChainImage.enabled = false;
        CharacterSquashedGO.SetActive(false);
        initialBGY = BackgroundRT.anchoredPosition.y;
        initialArcadeY = ArcadeRT.anchoredPosition.y;
        initialTitleY = TitleRT.anchoredPosition.y;
        initialCharacterPos = CharacterRT.anchoredPosition;
    }

    /// <summary>
    /// Timeline with finishAnimStart at 1.3s: background and arcade rise from below and shrink from
    /// 1.2 to 1.0 over 0–1.3s; the character runs in over 1.3–2.5s; the run sound starts at 1.5s;
    /// at 2.3s the sound stops, the crash plays and the title drops in over 0.2s, after which
    /// shakeFromStart runs.
    /// </summary>
    void playIntroAnimation()
    {
        // The sizes come from this object's RectTransform, so they are in canvas units rather than
        // pixels.
        RectTransform parentRect = gameObject.GetComponent<RectTransform>();
        screenHeight = parentRect.rect.height;
        screenWidth = parentRect.rect.width;

        // cachedSoundController is assigned in initSettings, which Start calls before this method.
        cachedSoundController.Init();

        float finishAnimStart = 1.3f;
        startAnimationSequence = DOTween.Sequence();

        // The background starts half a screen height below its rest y and is tweened back up to
        // it.
        BackgroundRT.anchoredPosition = new Vector2(0, initialBGY - screenHeight / 2);
        BackgroundRT.localScale = new Vector2(1.2f, 1.2f);


        // A blendable scale-by adds to the current scale: starting from 1.2 and adding -0.2 gives
        // 1.0.
        startAnimationSequence.Append(BackgroundRT.DOBlendableScaleBy(new Vector3(-0.2f, -0.2f, 0), finishAnimStart)
            .SetEase(Ease.InOutQuad));
        startAnimationSequence.Join(BackgroundRT.DOAnchorPosY(initialBGY, finishAnimStart)
            .SetEase(Ease.InOutQuad));

        ArcadeRT.anchoredPosition = new Vector2(0, initialArcadeY - screenHeight * 0.47f);
        ArcadeRT.localScale = new Vector2(1.2f, 1.2f);
        startAnimationSequence.Join(ArcadeRT.DOAnchorPosY(initialArcadeY, finishAnimStart)
            .SetEase(Ease.InOutQuad));
        startAnimationSequence.Join(ArcadeRT.DOBlendableScaleBy(new Vector3(-0.2f, -0.2f, 0), finishAnimStart)
            .SetEase(Ease.InOutQuad));

        // The character starts 0.8 screen widths left of its rest spot and runs back to it in a
        // straight line.
        CharacterRT.anchoredPosition = initialCharacterPos - new Vector2(screenWidth * 0.8f, 0);
        CharacterAnimator.Play("MenuRun");
        
        // Inserted at the absolute time 1.3s, the moment the background rise ends, rather than
        // appended.
        startAnimationSequence.Insert(finishAnimStart, CharacterRT.DOAnchorPosX(initialCharacterPos.x, 1.2f).SetEase(Ease.Linear));
        startAnimationSequence.InsertCallback(finishAnimStart + 0.2f, () =>
        {
            cachedSoundController.IntroRunStart();
        });
        startAnimationSequence.InsertCallback(finishAnimStart + 1, () =>
        {
            cachedSoundController.IntroRunStop();
            cachedSoundController.IntroCrash();
        });

        // The title starts one screen height above its rest y and lands in 0.2s; its OnComplete
        // starts the shake.
        TitleRT.localPosition = new Vector2(0, initialTitleY + screenHeight);
        startAnimationSequence.Insert(finishAnimStart + 1, TitleRT.DOAnchorPosY(initialTitleY, 0.2f)
            .SetEase(Ease.OutFlash)
            .OnComplete(shakeFromStart));
    }

    /// <summary>
    /// The crash frame: shows the chain and squashed character, hides the animated runner, shakes
    /// the art 30 units for 0.5s and the three buttons 10 units for 1s.
    /// </summary>
    void shakeFromStart()
    {
        ChainImage.enabled = true;
        CharacterSquashedGO.SetActive(true);
        CharacterAnimator.gameObject.SetActive(false);

        ArcadeRT.DOShakePosition(0.5f, 30f, 50);
        BackgroundRT.DOShakePosition(0.5f, 30f, 50);
        TitleRT.DOShakePosition(0.5f, 30f, 50);
        SettingsButton.GetComponent<RectTransform>().DOShakePosition(1f, 10f);
        ShopButton.GetComponent<RectTransform>().DOShakePosition(1f, 10f);
        PlayButton.GetComponent<RectTransform>().DOShakePosition(1f, 10f);
    }

    #endregion


    #region WorldSelectView

    [Header("World Select")]
    public GameObject WorldTitle;
    public Text TotalCurrencyLabel;
    public Text TotalShieldsLabel;
    public Text WorldStarsLabel;
    public Text WorldKeysLabel;
    public Text AdCountdownLabelWS;
    public GameObject WorldSelectView;
    public GameObject PrevWorldBtn;
    public GameObject NextWorldBtn;
    public GameObject PrevCharBtn;
    public GameObject NextCharBtn;
    public GameObject PurchaseCharBtn;
    public ScrollRectSnapHelper WorldScrollRect;
    public ScrollRectSnapHelper PlayerScrollRect;

    public RectTransform SettingsCompRT;
    public RectTransform ShopButtonRT;

    public Color DisabledLevelBtnTextColor;
    public Color buttonLightYellowTextColor;

    public GameObject[] HardOverlayGameObjects;

    public Sprite BtnBgEasyForest;
    public Sprite BtnBgHardForest;
    public Sprite BtnBgEasyDungeon;
    public Sprite BtnBgHardDungeon;

    /// <summary>
    /// Index of the world page on screen; updateStats counts keys and stars for this world.
    /// </summary>
    private int currentWorldPanelIndex = 0;

    /// <summary>
    /// Set by updatePurchaseButtonForIndex to the character on the current page;
    /// WorldSelect_OnPurchaseClick buys this one.
    /// </summary>
    private CharacterInfo currentlySelectedCharacter;
    private Transform worldButtonsHolder;

    /// <summary>
    /// GetComponentsInChildren puts WorldTitle's own RectTransform at index 0, so the title image
    /// for world i sits at index i + 1.
    /// </summary>
    private RectTransform[] titleImageRectTransforms;
    private RectTransform currentTitleRectTransform;
    private RectTransform shopBtnRT;
    private RectTransform worldScrollRT;
    private RectTransform playerScrollRT;

    private Sequence titleSequence;
    /// <summary>
    /// A third of the screen resolution height in integer division, e.g. 1920 / 3 = 640; hidden
    /// titles are parked this far above their shown y of 0.
    /// </summary>
    private float worldTitleYOffset;
    private float settingsCompYInitialY;
    private float shopBtnInitialY;
    private float worldScrollRTInitialX;
    private float playerScrollRTInitialX;

    /// <summary>
    /// Set by playStartToWorldSelectAnimation and not set back to false anywhere in this class, so
    /// the slide plays only the first time World Select is entered.
    /// </summary>
    private bool backgroundIsInWorldSelectPosition = false;

    /// <summary>
    /// Scene-side world data (panels, level text colors, tutorial levels), indexed the same way as
    /// PersistentConfiguration.GameWorlds.
    /// </summary>
    private PersistentConfigurationHolder persistentConfigHolder;

    private Scene currentLevel;

    /// <summary>
    /// Refreshes buttons, coin display and stats, then jumps both scrollers to the saved character
    /// and world pages.
    /// </summary>
    void WorldSelect_Enter()
    {
        BackgroundRT.gameObject.SetActive(true);
        ArcadeRT.gameObject.SetActive(true);

        WorldSelectView.SetActive(true);
        updateWorldSelectView();
        updateRetryCoinDisplay();
        updateStats();
        // The drag-ended handlers are called directly so the arrows, title, stats and purchase
        // button match the pages being jumped to.
        int indexForAvatar = CharacterPersistenceHelper.instance.getScreenIndexForId(PlayerPrefsHelper.AvatarId);
        OnPlayerSelectPanelDragEnded(indexForAvatar);
        PlayerScrollRect.GoToScreen(indexForAvatar, true);

        // Goes through the same page-change handler as a drag, which also writes the world index
        // back to the saved preferences.
        WorldScrollRect.GoToScreen(PlayerPrefsHelper.WorldIndex, true);
        OnLeveSelectPanelDragEnded(PlayerPrefsHelper.WorldIndex);

        if (!backgroundIsInWorldSelectPosition)
        {
            playStartToWorldSelectAnimation();            
        }
    }

    void WorldSelect_Tick()
    {
    }

    void WorldSelect_Exit()
    {
        // Settings and Shop are overlays, so the background and arcade stay on for them.
        WorldSelectView.SetActive(false);

        if (currentState != UIStates.Settings && currentState != UIStates.Shop)
        {
            BackgroundRT.gameObject.SetActive(false);
            ArcadeRT.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Caches the rest positions used by the World Select slide, parks every world title above view
    /// and attaches a click listener to each level button of every world except the last one.
    /// </summary>
    void initWorldSelectView()
    {
        WorldSelectView.SetActive(false);
        persistentConfigHolder = GetComponent<PersistentConfigurationHolder>();
        worldTitleYOffset = Screen.currentResolution.height / 3;
        settingsCompYInitialY = SettingsCompRT.anchoredPosition.y;
        shopBtnInitialY = ShopButtonRT.anchoredPosition.y;
        worldScrollRT = WorldScrollRect.gameObject.GetComponent<RectTransform>();
        playerScrollRT = PlayerScrollRect.gameObject.GetComponent<RectTransform>();
        titleImageRectTransforms = WorldTitle.GetComponentsInChildren<RectTransform>();
        // Starts at 1 to skip WorldTitle itself; each title image is moved up by worldTitleYOffset
        // so none shows until updateWoldSelectTitle brings one down.
        for (int i = 1; i < titleImageRectTransforms.Length; i++)
        {
            titleImageRectTransforms[i].localPosition = new Vector2(titleImageRectTransforms[i].localPosition.x, titleImageRectTransforms[i].localPosition.y + worldTitleYOffset);
        }


        // The last world is excluded because its panel is the bonus panel that the Last Panel
        // block of updateWorldSelectView wires up.
        for (int i = 0; i < playerPrefsHelper.PersistentConfiguration.GameWorlds.Length - 1; i++)
        {
            WorldInfoSerializable world = playerPrefsHelper.PersistentConfiguration.GameWorlds[i];
            Transform worldPanel = persistentConfigHolder.GameWorlds[i].WorldPanel;
            if (world != null)
            {
                for (int j = 0; j < worldPanel.childCount; j++)
                {
                    Button button = worldPanel.GetChild(j).GetComponent<Button>();
                    // A for-loop variable is shared by every lambda made in the loop, so these
                    // per-pass copies keep each button bound to its own world and level.
                    int worldIndexLocal = i;
                    int levelIndexLocal = j;
                    // Buttons beyond the world's level count get no listener;
                    // updateWorldSelectView disables them and blanks their text.
                    if (world.WorldLevels.Length > j)
                    {
                        button.onClick.AddListener(() => { WorldSelect_OnLevelClick(worldIndexLocal, levelIndexLocal); });
                    }
                }
            }
        }

    }

    /// <summary>
    /// The first page hides the previous arrow and the last page hides the next arrow, then the
    /// title, the saved world index, currentWorldPanelIndex and the stats follow the page.
    /// </summary>
    public void OnLeveSelectPanelDragEnded(int screenIndex)
    {
        if (screenIndex == 0)
        {
            PrevWorldBtn.SetActive(false);
            NextWorldBtn.SetActive(true);
        }
        else if (screenIndex == (WorldScrollRect.NumberOfScreens - 1))
        {
            PrevWorldBtn.SetActive(true);
            NextWorldBtn.SetActive(false);
        }
        else
        {
            PrevWorldBtn.SetActive(true);
            NextWorldBtn.SetActive(true);
        }
        updateWoldSelectTitle(screenIndex);
        PlayerPrefsHelper.SetWorldIndex(screenIndex);

        currentWorldPanelIndex = screenIndex;
        updateStats();
    }

    /// <summary>
    /// Completes a title slide that is still running so the earlier title reaches its end position,
    /// then drops the new title to y 0 and lifts the previous one back to the parked offset over
    /// 0.5s.
    /// </summary>
    void updateWoldSelectTitle(int screenIndex)
    {
        if (titleSequence != null && !titleSequence.IsComplete())
        {
            titleSequence.Complete();
        }
        
        titleSequence = DOTween.Sequence();
        titleSequence.Append((titleImageRectTransforms[screenIndex + 1]).DOLocalMoveY(0, 0.5f).SetEase(Ease.OutQuad));
        // When the same page is chosen again, only the move-in runs, so the title stays put.
        if (currentTitleRectTransform != null && currentTitleRectTransform != titleImageRectTransforms[screenIndex + 1])
        {
            titleSequence.Join((currentTitleRectTransform).DOLocalMoveY(worldTitleYOffset, 0.5f).SetEase(Ease.OutQuad));
        }
        currentTitleRectTransform = titleImageRectTransforms[screenIndex + 1];
    }

    /// <summary>
    /// Same arrow logic as the world scroller; updatePurchaseButtonForIndex also stores the avatar
    /// id when the character is owned, so swiping onto it selects it.
    /// </summary>
    public void OnPlayerSelectPanelDragEnded(int screenIndex)
    {
        if (screenIndex == 0)
        {
            PrevCharBtn.SetActive(false);
            NextCharBtn.SetActive(true);
        }
        else if (screenIndex == (PlayerScrollRect.NumberOfScreens - 1))
        {
            PrevCharBtn.SetActive(true);
            NextCharBtn.SetActive(false);
        }
        else
        {
            PrevCharBtn.SetActive(true);
            NextCharBtn.SetActive(true);
        }
        updatePurchaseButtonForIndex(screenIndex);
    }

    public void WorldSelect_OnWorldPrevNextClick(int direction)
    {
        // direction is passed on unchanged to the scroller.
        WorldScrollRect.ChangeScreen(direction);
        cachedSoundController.PlayMenuButtonSound();
    }

    public void WorldSelect_OnCharacterPrevNextClick(int direction)
    {
        PlayerScrollRect.ChangeScreen(direction);
        cachedSoundController.PlayMenuButtonSound();
    }

    /// <summary>
    /// Stores the indices that Finish_Enter and the unlock calls read later, then covers the
    /// screen; the level load runs in the spike callback once the spikes are in, 0.5s later with no
    /// delay.
    /// </summary>
    public void WorldSelect_OnLevelClick(int worldIndex, int levelIndex)
    {
        currentWorldIndex = worldIndex;
        currentLevelIndex = levelIndex;

        cachedSoundController.SetCurrentWorldIndex(worldIndex);
        cachedSoundController.SetCurrentLevelIndex(currentLevelIndex);
        
        TweenCallback cb = () => { levelLoadingManager.LoadLevel(playerPrefsHelper.PersistentConfiguration.GameWorlds[worldIndex].WorldLevels[levelIndex]); };
        // The shown number is one-based: level index 0 is labelled "1".
        string levelText = (levelIndex + 1) + "";
        upDownSpikesIn(cb, 0, levelText, persistentConfigHolder.GameWorlds[worldIndex].LevelButtonTextColor);
        // Zeroing the counter here means Finish_Enter scores only coins collected in this run.
        resetCoinCounter();
    }

    public void WorldSelect_OnPlayerClick()
    {
        // Reads whichever UI object the event system has selected; if it carries no CharacterInfo,
        // the stored avatar stays as it was.
        CharacterInfo ci = EventSystem.current.currentSelectedGameObject.GetComponent<CharacterInfo>();
        if(ci)
        {
            PlayerPrefsHelper.SetAvatarId(ci.CharacterInfoSerialisable.Id);
        }
    }

    /// <summary>
    /// The price is checked again here; e.g. a balance of 120 and a price of 100 leave 20. The
    /// unlock flag is set on the in-memory character data, and the view is refreshed so that
    /// character's button becomes interactable.
    /// </summary>
    public void WorldSelect_OnPurchaseClick()
    {
        if (playerPrefsHelper.TotalCurrency >= currentlySelectedCharacter.CharacterInfoSerialisable.PurchacePrice)
        {
            playerPrefsHelper.TotalCurrency -= currentlySelectedCharacter.CharacterInfoSerialisable.PurchacePrice;
            PlayerPrefsHelper.SetAvatarId(currentlySelectedCharacter.CharacterInfoSerialisable.Id);
            currentlySelectedCharacter.CharacterInfoSerialisable.IsUnlocked = true;
            PurchaseCharBtn.SetActive(false);
            updateStats();
            updateWorldSelectView();
        }

        // The click sound plays whether or not the purchase went through.
        cachedSoundController.PlayMenuButtonSound();
    }

    public void WorldSelect_OnSettingsClick()
    {
        currentState = UIStates.Settings;
        cachedSoundController.PlayMenuButtonSound();
    }

    public void WorldSelect_OnShopClick()
    {
        currentState = UIStates.Shop;
        cachedSoundController.PlayMenuButtonSound();
    }

    /// <summary>
    /// First 0.6s, run together: background down half a screen height, arcade to y -221, ad label
    /// up to y 35, and the title out. After that: settings and shop rise 0.3 screen heights, the
    /// world scroller slides in from the right, and the character scroller follows.
    /// </summary>
    void playStartToWorldSelectAnimation()
    {
        backgroundIsInWorldSelectPosition = true;
        float slideDuration = 0.6f;
        // Replaces the intro sequence, so Start_Exit can complete this slide if the state changes
        // again.
        startAnimationSequence = DOTween.Sequence();

        startAnimationSequence.Join(BackgroundRT.DOAnchorPosY(initialBGY - screenHeight * 0.5f, slideDuration).SetEase(Ease.OutQuad));
        startAnimationSequence.Join(ArcadeRT.DOAnchorPosY(-221f, slideDuration).SetEase(Ease.InOutQuad));

        if (AdCountdownLabelWS.gameObject.activeSelf)
        {
            RectTransform AdCountdownLabelRT = AdCountdownLabelWS.rectTransform;
            // The ad label starts half a screen height below and rises with the background; an
            // inactive label is left alone.
            AdCountdownLabelRT.anchoredPosition = new Vector2(AdCountdownLabelRT.anchoredPosition.x, -screenHeight * 0.5f);
            startAnimationSequence.Join(AdCountdownLabelWS.rectTransform.DOAnchorPosY(35, slideDuration).SetEase(Ease.InOutQuad));
        }
        
        // A title still more than 20 units above its rest y has not finished its intro drop, so it
        // is hidden at once instead of being slid away.
        if (TitleRT.anchoredPosition.y > (initialTitleY + 20))
        {
            TitleRT.gameObject.SetActive(false);
        }
        else
        {
            startAnimationSequence.Join(TitleRT.DOAnchorPosY(initialTitleY - screenHeight * 0.39f, slideDuration).SetEase(Ease.InOutQuad));
            startAnimationSequence.Join(TitleRT.DOAnchorPosX(-screenWidth, slideDuration).SetEase(Ease.InBack)
                .OnComplete(() => TitleRT.gameObject.SetActive(false)));
        }

        SettingsCompRT.anchoredPosition = new Vector2(SettingsCompRT.anchoredPosition.x, settingsCompYInitialY - screenHeight * 0.3f);
        startAnimationSequence.Append(SettingsCompRT.DOAnchorPosY(settingsCompYInitialY, 0.3f).SetEase(Ease.OutQuad));

        ShopButtonRT.anchoredPosition = new Vector2(ShopButtonRT.anchoredPosition.x, shopBtnInitialY - screenHeight * 0.3f);
        startAnimationSequence.Join(ShopButtonRT.DOAnchorPosY(shopBtnInitialY, 0.3f).SetEase(Ease.OutQuad));

        // Starts (WorldIndex + 1) screen widths right of its rest x; with WorldIndex 1 it starts
        // two widths to the right and slides back over 0.5s.
        worldScrollRT.anchoredPosition = new Vector2(worldScrollRTInitialX + screenWidth * (PlayerPrefsHelper.WorldIndex + 1), worldScrollRT.anchoredPosition.y);
        startAnimationSequence.Join(worldScrollRT.DOAnchorPosX(worldScrollRTInitialX, 0.5f).SetEase(Ease.OutQuad));

        int indexForAvatar = CharacterPersistenceHelper.instance.getScreenIndexForId(PlayerPrefsHelper.AvatarId);

        playerScrollRT.anchoredPosition = new Vector2(playerScrollRTInitialX + screenWidth * (indexForAvatar + 1), playerScrollRT.anchoredPosition.y);
        // At this point the sequence lasts 1.1s (0.6s slide plus the 0.5s world scroller), so the
        // character scroller starts at 0.8s, overlapping the last 0.3s, and ends at 1.3s.
        startAnimationSequence.Insert(startAnimationSequence.Duration() - 0.3f, playerScrollRT.DOAnchorPosX(playerScrollRTInitialX, 0.5f).SetEase(Ease.OutQuad));
    }

    /// <summary>
    /// Writes the coin and shield totals, then counts keys and stars in the world at
    /// currentWorldPanelIndex. Available counts only toward the total and Collected toward both;
    /// Unavailable is skipped, so keys Available, Collected and Unavailable give "1/2".
    /// </summary>
    void updateStats()
    {
        TotalCurrencyLabel.text = playerPrefsHelper.TotalCurrency + "";

        TotalShieldsLabel.text = playerPrefsHelper.TotalShields + "";

        int totalKeysInWorld = 0;
        int totalCollectedKeysInWorld = 0;

        int totalStarsInWorld = 0;
        int totalCollectedStarsInWorld = 0;

        WorldInfoSerializable world = playerPrefsHelper.PersistentConfiguration.GameWorlds[currentWorldPanelIndex];
        for (int i = 0; i < world.WorldLevels.Length; i++)
        {
            LevelInfoSerialisable level = world.WorldLevels[i];
            if (level.key == LevelConsumable.Available)
            {
                totalKeysInWorld += 1;
            }
            else if (level.key == LevelConsumable.Collected)
            {
                totalKeysInWorld += 1;
                totalCollectedKeysInWorld += 1;
            }
            if (level.star == LevelConsumable.Available)
            {
                totalStarsInWorld += 1;
            }
            else if (level.star == LevelConsumable.Collected)
            {
                totalStarsInWorld += 1;
                totalCollectedStarsInWorld += 1;
            }
        }

        // The labels are rewritten on every call, so they follow the page shown.
        WorldKeysLabel.text = totalCollectedKeysInWorld + "/" + totalKeysInWorld;
        WorldStarsLabel.text = totalCollectedStarsInWorld + "/" + totalStarsInWorld;
        
    }
    
    /// <summary>
    /// Three passes: the regular world panels, the bonus panel of the last world, and the character
    /// buttons. Each regular level button needs at least six Image components in hierarchy order:
    /// index 0 takes the background sprite, 1 and 2 show the key state, 3 the star, 4 and 5 the
    /// hard-finish marks.
    /// </summary>
    void updateWorldSelectView()
    {
        bool isEasy = PlayerPrefsHelper.DifficultyIsEasy;
        // Every hard overlay is shown while the difficulty is hard and hidden while it is easy.
        for (int i = 0; i < HardOverlayGameObjects.Length; i++)
        {
            HardOverlayGameObjects[i].SetActive(!isEasy);
        }

        // Stops before the last world, as initWorldSelectView does, because that world's panel is
        // laid out differently.
        for (int i = 0; i < playerPrefsHelper.PersistentConfiguration.GameWorlds.Length - 1; i++)
        {
            WorldInfoSerializable world = playerPrefsHelper.PersistentConfiguration.GameWorlds[i];
            Transform worldPanel = persistentConfigHolder.GameWorlds[i].WorldPanel;
            Color levelButtonTextColor = persistentConfigHolder.GameWorlds[i].LevelButtonTextColor;
            if (world != null)
            {
                for (int j = 0; j < worldPanel.childCount; j++)
                {
                    Button button = worldPanel.GetChild(j).GetComponent<Button>();
                    Image[] iml = button.gameObject.GetComponentsInChildren<Image>();
                    if (world.WorldLevels.Length > j)
                    {
                        LevelInfoSerialisable level = world.WorldLevels[j];
                        updateBthBgImageForDifficulty(level.worldType, button);
                        if (level != null)
                        {
                            // An unlocked level drops the grayscale material from every image and
                            // takes the world's text color; a locked one gets the grayscale
                            // material, the disabled text color and no input.
                            if (level.IsUnlocked)
                            {
                                button.interactable = true;
                                foreach (Image img in button.GetComponentsInChildren<Image>())
                                {
                                    img.material = null;
                                }
                                button.GetComponentInChildren<Text>().color = levelButtonTextColor;
                            }
                            else
                            {
                                button.interactable = false;
                                foreach (Image img in button.GetComponentsInChildren<Image>())
                                {
                                    img.material = UIGrayscaleMaterial;
                                }
                                button.GetComponentInChildren<Text>().color = DisabledLevelBtnTextColor;
                            }

                            // Mark 4 shows only for a level finished on hard while hard is
                            // selected; mark 5 shows for any level finished on hard, whatever the
                            // difficulty.
                            iml[4].enabled = false;
                            if (level.isFinishedHard)
                            {
                                if (!PlayerPrefsHelper.DifficultyIsEasy)
                                {
                                    iml[4].enabled = true;
                                }
                                iml[5].enabled = true;
                            }
                            else
                            {
                                iml[5].enabled = false;
                            }

                            // Unavailable hides both key images, Available shows the empty slot
                            // only, Collected shows the slot and the key.
                            switch (level.key)
                            {
                                case (LevelConsumable.Unavailable):
                                    iml[1].enabled = false;
                                    iml[2].enabled = false;
                                    break;
                                case (LevelConsumable.Available):
                                    iml[1].enabled = true;
                                    iml[2].enabled = false;
                                    break;
                                case (LevelConsumable.Collected):
                                    iml[1].enabled = true;
                                    iml[2].enabled = true;
                                    break;
                            }

                            // An available star is drawn gray and a collected star in full color.
                            switch (level.star)
                            {
                                case (LevelConsumable.Unavailable):
                                    iml[3].enabled = false;
                                    break;
                                case (LevelConsumable.Available):
                                    iml[3].enabled = true;
                                    iml[3].material = UIGrayscaleMaterial;
                                    break;
                                case (LevelConsumable.Collected):
                                    iml[3].enabled = true;
                                    iml[3].material = null;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A button with no matching level is disabled, grayed, loses every mark
                        // and has its label emptied.
                        button.interactable = false;
                        foreach (Image img in button.GetComponentsInChildren<Image>())
                        {
                            img.material = UIGrayscaleMaterial;
                        }
                        iml[1].enabled = false;
                        iml[2].enabled = false;
                        iml[3].enabled = false;
                        iml[4].enabled = false;
                        iml[5].enabled = false;
                        button.GetComponentInChildren<Text>().text = string.Empty;

                    }
                }

            }
        }

        #region Last Panel
        // The last world's panel holds a bonus-level panel as child 0 and a world-lock panel as
        // child 1. Each earlier world owns one lock button and four bonus level buttons, at
        // indices i * 4 to i * 4 + 3; world 1, for example, owns bonus buttons 4 to 7.
        WorldInfoSerializable lastWorld = playerPrefsHelper.PersistentConfiguration.GameWorlds[playerPrefsHelper.PersistentConfiguration.GameWorlds.Length - 1];
        Transform lastWorldPanel = GetComponent<PersistentConfigurationHolder>().GameWorlds[GetComponent<PersistentConfigurationHolder>().GameWorlds.Count - 1].WorldPanel;

        if (lastWorld != null)
        {
            Transform bonusLevelPanel = lastWorldPanel.GetChild(0);
            Transform worldLockPanel = lastWorldPanel.GetChild(1);
            // Passing true includes inactive buttons, so buttons hidden by an earlier refresh are
            // still found and can be shown again.
            Button[] lastPanelWorldButtons = worldLockPanel.GetComponentsInChildren<Button>(true);
            Button[] lastpanelLevelButtons = bonusLevelPanel.GetComponentsInChildren<Button>(true);

            for (int i = 0; i < lastPanelWorldButtons.Length; i++)
            {
                Button button = lastPanelWorldButtons[i];
                Image[] iml = button.transform.GetComponentsInChildren<Image>(true);
                
                if(i < playerPrefsHelper.PersistentConfiguration.GameWorlds.Length - 1)
                {

                    WorldInfoSerializable worldToBeUnlocked = playerPrefsHelper.PersistentConfiguration.GameWorlds[i];

                    // While the world's bonus levels are locked, its four bonus buttons are hidden
                    // and its lock button shows progress through its images.
                    if (!worldToBeUnlocked.UnlockedImpossibleLevels)
                    {
                        for (int j = i * 4; j < (i * 4) + 4; j++)
                            lastpanelLevelButtons[j].gameObject.SetActive(false);

                        // Image j (1 and up; the button's own image at 0 is untouched) turns gray
                        // when UnlockedStars is below j. With UnlockedStars 2 and images 0 to 4,
                        // images 3 and 4 are gray and 1 and 2 are in color.
                        for (int j = iml.Length - 1; j > 0; j--)
                        {
                            if (worldToBeUnlocked.UnlockedStars < j)
                                iml[j].material = UIGrayscaleMaterial;
                            else
                                iml[j].material = null;
                        }
                    }
                    else
                    {
                        // Once unlocked, the lock button hides and the four bonus buttons appear,
                        // so the last world's level list is laid out in blocks of four, one block
                        // per earlier world.
                        Color levelButtonTextColor = persistentConfigHolder.GameWorlds[i].LevelButtonTextColor;
                        button.gameObject.SetActive(false);
                        for (int j = i * 4; j < (i * 4) + 4; j++)
                        {
                            Button levelBtn = lastpanelLevelButtons[j];
                            lastpanelLevelButtons[j].gameObject.SetActive(true);

                            LevelInfoSerialisable level = lastWorld.WorldLevels[j];


                            if (level != null)
                            {
                                updateBthBgImageForDifficulty(level.worldType, levelBtn);
                                levelBtn.interactable = true;
                                // Old listeners are removed first because this block runs on every
                                // refresh; the click is sent as the last world's index and the
                                // bonus button's own index.
                                levelBtn.onClick.RemoveAllListeners();
                                int buttonIndexLocal = j;
                                levelBtn.onClick.AddListener(() => { WorldSelect_OnLevelClick(playerPrefsHelper.PersistentConfiguration.GameWorlds.Length - 1, buttonIndexLocal); });

                                Image[] starBadgeIml = levelBtn.GetComponentsInChildren<Image>();

                                foreach (Image img in starBadgeIml)
                                {
                                    img.material = null;
                                }
                                // Image 1 stays gray until the level is finished; images 2 and 3
                                // follow the same hard-finish rule as marks 4 and 5 on the regular
                                // buttons.
                                if (!level.isFinished)
                                {
                                    starBadgeIml[1].material = UIGrayscaleMaterial;
                                }

                                starBadgeIml[2].enabled = false;
                                if (level.isFinishedHard)
                                {
                                    if (!PlayerPrefsHelper.DifficultyIsEasy)
                                    {
                                        starBadgeIml[2].enabled = true;
                                    }
                                    starBadgeIml[3].enabled = true;
                                }
                                else
                                {
                                    starBadgeIml[3].enabled = false;
                                }
                                levelBtn.GetComponentInChildren<Text>().color = levelButtonTextColor;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        // A character button takes input and full color only when that character is unlocked;
        // otherwise it is grayed and disabled.
        for (int i = 0; i < CharacterPersistenceHelper.instance.Characters.Length; i++)
        {
            Button charBtn = CharacterPersistenceHelper.instance.Characters[i].gameObject.GetComponent<Button>();

            charBtn.interactable = CharacterPersistenceHelper.instance.Characters[i].CharacterInfoSerialisable.IsUnlocked;
            if(CharacterPersistenceHelper.instance.Characters[i].CharacterInfoSerialisable.IsUnlocked)
            {
                foreach (Image img in charBtn.GetComponentsInChildren<Image>())
                {
                    img.material = null;
                }
            }
            else
            {
                foreach (Image img in charBtn.GetComponentsInChildren<Image>())
                {
                    img.material = UIGrayscaleMaterial;
                }
            }
        }
    }

    /// <summary>
    /// Forest levels get forest sprites and every other art type gets dungeon sprites, each in an
    /// easy or hard version picked by the current difficulty.
    /// </summary>
    void updateBthBgImageForDifficulty(WorldArtType worldType, Button levelButton)
    {
        if (worldType == WorldArtType.Forest)
        {
            levelButton.GetComponent<Image>().sprite = PlayerPrefsHelper.DifficultyIsEasy ? BtnBgEasyForest : BtnBgHardForest;
        }
        else
        {
            levelButton.GetComponent<Image>().sprite = PlayerPrefsHelper.DifficultyIsEasy ? BtnBgEasyDungeon : BtnBgHardDungeon;
        }
    }

    /// <summary>
    /// screenIndex indexes Characters directly, so the character scroller's pages and the
    /// Characters array must be in the same order.
    /// </summary>
    void updatePurchaseButtonForIndex(int screenIndex)
    {
        PurchaseCharBtn.SetActive(false);
        CharacterInfo info = CharacterPersistenceHelper.instance.Characters[screenIndex];
        if(info != null)
        {
            if(info.CharacterInfoSerialisable.IsUnlocked)
            {
                //update avatar id here
                PlayerPrefsHelper.SetAvatarId(info.CharacterInfoSerialisable.Id);
            }
            else
            {
                // For a locked character the price is shown, and the button is interactable and
                // lit only when the balance covers it; e.g. a balance of 80 against a price of 100
                // gives a gray, disabled button.
                PurchaseCharBtn.SetActive(true);
                Text priceText = PurchaseCharBtn.GetComponentInChildren<Text>();
                priceText.text = info.CharacterInfoSerialisable.PurchacePrice + "";
                Image img = PurchaseCharBtn.GetComponent<Image>();
                if (playerPrefsHelper.TotalCurrency >= info.CharacterInfoSerialisable.PurchacePrice)
                {
                    PurchaseCharBtn.GetComponent<Button>().interactable = true;
                    img.material = null;
                    priceText.color = buttonLightYellowTextColor;
                }
                else
                {
                    PurchaseCharBtn.GetComponent<Button>().interactable = false;
                    img.material = UIGrayscaleMaterial;
                    priceText.color = DisabledLevelBtnTextColor;
                }
            }

            // Stored in both cases, so a later purchase click acts on the character now on screen.
            currentlySelectedCharacter = info;
        }

    }

    #endregion


    #region PlayView

    [Header("Play")]
    public GameObject PlayView;

    public Button PauseButton;
    public Button ShieldButton;
    public Button ShieldButtonShields;
    public Button TouchDetechButton;

    public Text FreeShieldLeftText;
    public Text CoinsPerShieldText;

    private Vector2 shieldButtonsInitialPosition;
    private RectTransform shieldCoinRT;
    private RectTransform shieldFindRT;

    /// <summary>
    /// Toggled by Play_OnSpikesButtonDown; true while its spikes are covering the level.
    /// </summary>
    private bool isShowingSpikes = false;

    /// <summary>
    /// The shield buttons are refreshed before the view is shown, and the touch-detect button comes
    /// back for the new attempt.
    /// </summary>
    void Play_Enter()
    {
        updateShieldButtons();              
        PlayView.SetActive(true);

        TouchDetechButton.gameObject.SetActive(true);
    }

    void Play_Tick()
    {
    }

    void Play_Exit()
    {
        PlayView.SetActive(false);
    }

    /// <summary>
    /// Both shield buttons share the coin button's start position, and updateShieldButtons resets
    /// both to it before every decision.
    /// </summary>
    void initPlay()
    {
        shieldCoinRT = ShieldButton.GetComponent<RectTransform>();
        shieldFindRT = ShieldButtonShields.GetComponent<RectTransform>();
        shieldButtonsInitialPosition = shieldCoinRT.anchoredPosition;
    }

    /// <summary>
    /// The avatar is paused before the state change, so Pause_Enter opens over a stopped game.
    /// </summary>
    public void Play_OnPauseDown()
    {
        levelLoadingManager.avatarController.ChangeStateToPause();
        currentState = UIStates.Pause;
    }

    /// <summary>
    /// The first press covers the screen and pauses the avatar 0.3s later; the second press resumes
    /// and uncovers. No callback is passed, so nothing loads.
    /// </summary>
    public void Play_OnSpikesButtonDown()
    {
        if (!isShowingSpikes)
        {
            DOVirtual.DelayedCall(0.3f, () =>
           {
               levelLoadingManager.avatarController.ChangeStateToPause();
           });
            upDownSpikesIn();
            isShowingSpikes = true;
        }
        else
        {
            levelLoadingManager.avatarController.ResumeFromPause();
            upDownSpikesOut();
            isShowingSpikes = false;
        }
    }

    /// <summary>
    /// A coin shield deducts CoinsForShield with no balance check here; updateShieldButtons shows
    /// this button only while the balance covers it.
    /// </summary>
    public void Play_OnShidleCoinButtonDown()
    {
        // The touch-detect button is hidden while a shield is in use, then the balance is charged
        // and the buttons are re-evaluated against the new balance.
        TouchDetechButton.gameObject.SetActive(false);
        levelLoadingManager.avatarController.StartHoldingShield(2);
        playerPrefsHelper.TotalCurrency -= playerPrefsHelper.PersistentConfiguration.CoinsForShield;
        updateShieldButtons();
        analyticsController.UseShield(AnalyticsController.ShieldType.Coin);
    }

    public void Play_OnShidleShieldsButtonDown()
    {
        TouchDetechButton.gameObject.SetActive(false);
        levelLoadingManager.avatarController.StartHoldingShield(2);
        // A stored shield costs one from the shield count instead of coins.
        playerPrefsHelper.TotalShields -= 1;
        updateShieldButtons();
        analyticsController.UseShield(AnalyticsController.ShieldType.Gather);
    }

    public void Play_OnTouchDetectButtonDown()
    {
        // Any touch hides the touch-detect button and slides both shield buttons out for the rest
        // of the attempt.
        TouchDetechButton.gameObject.SetActive(false);
        updateShieldButtons(true);
    }


    /// <summary>
    /// The balance is clamped to 0–1,000,000: 999,990 plus 20 saves 1,000,000. The unclamped amount
    /// still goes into the run's coin counter that Finish_Enter scores.
    /// </summary>
    public void IncreaseCurrency(int ammount)
    {
        playerPrefsHelper.TotalCurrency = Mathf.Clamp(playerPrefsHelper.TotalCurrency + ammount, 0, 1000000);
        increaseCollectedCoins(ammount);
    }

    public void IncreaseShield(int ammount)
    {
        // Same clamp as currency; shields do not count toward the run's coin score.
        playerPrefsHelper.TotalShields = Mathf.Clamp(playerPrefsHelper.TotalShields + ammount, 0, 1000000);
    }

    /// <summary>
    /// A slide still running is stopped and both shield buttons are reset to the same start
    /// position before deciding. Stored shields take priority over paying with coins.
    /// </summary>
    void updateShieldButtons(bool hide = false)
    {
        // Shields stay hidden until the tutorial is finished.
        if (!didFinishTutorial())
        {
            hide = true;
        }
        shieldFindRT.DOKill();
        shieldCoinRT.DOKill();
        shieldFindRT.anchoredPosition = shieldButtonsInitialPosition;
        shieldCoinRT.anchoredPosition = shieldButtonsInitialPosition;

        // The buttons also hide on secret levels, while one loads and while the avatar's
        // shieldStrength is above 1. Each hiding button slides a screen width left over 0.5s and
        // is switched off when its slide ends.
        if (hide || levelLoadingManager.isLoadingSecretLevel || levelLoadingManager.isPlayinSecretLevel || (levelLoadingManager.avatarController != null && levelLoadingManager.avatarController.shieldStrength > 1))
        {
            
            shieldCoinRT.DOLocalMoveX(-screenWidth, 0.5f).OnComplete(() => ShieldButton.gameObject.SetActive(false));
            shieldFindRT.DOLocalMoveX(-screenWidth, 0.5f).OnComplete(() => ShieldButtonShields.gameObject.SetActive(false));
        }
        else if (playerPrefsHelper.TotalShields > 0)
        {
            FreeShieldLeftText.text = playerPrefsHelper.TotalShields + "";
            ShieldButtonShields.gameObject.SetActive(true);
            ShieldButton.gameObject.SetActive(false);          
        }
        else
        {
            CoinsPerShieldText.text = "x" + playerPrefsHelper.PersistentConfiguration.CoinsForShield;
            // The coin button shows only when the balance covers CoinsForShield; a balance of 40
            // against a cost of 50 hides it.
            ShieldButton.gameObject.SetActive(playerPrefsHelper.TotalCurrency >= playerPrefsHelper.PersistentConfiguration.CoinsForShield);
            ShieldButtonShields.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the avatar goes idle, the shield buttons are re-evaluated and touch detection returns
    /// for the next attempt.
    /// </summary>
    public void AvatarControllerChangedStateToIdle()
    {
        updateShieldButtons();
        TouchDetechButton.gameObject.SetActive(true);
    }

    public void GoToSecretLevelInAnimation(TweenCallback callback)
    {
        // A secret level is announced with "?" in white as the level text over the spikes.
        upDownSpikesIn(callback, 0, "?", Color.white);
    }

    /// <summary>
    /// In a secret level, dying covers the screen after 0.5s and returns to the level played before
    /// it. Otherwise the death spikes start after 70% of the avatar's death animation time and last
    /// that long again.
    /// </summary>
    public void OnPlayerDied()
    {
        if (levelLoadingManager.isPlayinSecretLevel)
        {
            upDownSpikesIn(() => { levelLoadingManager.ResumeLevelBeforeSecretLevel(true);
            }, 0.5f);
        }
        else
        {
            doDeathAnimation(AvatarController.DeathAnimationTime * 0.7f, AvatarController.DeathAnimationTime * 0.7f);
        }
    }

    #endregion
    #region RetryView
    [Header("Retry")]
    public GameObject RetryView;
    public Button UseCoinButton;
    public Button UseAdButton;
    public Image CoinButtonIco;
    public Image AdButtonIco;
    public Text TotalCurrencyText;
    public Text AdCountdownLabelRetry;

    /// <summary>
    /// Polled by Retry_Tick so a coin continue switches to Play a short moment after the click.
    /// </summary>
    private bool shouldSwitchToPlay = false;
    private float switchToPlayTimeStamp;
    private Animator adButtonAnimator;
    private Animator coinButtonAnimator;
    private RectTransform adButtonRT;
    private RectTransform coinButtonRT;
    private RectTransform coinButtonCoinRT;
    private RectTransform coinIcoRT;
    private RectTransform adIcoRT;
    private Sequence bounceCoinButtonSequence;
    private Sequence bounceAdButtonSequence;

    /// <summary>
    /// Builds both button labels from the configured amounts and clears any pending switch to Play.
    /// updateRetryUseCoinButton picks which button bounces, and the ad button then takes input only
    /// when an incentivised ad can be shown.
    /// </summary>
    void Retry_Enter()
    {
        TotalCurrencyText.text = playerPrefsHelper.TotalCurrency + "";
        UseCoinButton.GetComponentInChildren<Text>().text = "CONTINUE " + playerPrefsHelper.PersistentConfiguration.CoinsToRetry + "x";
        shouldSwitchToPlay = false;
        updateRetryUseCoinButton();
        RetryView.SetActive(true);
        UseAdButton.GetComponentInChildren<Text>().text = ("GET " + adCondtoller.coinsForIncentivised + "x");
        makeButtonInteractable(UseAdButton, adCondtoller.CanShowIncentivised());

        updateRetryCoinDisplay();
        cachedSoundController.PlayMenuTransitionSound();
        // Menu music starts after one second only if the player is still on the Retry view by
        // then.
        DOVirtual.DelayedCall(1f, () =>
        {
            if (RetryView.activeSelf)
            {
                cachedSoundController.PlayMenuMusic(true);
            }
        });

    }

    void Retry_Tick()
    {
        // Fires once, on the first frame after the stored time.
        if (shouldSwitchToPlay && switchToPlayTimeStamp < Time.time)
        {
            currentState = UIStates.Play;
            shouldSwitchToPlay = false;
        }
    }

    void Retry_Exit()
    {
        RetryView.SetActive(false);
        // Rewinding returns both bounce loops to their start and stops them, so the next
        // Retry_Enter restarts them from rest.
        bounceAdButtonSequence.Rewind();
        bounceCoinButtonSequence.Rewind();
    }

    public void Retry_OnUseCoinClick()
    {
        Debug.Log("click coin button");
        // No balance check here; the coin button only takes input when updateRetryUseCoinButton
        // found the balance covers CoinsToRetry.
        playerPrefsHelper.TotalCurrency -= playerPrefsHelper.PersistentConfiguration.CoinsToRetry;
        RetryView.SetActive(false);
        // The view hides at once and Retry_Tick moves to Play 0.2s later, while the avatar resumes
        // from its checkpoint.
        switchToPlayTimeStamp = Time.time + 0.2f;
        shouldSwitchToPlay = true;
        analyticsController.Retry(AnalyticsController.ContinueTypes.Coin);
        levelLoadingManager.avatarController.ResumeFromCheckpoint();
        cachedSoundController.ResumeLevelLoopMusic();
        cachedSoundController.PlayMenuButtonSound();
    }

    public void Retry_OnUseAdClick()
    {
        // Stops the ad button's bounce and restores its Animator transition and rest scale before
        // the ad opens; the reward is paid in IncentivisedAdEndedComplete.
        bounceAdButtonSequence.Rewind();
        UseAdButton.transition = Selectable.Transition.Animation;
        adButtonAnimator.enabled = true;
        adButtonRT.localScale = Vector3.one;

        analyticsController.Retry(AnalyticsController.ContinueTypes.Ad);

        showIncentivisedAd();
        cachedSoundController.PlayMenuButtonSound();
    }

    public void Retry_OnRetryClick()
    {
        analyticsController.Retry(AnalyticsController.ContinueTypes.Restart);

        // Runs halfway through the death spikes, while they cover the screen, so the restart is
        // hidden.
        TweenCallback cb = () =>
        {
            RetryView.SetActive(false);
            levelLoadingManager.avatarController.RestartFromBeginning();
            currentState = UIStates.Play;
        };

        doDeathAnimation(0, 1f, cb);
        cachedSoundController.PlayMenuButtonSound();
        cachedSoundController.PlayLevelStartMusic();

    }

    public void Retry_OnBackToMenuClick()
    {
        analyticsController.Retry(AnalyticsController.ContinueTypes.Menu);
        analyticsController.QuitLevel();

        // Menu music waits one second; the level is unloaded only inside the spike callback, once
        // the screen is covered.
        DOVirtual.DelayedCall(1f, () => cachedSoundController.PlayMenuMusic(false));
        TweenCallback cb = () =>
        {
            levelLoadingManager.UnloadCurrentLevel();
            currentState = UIStates.WorldSelect;
            upDownSpikesOut();
        };


        upDownSpikesIn(cb);
    }

    public void changeStateToRetry()
    {
        // Only switches when Retry is not already the current state.
        if (currentState != UIStates.Retry)
        {
            currentState = UIStates.Retry;
        }
    }

    void updateRetryCoinDisplay()
    {
        // The counter's parent punches by 13% of its current scale while the number scrambles up
        // to the balance over one second.
        RectTransform currencyCounterRT = TotalCurrencyText.transform.parent.gameObject.GetComponent<RectTransform>();
        currencyCounterRT.DOPunchScale(currencyCounterRT.localScale * 0.13f, 1f, 1, 1);
        TotalCurrencyText.DOText(playerPrefsHelper.TotalCurrency + "", 1, false, ScrambleMode.Numerals);
    }

    /// <summary>
    /// At most one button bounces. With enough coins the coin button bounces; otherwise the ad
    /// button bounces if an ad can be shown, or is disabled if not. A bouncing button has its
    /// Animator and transition turned off so only the punch tween drives its scale.
    /// </summary>
    void updateRetryUseCoinButton()
    {

        if (playerPrefsHelper.TotalCurrency >= playerPrefsHelper.PersistentConfiguration.CoinsToRetry)
        {
            UseAdButton.transition = Selectable.Transition.Animation;
            adButtonAnimator.enabled = true;
            adButtonRT.localScale = Vector3.one;

            UseCoinButton.transition = Selectable.Transition.None;
            coinButtonAnimator.enabled = false;
            bounceCoinButtonSequence.Restart();

            makeButtonInteractable(UseCoinButton, true);
        }
        else
        {
            if (adCondtoller.CanShowIncentivised())
            {
                UseAdButton.transition = Selectable.Transition.None;
                adButtonAnimator.enabled = false;
                bounceAdButtonSequence.Restart();
            }
            else
            {
                makeButtonInteractable(UseAdButton, false);
            }

            UseCoinButton.transition = Selectable.Transition.Animation;
            coinButtonAnimator.enabled = true;
            makeButtonInteractable(UseCoinButton, false);
        }
    }

    /// <summary>
    /// With remove-ads purchased, this returns before any of the fields below are set.
    /// </summary>
    void initRetry()
    {
        if (playerPrefsHelper.PurchasedRemoveAds)
        {
            return;
        }

        adButtonAnimator = UseAdButton.GetComponent<Animator>();
        adButtonRT = UseAdButton.GetComponent<RectTransform>();
        coinButtonAnimator = UseCoinButton.GetComponent<Animator>();
        coinButtonRT = UseCoinButton.GetComponent<RectTransform>();
        coinIcoRT = CoinButtonIco.gameObject.GetComponent<RectTransform>();
        adIcoRT = AdButtonIco.gameObject.GetComponent<RectTransform>();

        // One coin loop lasts 2.4s: 0.8s wait, a 1.2s punch, 0.4s wait; it repeats 100 times and
        // is rewound so it sits still until Restart.
        bounceCoinButtonSequence = DOTween.Sequence();
        bounceCoinButtonSequence.AppendInterval(0.8f);
        bounceCoinButtonSequence.Append(coinButtonRT.DOPunchScale(Vector3.one * 0.1f, 1.2f));
        bounceCoinButtonSequence.AppendInterval(0.4f);
        bounceCoinButtonSequence.SetLoops(100);
        bounceCoinButtonSequence.Rewind();

        // One ad loop lasts 3.7s: the button punches over 0.8–2.0s, the icon punches over
        // 2.0–3.2s, then 0.5s of rest.
        bounceAdButtonSequence = DOTween.Sequence();
        bounceAdButtonSequence.AppendInterval(0.8f);
        bounceAdButtonSequence.Append(adButtonRT.DOPunchScale(Vector3.one * 0.1f, 1.2f));
        bounceAdButtonSequence.Insert(2, adIcoRT.DOPunchScale(Vector3.one * 0.4f, 1.2f));
        bounceAdButtonSequence.AppendInterval(0.5f);
        bounceAdButtonSequence.SetLoops(100);
        bounceAdButtonSequence.Rewind();
    }

    #endregion


    #region PauseView
    [Header("Pause")]
    public GameObject PauseView;
    public GameObject FinishLevelBtn;
    public Scrollbar PauseSoundSB;
    public Scrollbar PauseMusicSB;
    public Text AdCountdownLabelPause;

    void Pause_Enter()
    {
        // Both the pause and settings sliders are set to the stored volumes so either view opens
        // showing the same values.
        SettingsSoundSB.value = PlayerPrefsHelper.SoundVolume;
        SettingsMusicSB.value = PlayerPrefsHelper.MusicVolume;
        PauseSoundSB.value = PlayerPrefsHelper.SoundVolume;
        PauseMusicSB.value = PlayerPrefsHelper.MusicVolume;

        // The finish-level button exists for testing and is hidden outside debug builds.
        if (!Debug.isDebugBuild)
        {
            FinishLevelBtn.gameObject.SetActive(false);
        }
        PauseView.SetActive(true);
        cachedSoundController.PlayMenuMusic(true);
    }

    void Pause_Tick()
    {
    }

    void Pause_Exit()
    {
        PauseView.SetActive(false);
    }

    public void  Pause_OnResumeClick()
    {
        levelLoadingManager.avatarController.ResumeFromPause();
        currentState = UIStates.Play;
        cachedSoundController.ResumeLevelLoopMusic();
        cachedSoundController.PlayMenuButtonSound();
    }
    public void  Pause_OnBackToMenuClick()
    {
        analyticsController.QuitLevel();

        // The destination is fixed before the transition starts: World Select once the tutorial is
        // finished, Start otherwise.
        UIStates nextState = didFinishTutorial() ? UIStates.WorldSelect : UIStates.Start;

        DOVirtual.DelayedCall(1f, () => cachedSoundController.PlayMenuMusic(false));

        TweenCallback cb = () =>
        {
            levelLoadingManager.UnloadCurrentLevel();
            currentState = nextState;
            upDownSpikesOut();
        };

        upDownSpikesIn(cb);
    }

    public void  Pause_OnSoundVolumeChanged()
    {
        cachedSoundController.SetSoundVolume(PauseSoundSB.value);
    }
    public void  Pause_OnMusicVolumeChanged()
    {
        cachedSoundController.SetMusicVolume(PauseMusicSB.value);
    }

    public void  Pause_OnFinishLevelClick()
    {
        currentState = UIStates.Finish;
    }

    public void  Pause_OnRetryClick()
    {
        analyticsController.Retry(AnalyticsController.ContinueTypes.Restart);

        TweenCallback cb = () =>
        {
            // Runs halfway through the death spikes, while they cover the screen; the same restart
            // as from Retry.
            PauseView.SetActive(false);
            levelLoadingManager.avatarController.RestartFromBeginning();
            currentState = UIStates.Play;

        };

        doDeathAnimation(0, 1f, cb);
        cachedSoundController.PlayMenuButtonSound();
        cachedSoundController.PlayLevelStartMusic();
    }
    public void  Pause_OnHighscoresClick()
    {
        showHighscores();
    }

    #endregion


    #region FinishView

    [Header("Finish")]
    public GameObject FinishView;
    public GameObject UnlockedDungeonView;
    public GameObject UnlockedHardView;
    public RectTransform CoinBar;
    public Image CoinBarBG;
    public Text MaxCoinsField;
    public Text CurrentScoreField;
    public Text BestScoreField;
    public Text TotalScoreField;
    public Text AdCountdownLabelFinish;
    public Text FinishBonusField;
    public Text CoinBonusField;
    public Button HighscoresBtn;

    private Vector3 initialCoinBarScale;
    private int currentScore;
    private Color initialTextColor;
    private Color coinBarColor;

    private RectTransform highscoresBtnRectTransform;

    /// <summary>
    /// Scores the run, saves any new best and plays a count-up animation. Easy halves both parts of
    /// the score. With levelIndexInGame 3, multiplier 100, 7 coins and conversion factor 10 on
    /// easy: level reward 300 / 2 = 150, coin reward 70 / 2 = 35, run score 185.
    /// </summary>
    void Finish_Enter()
    {
        CoinBarBG.fillAmount = 0;
        FinishView.SetActive(true);

        updateAdCountdownLabels();

        // Uses the indices set on the level click or advanced by loadNextLevelOrGoToNextWorld.
        LevelInfoSerialisable currentLevel = playerPrefsHelper.PersistentConfiguration.GameWorlds[currentWorldIndex].WorldLevels[currentLevelIndex];

        BestScoreField.text = currentLevel.bestScore + "";
        TotalScoreField.text = playerPrefsHelper.TotalScore + "";
        MaxCoinsField.text = currentLevel.maxCoins + "";

        int levelDifficultyBonusFactor = PlayerPrefsHelper.DifficultyIsEasy ? 2 : 1;

        // Integer division; with an odd product on easy the half is rounded down, e.g. 15 / 2 = 7.
        int levelRewardScore = (currentLevel.levelIndexInGame * playerPrefsHelper.LevelIndexScoreMultiplier) / levelDifficultyBonusFactor;
        int maxCoins = currentLevel.maxCoins;
        int coins = coinsCollectedSinceLevelStart;
        int rewardScoreForCurrentLevel = (coins * playerPrefsHelper.CoinToScoreConversionFactor) / levelDifficultyBonusFactor;
        // The old best is kept before it is overwritten below, so the animation can show the gain.
        int levelBestScore = currentLevel.bestScore;
        int currentLevelScore = rewardScoreForCurrentLevel + levelRewardScore;
        int previousTotalScore = playerPrefsHelper.TotalScore;

        // Only the amount above the old best is added to the total: a best of 150 and a run of 185
        // add 35, and replaying below the best adds nothing.
        if (currentLevelScore > currentLevel.bestScore)
        {
            playerPrefsHelper.TotalScore += (currentLevelScore - currentLevel.bestScore);
            GameCenterHelper.AddScore(playerPrefsHelper.TotalScore);
            currentLevel.bestScore = currentLevelScore;
        }

        // The level reward counts up first; then the coin bar grows, fills to the share of coins
        // collected, the run score counts to its full value and the coin reward appears; then the
        // bar shrinks back.
        Sequence s = DOTween.Sequence();
        s.Append(FinishBonusField.DOText(levelRewardScore + "", 1, false, ScrambleMode.Numerals));
        s.Join(FinishBonusField.rectTransform.DOScale(Vector3.one * 1.8f, 0.3f));
        s.Join(FinishBonusField.DOColor(Color.white, 0.2f));

        s.Join(CurrentScoreField.DOText(levelRewardScore + "", 1, false, ScrambleMode.Numerals));
        s.Join(CurrentScoreField.DOColor(Color.white, 0.2f));
        s.Join(CurrentScoreField.rectTransform.DOScale(Vector3.one * 1.8f, 0.3f));
        s.Append(CurrentScoreField.DOColor(initialTextColor, 0.2f));
        s.Join(CurrentScoreField.rectTransform.DOScale(Vector3.one, 0.3f));
        s.Join(FinishBonusField.rectTransform.DOScale(Vector3.one, 0.3f));
        s.Append(FinishBonusField.DOColor(initialTextColor, 0.2f));

        s.Append(CoinBar.DOScale(initialCoinBarScale * 1.2f, 0.5f));
        s.AppendInterval(0.2f);

        // The fill is the share of the level's coins collected: 7 of 10 fills 0.7.
        s.Join(CoinBarBG.DOFillAmount((float)coins / maxCoins, 1f));
        s.Join(CurrentScoreField.DOText((rewardScoreForCurrentLevel + levelRewardScore) + "", 1, false, ScrambleMode.Numerals));
        s.Join(CurrentScoreField.DOColor(Color.white, 0.2f));
        s.Join(CurrentScoreField.rectTransform.DOScale(Vector3.one * 1.8f, 0.3f));

        s.Join(CoinBonusField.DOText(rewardScoreForCurrentLevel + "", 1, false, ScrambleMode.Numerals));
        s.Join(CoinBonusField.DOColor(Color.white, 0.2f));
        s.Join(CoinBonusField.rectTransform.DOScale(Vector3.one * 1.8f, 0.3f));

        s.Append(CoinBar.DOScale(initialCoinBarScale, 0.5f));
        s.Join(CurrentScoreField.DOColor(initialTextColor, 0.2f));
        s.Join(CurrentScoreField.rectTransform.DOScale(Vector3.one, 0.3f));

        s.Join(CoinBonusField.DOColor(initialTextColor, 0.2f));
        s.Join(CoinBonusField.rectTransform.DOScale(Vector3.one, 0.3f));

        // Only on a new best does the total count up, with the highscores button pulsing, and the
        // best-score label updates once that animation ends.
        if (currentLevelScore > levelBestScore)
        {
            // Shows the same value that was saved above: the previous total plus the gain.
            s.Append(TotalScoreField.DOText((previousTotalScore + (currentLevelScore - levelBestScore)) + "", 1, false, ScrambleMode.Numerals));
            s.Join(TotalScoreField.rectTransform.DOScale(Vector3.one * 1.6f, 0.3f));

            s.Join(highscoresBtnRectTransform.DOScale(Vector3.one * 1.3f, 0.3f));

            s.Append(TotalScoreField.rectTransform.DOScale(Vector3.one, 0.3f));
            s.Join(highscoresBtnRectTransform.DOScale(Vector3.one, 0.3f));
            s.AppendCallback(() =>
            {
                BestScoreField.text = currentLevelScore + "";
            });
        }


        cachedSoundController.PlayMenuMusic(true);
    }

    void Finish_Tick()
    {
    }

    void Finish_Exit()
    {
        FinishView.SetActive(false);
    }

    void initFinishView()
    {
        initialCoinBarScale = CoinBar.localScale;
        initialTextColor = CurrentScoreField.color;
        coinBarColor = CoinBarBG.color;
        highscoresBtnRectTransform = HighscoresBtn.gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// currentLevelIndex is advanced before the callback, so the deferred load picks up the new
    /// level. Past the world's last level or at a locked one, the player returns to World Select.
    /// </summary>
    void loadNextLevelOrGoToNextWorld()
    {
        if ((currentLevelIndex + 1) < playerPrefsHelper.PersistentConfiguration.GameWorlds[currentWorldIndex].WorldLevels.Length && playerPrefsHelper.PersistentConfiguration.GameWorlds[currentWorldIndex].WorldLevels[currentLevelIndex + 1].IsUnlocked)
        {
            currentLevelIndex += 1;

            TweenCallback cb = () =>
            {
                cachedSoundController.SetCurrentWorldIndex(currentWorldIndex);
                cachedSoundController.SetCurrentLevelIndex(currentLevelIndex);
                levelLoadingManager.LoadLevel(playerPrefsHelper.PersistentConfiguration.GameWorlds[currentWorldIndex].WorldLevels[currentLevelIndex]);

            };
            // The label is one-based and uses the already advanced index: moving from index 2 to 3
            // shows "4".
            string levelText = (currentLevelIndex + 1) + "";
            upDownSpikesIn(cb, 0, levelText, persistentConfigHolder.GameWorlds[currentWorldIndex].LevelButtonTextColor);
            // Each new level starts with a zero coin counter.
            resetCoinCounter();
        }
        else
        {
            currentState = UIStates.WorldSelect;
        }
    }

    public void changeStateToFinish()
    {
        // finishedTutorialLoadNextTutorial returns false in this class, so this goes straight on
        // to the state guard.
        if (finishedTutorialLoadNextTutorial())
        {
            return;
        }
        if (currentState != UIStates.Finish)
        {
            currentState = UIStates.Finish;
        }
    }

    /// <summary>
    /// The unlock messages show once, because each flag on the loaded level is cleared when its
    /// message is used. The dungeon message wins over the hard-mode one, and hard mode is offered
    /// only to a player on easy. True means this method has taken over navigation, and the caller
    /// must return.
    /// </summary>
    bool showUnlockScreen() //called on exit from finish view
    {
        if (levelLoadingManager.CurrentlyLoadedLevel.showUnlockMessage)
        {
            levelLoadingManager.CurrentlyLoadedLevel.showUnlockMessage = false;
            DOVirtual.DelayedCall(1f, () => cachedSoundController.PlayMenuMusic(false));

            TweenCallback cb = () =>
            {
                levelLoadingManager.UnloadCurrentLevel();
                currentState = UIStates.WorldSelect;
                UnlockedDungeonView.SetActive(true);
                upDownSpikesOut();
            };

            upDownSpikesIn(cb);
            return true;
        }
        else if (levelLoadingManager.CurrentlyLoadedLevel.showUnlockHard && PlayerPrefsHelper.DifficultyIsEasy)
        {
            levelLoadingManager.CurrentlyLoadedLevel.showUnlockHard = false;
            // Lets the player switch difficulty and refreshes the settings buttons right away.
            playerPrefsHelper.AllowUserToSwitchDifficulty = true;
            updateEasyHardButtons();

            DOVirtual.DelayedCall(1f, () => cachedSoundController.PlayMenuMusic(false));

            TweenCallback cb = () =>
            {
                levelLoadingManager.UnloadCurrentLevel();
                currentState = UIStates.WorldSelect;

                UnlockedHardView.SetActive(true);
                upDownSpikesOut();
            };

            upDownSpikesIn(cb);

            return true;
        }
        return false;
    }


    public void Finish_OnNextClick()
    {
        // Unlocking comes first, so loadNextLevelOrGoToNextWorld sees the next level's new
        // IsUnlocked flag.
        playerPrefsHelper.UnlockDependenciesForFinishedLevel(currentWorldIndex, currentLevelIndex);

        if (showUnlockScreen())
        {
            return;
        }

        // The finished level is unloaded before the next one is requested.
        levelLoadingManager.UnloadCurrentLevel();
        loadNextLevelOrGoToNextWorld();
    }
    public void Finish_OnMenuClick()
    {
        // Unlocks apply whichever way the player leaves Finish.
        playerPrefsHelper.UnlockDependenciesForFinishedLevel(currentWorldIndex, currentLevelIndex);

        if (showUnlockScreen())
        {
            return;
        }

        DOVirtual.DelayedCall(1f, () => cachedSoundController.PlayMenuMusic(false));

        TweenCallback cb = () =>
        {
            levelLoadingManager.UnloadCurrentLevel();
            currentState = UIStates.WorldSelect;
            upDownSpikesOut();
        };

        upDownSpikesIn(cb);
    }
    public void Finish_OnHighscoresClick()
    {
        showHighscores();
        cachedSoundController.PlayMenuButtonSound();
    }

    public void Finish_UnlockedDungeonOkClick()
    {
        // Closes the message and takes the world scroller to page 1, updating arrows, title and
        // stats to match.
        UnlockedDungeonView.SetActive(false);

        WorldScrollRect.GoToScreen(1, false);
        OnLeveSelectPanelDragEnded(1);
    }

    public void Finish_UnlockedHardOkClick()
    {
        UnlockedHardView.SetActive(false);
    }

    public void Finish_OnRetryClick()
    {
        // Restarting still records the unlocks earned by finishing the level.
        playerPrefsHelper.UnlockDependenciesForFinishedLevel(currentWorldIndex, currentLevelIndex);

        if(showUnlockScreen())
        {
            return;
        }

        analyticsController.Retry(AnalyticsController.ContinueTypes.Restart);

        TweenCallback cb = () =>
        {
            FinishView.SetActive(false);
            levelLoadingManager.avatarController.RestartFromBeginning();
            currentState = UIStates.Play;

        };

        doDeathAnimation(0, 1f, cb);

        cachedSoundController.PlayMenuButtonSound();
        cachedSoundController.PlayLevelStartMusic();
    }
    #endregion


    #region SettingsView

    [Header("Settings")]
    public GameObject SettingsWiew;
    public Scrollbar SettingsSoundSB;
    public Scrollbar SettingsMusicSB;

    public GameObject DebugButtons;

    public GameObject RestorePurchaseButton;
    public GameObject QuitButton;

    public GameObject DifficultyEasyButton;
    public GameObject DifficultyHardButton;

    /// <summary>
    /// Assigned in initSettings and used by nearly every handler; Start runs initSettings before
    /// playIntroAnimation, which is the first method here to use it.
    /// </summary>
    private SoundController cachedSoundController;

    void initSettings()
    {
        cachedSoundController = PrefabSingleton<Grid>.Instance.SoundController;

        RestorePurchaseButton.SetActive(false);
        QuitButton.SetActive(true);

        // The debug buttons appear only in debug builds.
        if (Debug.isDebugBuild)
        {
            DebugButtons.SetActive(true);
        }
        else
        {
            DebugButtons.SetActive(false);
        }
        updateEasyHardButtons();
    }

    void Settings_Enter()
    {
        Image settingsViewImage = SettingsWiew.GetComponent<Image>();
        // Over the menus the backdrop is a light 0.3 alpha black; over gameplay it is a darker
        // 0.78.
        if (previousState == UIStates.Start || previousState == UIStates.WorldSelect)
        {
            settingsViewImage.color = new Color(0, 0, 0, 0.3f);
        }
        else
        {
            settingsViewImage.color = new Color(0, 0, 0, 0.78f);
        }

        SettingsSoundSB.value = PlayerPrefsHelper.SoundVolume;
        SettingsMusicSB.value = PlayerPrefsHelper.MusicVolume;

        SettingsWiew.SetActive(true);
    }

    void Settings_Tick()
    {
    }

    void Settings_Exit()
    {
        SettingsWiew.SetActive(false);
    }

    public void  Settings_OnSoundVolumeChanged()
    {
        cachedSoundController.SetSoundVolume(SettingsSoundSB.value);
    }

    public void  Settings_OnMusicVolumeChanged()
    {
        cachedSoundController.SetMusicVolume(SettingsMusicSB.value);
    }

    public void  Settings_OnResetProgressClick()
    {
        // Resets the stored prefs and deletes the local character data; no view is refreshed here.
        PrefabSingleton<Grid>.Instance.PlayerPrefsHelper.ResetPlayerPrefs();
        CharacterPersistenceHelper.instance.DeleteLocalConfiguration();
    }

    public void  Settings_OnQuitClick()
    {
        Application.Quit();
    }

    public void  Settings_OnGetCoinClick()
    {
        // Debug helper: adds 10 coins without the clamp used by IncreaseCurrency, then redraws the
        // stats.
        playerPrefsHelper.TotalCurrency += 10;
        updateStats();
    }

    public void  Settings_OnUnlockAllLevelsClick()
    {
        playerPrefsHelper.UnlockAllLevels();
    }

    public void  Settings_OnFPSClick()
    {
        HUDFPS fpsCounter = GetComponent<HUDFPS>();
        fpsCounter.enabled = !fpsCounter.enabled;
    }

    public void  Settings_OnBackClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        // Returns to whatever state opened Settings.
        currentState = previousState;
    }

    public void  Settings_OnHighscoresClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        showHighscores();
    }

    public void  Settings_OnRestorePurchaseClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        iAPController.RestorePurchases();
    }

    public void  Settings_OnEasyClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        // Only the button for the current difficulty is shown, so pressing the easy button
        // switches to hard, and the hard button below switches to easy.
        PlayerPrefsHelper.DifficultyIsEasy = false;
        updateEasyHardButtons();
    }

    public void  Settings_OnHardClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        PlayerPrefsHelper.DifficultyIsEasy = true;
        updateEasyHardButtons();
    }

    /// <summary>
    /// Until switching is allowed, only a disabled easy button shows. Afterwards the button
    /// matching the current difficulty shows and is made interactable again if it had been
    /// disabled.
    /// </summary>
    void updateEasyHardButtons()
    {
        if (!playerPrefsHelper.AllowUserToSwitchDifficulty)
        {
            DifficultyEasyButton.SetActive(true);
            makeButtonInteractable(DifficultyEasyButton.GetComponent<Button>(), false);
            DifficultyHardButton.SetActive(false);
        }
        else
        {
            Button b = DifficultyEasyButton.GetComponent<Button>();
            if(!b.interactable)
            {
                makeButtonInteractable(b, true);
            }

            DifficultyEasyButton.SetActive(PlayerPrefsHelper.DifficultyIsEasy);
            DifficultyHardButton.SetActive(!PlayerPrefsHelper.DifficultyIsEasy);
        }
    }
    #endregion

    #region ShopView
    [Header("Shop")]
    public GameObject ShopView;
    public GameObject UnlockAll;
    public GameObject ShopGetEpicTextGO;
    public GameObject ShopUnlocksAllTextGO;
    public Button ShopUnlockAllBtn;
    public Text TotalCurrencyShop;

    private IAPController iAPController;

    void initShop()
    {
        iAPController = PrefabSingleton<Grid>.Instance.IAPCcntroller;
    }

    void Shop_Enter()
    {
        Image shopViewImage = ShopView.GetComponent<Image>();
        // Same backdrop rule as Settings: light over menus, dark over gameplay.
        if (previousState == UIStates.Start || previousState == UIStates.WorldSelect)
        {
            shopViewImage.color = new Color(0, 0, 0, 0.3f);
        }
        else
        {
            shopViewImage.color = new Color(0, 0, 0, 0.78f);
        }

        UpdateShopViewUI();
        ShopView.SetActive(true);
    }

    void Shop_Tick()
    {
    }

    void Shop_Exit()
    {
        ShopView.SetActive(false);
    }

    /// <summary>
    /// Shows the unlock-all offer as owned or for sale, writes the balance either at once or with a
    /// punch and scramble, and ends by hiding the preloader that the purchase buttons show.
    /// </summary>
    public void UpdateShopViewUI(bool animated = false)
    {
        print("UI: update currency display in shop view!");
        if (PrefabSingleton<Grid>.Instance.PlayerPrefsHelper.PurchasedRemoveAds)
        {
            makeButtonInteractable(ShopUnlockAllBtn, false);
            UnlockAll.SetActive(true);
            ShopGetEpicTextGO.SetActive(false);
            ShopUnlocksAllTextGO.SetActive(false);
        }
        else
        {
            makeButtonInteractable(ShopUnlockAllBtn, true);
            UnlockAll.SetActive(false);
            ShopGetEpicTextGO.SetActive(true);
            ShopUnlocksAllTextGO.SetActive(true);
        }

        if (!animated)
        {
            TotalCurrencyShop.text = playerPrefsHelper.TotalCurrency + "";
        }
        else
        {
            RectTransform parent = TotalCurrencyShop.transform.parent.gameObject.GetComponent<RectTransform>();
            parent.DOPunchScale(parent.localScale * 0.12f, 1f, 1, 1);
            TotalCurrencyShop.DOText(playerPrefsHelper.TotalCurrency + "", 1, false, ScrambleMode.Numerals);
        }

        showPreloader(false);
    }

    public void  Shop_OnSmallBundleClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        // The preloader covers the shop until UpdateShopViewUI hides it or the player dismisses
        // it.
        showPreloader(true);
        iAPController.BuyProductID(IAPController.kProductIDCoinsSmall);
    }
    public void  Shop_OnMediumBundleClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        showPreloader(true);
        iAPController.BuyProductID(IAPController.kProductIDCoinsMedium);
    }
    public void  Shop_OnLargeBundleClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        showPreloader(true);
        iAPController.BuyProductID(IAPController.kProductIDCoinsLarge);
    }
    public void  Shop_OnEpicClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        showPreloader(true);
        iAPController.BuyProductID(IAPController.kProductIDUnlockAll);
    }

    public void  Shop_OnBackClick()
    {
        cachedSoundController.PlayMenuButtonSound();
        currentState = previousState;
    }
    #endregion


    #region AdController
    /// <summary>
    /// Writes the plays left before the next ad into all four labels, or hides them all once ads
    /// have been removed; nothing in this class turns them back on.
    /// </summary>
    private void updateAdCountdownLabels()
    {
        if (!playerPrefsHelper.PurchasedRemoveAds)
        {

            string countdownString = "AD COUNTDOWN: " + adCondtoller.PlaysBeforeAd;

            AdCountdownLabelPause.text = countdownString;
            AdCountdownLabelWS.text = countdownString;
            AdCountdownLabelRetry.text = countdownString;
            AdCountdownLabelFinish.text = countdownString;
        }
        else
        {
            AdCountdownLabelPause.gameObject.SetActive(false);
            AdCountdownLabelWS.gameObject.SetActive(false);
            AdCountdownLabelRetry.gameObject.SetActive(false);
            AdCountdownLabelFinish.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The avatar is set up for an ad and the preloader shown only when an ad actually opened; the
    /// countdown labels are refreshed either way.
    /// </summary>
    public bool TryToShowAdd()
    {
        bool showed = adCondtoller.TryToShowAd();
        if (showed)
        {
            levelLoadingManager.avatarController.ConfigureForShowingAd();
            showPreloader(true);
        }
        updateAdCountdownLabels();
        return showed;
    }

    private void showIncentivisedAd()
    {
        showPreloader(true);
        // The avatar controller is checked for null here because this can run while no level is
        // loaded.
        if (levelLoadingManager.avatarController != null)
        {
            levelLoadingManager.avatarController.ConfigureForShowingAd();
        }
        adCondtoller.ShowIncentivised();
    }

    public void RescaleUIToFitBanner(float height)
    {
    }

    public void AdFinishedShowing()
    {
        showPreloader(false);
        levelLoadingManager.avatarController.ConfigureAfterShowingAd();
    }

    /// <summary>
    /// The preloader is hidden and the avatar restored whether or not the ad was watched to the
    /// end; only a completed ad pays coins. Those coins skip IncreaseCurrency's clamp, and the
    /// retry buttons are re-evaluated, so a coin continue may become affordable.
    /// </summary>
    public void IncentivisedAdEndedComplete(bool complete)
    {
        showPreloader(false);
        if (levelLoadingManager.avatarController != null)
        {
            levelLoadingManager.avatarController.ConfigureAfterShowingAd();
        }
        if (complete)
        {
            playerPrefsHelper.TotalCurrency += adCondtoller.coinsForIncentivised;
            updateRetryUseCoinButton();
            updateRetryCoinDisplay();

            updateAdCountdownLabels();
        }
    }
    #endregion
    #region Preloader
    [Header("Preloader")]
    public GameObject PreloaderView;
    public RectTransform PreloaderCharacterRT;
    public Button DeactivatePreloaderButton;
    private float initialPreloaderCharacterY;
    private bool preloaderVisible = false;

    private void initPreloader()
    {
        initialPreloaderCharacterY = PreloaderCharacterRT.anchoredPosition.y;
    }

    /// <summary>
    /// Records the visible flag and, when showing, hides the dismiss button for 4s and raises the
    /// character from 0.2 screen heights below over 0.4s; hiding just switches the view off.
    /// </summary>
    private void showPreloader(bool show)
    {
        preloaderVisible = show;
        if (show)
        {
            PreloaderView.SetActive(true);
            DeactivatePreloaderButton.gameObject.SetActive(false);

            DOVirtual.DelayedCall(4f, () => DeactivatePreloaderButton.gameObject.SetActive(true));
            
            PreloaderCharacterRT.anchoredPosition = new Vector2(PreloaderCharacterRT.anchoredPosition.x, initialPreloaderCharacterY - screenHeight * 0.2f);
            PreloaderCharacterRT.DOAnchorPosY(initialPreloaderCharacterY, 0.4f).SetEase(Ease.OutCubic);
        }
        else
        {
            PreloaderView.SetActive(false);
        }
    }

    public void PreloaderHideButtonPressed()
    {
        showPreloader(false);
    }
    #endregion
    #region Class methods

    private void showHighscores()
    {
        GameCenterHelper.ShowLeaderboards();
    }

    private void resetCoinCounter()
    {
        coinsCollectedSinceLevelStart = 0;
    }

    private void increaseCollectedCoins(int ammount)
    {
        coinsCollectedSinceLevelStart += ammount;
    }
    #endregion

    /// <summary>
    /// Enabled buttons get light text and a fully opaque second image; disabled ones get dark text
    /// and that image at half alpha. The second Image found in the hierarchy, index 1, is the one
    /// changed, and it is skipped when there is only one.
    /// </summary>
    private void makeButtonInteractable(Button button, bool interactable)
    {
        button.interactable = interactable;

        if (interactable)
        {
            Text txt = button.GetComponentInChildren<Text>();
            if (txt != null)
            {
                txt.color = new Color(245f / 255f, 219f / 255f, 98f / 255f, 1);
            }

            Image[] iml = button.GetComponentsInChildren<Image>();
            if (iml.Length > 1)
            {
                Image img = iml[1];
                img.color = new Color(img.color.r, img.color.g, img.color.b, 1);
            }
        }
        else
        {
            Text txt = button.GetComponentInChildren<Text>();
            if (txt != null)
            {
                txt.color = new Color(112f / 255f, 108f / 255f, 40f / 255f, 1);
            }

            Image[] iml = button.GetComponentsInChildren<Image>();
            if (iml.Length > 1)
            {
                Image img = iml[1];
                img.color = new Color(img.color.r, img.color.g, img.color.b, 0.5f);
            }
        }
    }

    #region Utils
    [Header("Utils")]
    public Material UIGrayscaleMaterial;

    /// <summary>
    /// Coins picked up since the last level start; Finish_Enter turns it into the coin reward.
    /// </summary>
    private int coinsCollectedSinceLevelStart = 0;

    /// <summary>
    /// Unscaled time of the last handled Escape press, used to ignore presses within 0.7s of it.
    /// </summary>
    private float backLastPressTimeStamp = 0;

    protected override void Awake()
    {
        base.Awake();
        // Registering in Awake puts this controller in the Grid before any Start method runs.
        PrefabSingleton<Grid>.Instance.RegisterUIController(this);
    }

    void Start()
    {
        // Order matters: characters are loaded before World Select reads them, playerPrefsHelper
        // is set before initWorldSelectView uses it, initTransitions creates the spike sequences,
        // and initSettings caches the sound controller that playIntroAnimation needs.
        GetComponent<CharacterPersistenceHelper>().Init();
        playerPrefsHelper = GetComponent<PlayerPrefsHelper>();
        levelLoadingManager = PrefabSingleton<Grid>.Instance.LevelLoadingManager;
        adCondtoller = PrefabSingleton<Grid>.Instance.AdController;
        analyticsController = PrefabSingleton<Grid>.Instance.AnalyticsController;

        initTransitions();
        initStartView();
        initWorldSelectView();
        initFinishView();
        initSettings();
        initShop();
        initPreloader();
        initPlay();
        updateAdCountdownLabels();
        initRetry();
        playIntroAnimation();
        initialState = UIStates.Start;
    }

    void Update()
    {
        // Escape is ignored within 0.7s of the last handled press, while the spikes or death mask
        // cover the screen, and while a level is loading.
        if (Input.GetKeyDown(KeyCode.Escape) && backLastPressTimeStamp + 0.7f < Time.unscaledTime && !screenIsBlack && levelLoadingManager != null && !levelLoadingManager.IsLoading())
        {
            backLastPressTimeStamp = Time.unscaledTime;
            switch (currentState)
            {
                case UIStates.Play:
                    {
                        Play_OnPauseDown();
                        break;
                    }
                case UIStates.Pause:
                    {
                        Pause_OnBackToMenuClick();
                        break;
                    }
                case UIStates.Retry:
                    {
                        Retry_OnBackToMenuClick();
                        break;
                    }
                case UIStates.Finish:
                    {
                        Finish_OnMenuClick();
                        break;
                    }
                case UIStates.Shop:
                    {
                        Shop_OnBackClick();
                        break;
                    }
                case UIStates.Settings:
                    {
                        Settings_OnBackClick();
                        break;
                    }
                // While an ad is showing, Escape is swallowed.
                case UIStates.ShowingAd:
                    {
                        break;
                    }
                // Start and World Select fall here, so Escape on those screens opens Settings.
                default:
                    currentState = UIStates.Settings;
                    break;
            }
        }
    }
    #endregion

    #region transitions

    [Header("Transitions")]
    public Text LevelText;
    /// <summary>
    /// Spikes used by upDownSpikesIn and upDownSpikesOut for level changes; the death spikes are
    /// used only by doDeathAnimation.
    /// </summary>
    public RectTransform[] LoadLevelTransitionSpikes;
    public RectTransform[] DeathTransitionSpikes;
    public GameObject TransitionMask;
    public GameObject DeathMask;

    private Sequence transitionAS;
    private Sequence deathAS;
    private RectTransform levelTextRT;

    /// <summary>
    /// Set when a spikes-in showed level text, so the next spikes-out moves the text away as well.
    /// </summary>
    private bool takeTextOut;
    /// <summary>
    /// True while a transition covers the screen: from upDownSpikesIn until the end of
    /// upDownSpikesOut, or for the length of a death animation.
    /// </summary>
    private bool screenIsBlack = false;

    /// <summary>
    /// Index into the tutorial levels that willLoadTutorialLevel loads.
    /// </summary>
    private int tutorialIndex = 0;

    void initTransitions()
    {
        TransitionMask.SetActive(false);
        levelTextRT = LevelText.GetComponent<RectTransform>();

        // Empty sequences exist from the start, so upDownSpikesOut has a sequence to check even if
        // no spikes-in has run.
        transitionAS = DOTween.Sequence();
        deathAS = DOTween.Sequence();
    }

    /// <summary>
    /// Each spike resets to scale 1 at the top of the screen, then over 0.5s scales by 12 more (to
    /// 13) and drops to y 0, starting at delay plus up to 0.05s of jitter. Level text drops in
    /// during the second half. The callback runs at delay + 0.5s, e.g. 1.0s with a 0.5s delay.
    /// </summary>
    void upDownSpikesIn(TweenCallback callback = null, float delay = 0, string levelText = null, Color textColor = default(Color))
    {
        Vector3 spikesTargetScale = new Vector3(12f, 12f, 1f);
        float duration = 0.5f;
        transitionAS = DOTween.Sequence();
        for (int i = 0; i < LoadLevelTransitionSpikes.Length; i++)
        {
            RectTransform spike = LoadLevelTransitionSpikes[i];
            spike.localScale = Vector3.one;
            spike.anchoredPosition = new Vector2(spike.anchoredPosition.x, screenHeight);

            float startTime = UnityEngine.Random.value * 0.05f + delay;
            transitionAS.Insert(startTime, spike.DOBlendableScaleBy(spikesTargetScale, duration));
            transitionAS.Insert(startTime, spike.DOAnchorPosY(0, duration));

        }

        levelTextRT.anchoredPosition = new Vector2(levelTextRT.anchoredPosition.x, screenHeight);
        if (!string.IsNullOrEmpty(levelText))
        {
            LevelText.text = levelText;
            LevelText.color = textColor;
            transitionAS.Insert(delay + duration / 2, levelTextRT.DOAnchorPosY(0, duration / 2));
            takeTextOut = true;
        }

        if (callback != null)
        {
            transitionAS.InsertCallback(delay + duration, callback);
        }

        // The mask and screenIsBlack switch on immediately, not when the spikes land, so Escape is
        // blocked for the whole transition.
        TransitionMask.SetActive(true);
        cachedSoundController.PlayMenuTransitionSound();
        screenIsBlack = true;
    }

    void upDownSpikesOut(TweenCallback callback = null)
    {
        // A spikes-in still running is jumped to its end before the reverse starts.
        if (transitionAS.IsPlaying())
        {
            transitionAS.Complete();
        }
        float duration = 0.5f;
        transitionAS = DOTween.Sequence();
        if (callback != null)
        {
            // Appended first, so the callback runs at the start of the reveal while the screen is
            // still covered.
            transitionAS.AppendCallback(callback);
        }
        if (takeTextOut)
        {
            takeTextOut = false;
            transitionAS.Append(levelTextRT.DOAnchorPosY(-screenHeight, duration));
        }
        for (int i = 0; i < LoadLevelTransitionSpikes.Length; i++)
        {
            RectTransform spike = LoadLevelTransitionSpikes[i];

            // Spikes shrink back to scale 1 and leave downward over 0.5s, each starting within
            // 0.05s of the others.
            float random = UnityEngine.Random.value * 0.05f;
            transitionAS.Insert(random, spike.DOScale(Vector3.one, duration));
            transitionAS.Insert(random, spike.DOAnchorPosY(-screenHeight, duration));

        }
        // Appended last, so the mask and the Escape block are lifted only after every spike and
        // the text are gone.
        transitionAS.AppendCallback(() =>
        {
            TransitionMask.SetActive(false);
            screenIsBlack = false;
        });
    }

    /// <summary>
    /// Each spike grows from zero by (10, 15, 4) over half the duration, less its jitter, then
    /// shrinks back to zero. The callback runs at the peak. With delay 0 and duration 1: growing
    /// over 0–0.5s, callback at 0.5s, mask cleared at 1.0s.
    /// </summary>
    void doDeathAnimation(float delay, float duration, TweenCallback callback = null)
    {
        screenIsBlack = true;
        deathAS = DOTween.Sequence();
        float halfDuration = duration * 0.5f;
        Vector3 targetScale = new Vector3(10, 15f, 4);
        for (int i = 0; i < DeathTransitionSpikes.Length; i++)
        {
            RectTransform spike = DeathTransitionSpikes[i];
            spike.localScale = Vector3.zero;
            float random = UnityEngine.Random.value * 0.05f;
            deathAS.Insert(delay + random, spike.DOBlendableScaleBy(targetScale, halfDuration - random));
            deathAS.Insert(delay + halfDuration, spike.DOScale(Vector3.zero, halfDuration - random).SetEase(Ease.OutCubic));
        }
        if (callback != null)
        {
            deathAS.InsertCallback(delay + halfDuration, callback);
        }
        deathAS.InsertCallback(delay + duration, () =>
        {
            DeathMask.SetActive(false);
            screenIsBlack = false;
        });
        DeathMask.SetActive(true);
    }


    public void LevelLoaderFinishedWorking()
    {
        // The loaded level is revealed and the state set to Play while the spikes still cover the
        // screen; then they open.
        TweenCallback cb = () =>
        {
            levelLoadingManager.ShowLoadedLevel();
            currentState = UIStates.Play;

        };

        upDownSpikesOut(cb);
    }
    #endregion


    #region Tutorial
    bool didFinishTutorial()
    {
        return PlayerPrefsHelper.DidFinishTutorial;
    }

    bool finishedTutorialLoadNextTutorial()
    {
        // Always false here, so changeStateToFinish never takes its early return.
        return false;
    }

    /// <summary>
    /// Returns false once the tutorial is finished or when tutorialIndex is past the last tutorial
    /// level. Otherwise it covers the screen, resets the coin counter and returns true; the
    /// callback unloads any level and loads the tutorial level at tutorialIndex, read when the
    /// callback runs.
    /// </summary>
    bool willLoadTutorialLevel()
    {
        if (didFinishTutorial())
        {
            return false;
        }
        bool willLoadLevel = false;

        if (tutorialIndex < persistentConfigHolder.TutorialLevels.Length)
        {
            willLoadLevel = true;
            TweenCallback cb = () =>
            {
                levelLoadingManager.UnloadCurrentLevel();
                levelLoadingManager.LoadLevel(new LevelInfoSerialisable(persistentConfigHolder.TutorialLevels[tutorialIndex]));
            };

            upDownSpikesIn(cb);
            resetCoinCounter();

        }
        return willLoadLevel;
    }
    #endregion
}
