// The menu scene, built in code as the editor's scene holds it: Grid with the start-up workers, the sound
// controller, the UI with every view GameUIController names, and the event system.
using System;
using System.Collections.Generic;
using System.Reflection;
using Teltavex.WorkSpacer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the menu scene in code: Grid with its ad, analytics and purchase workers, the sound
/// controller, an event system, and a UI root holding GameUIController with one child view per menu
/// state. Build wires each view's buttons, labels and pagers into the controller's fields and fills
/// the persistent configuration with two worlds, a bonus world, a tutorial and three characters.
/// Everything is built under four inactive roots that are switched on only at the end, after the
/// views other than Start and World Select are hidden. Small helpers make rect-transform children,
/// buttons, scrollbars, pagers, level data and placeholder clips.
/// </summary>
public static class MenuScene {
	/// <summary>
	/// The scene name Program registers this build under and loads by default.
	/// </summary>
	public const string Name = "Menu";

	/// <summary>
	/// A JSON object of five integer settings, set on AdController next to the URL it is given.
	/// </summary>
	const string AdConditions = "{\"playsBeforeFirstAd\":3,\"playsBetweenAds\":3,\"coinsForIncetivisedAd\":10,\"coinsToRetry\":3,\"coinsForShield\":2}";

	public static void Build(string adConditionsUrl) {
		// The roots wake up once filled in, as a loaded scene's objects do.
		GameObject grid = Root("Grid"), sound = Root("SoundController"), ui = Root("UI", typeof(RectTransform)), events = Root("EventSystem");

		// Grid gets the sound root as its prefab, then a WorkSpacer whose worker list names the
		// ad, analytics and purchase controllers in that order.
		Grid g = grid.AddComponent<Grid>();
		g.SoundControllerPrefab = sound;
		WorkSpacer spacer = grid.AddComponent<WorkSpacer>();
		AdController ads = grid.AddComponent<AdController>();
		ads.adConditionsURL = adConditionsUrl;
		ads.adConditionsString = AdConditions;
		spacer.Workers = new WorkSpacerWorker[] { ads, grid.AddComponent<AnalyticsController>(), grid.AddComponent<IAPController>() };
		grid.AddComponent<GameCenterHelper>();

		SoundController sc = sound.AddComponent<SoundController>();
		// A blank clip goes in each public clip field; each of the two worlds gets its own
		// WorldMusic filled the same way.
		Clips(sc);
		sc.WorldsMusic = new WorldMusic[] { Clips(new WorldMusic()), Clips(new WorldMusic()) };

		events.AddComponent<EventSystem>();

		// The UI root: its size is the canvas the menus animate over.
		ui.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
		// Persistence, player prefs and characters sit on the UI root beside the controller; the
		// FPS display starts disabled.
		PersistentConfigurationHolder config = ui.AddComponent<PersistentConfigurationHolder>();
		ui.AddComponent<PlayerPrefsHelper>();
		CharacterPersistenceHelper characters = ui.AddComponent<CharacterPersistenceHelper>();
		GameUIController c = ui.AddComponent<GameUIController>();
		ui.AddComponent<Text>();
		ui.AddComponent<HUDFPS>().enabled = false;
		Transform root = ui.transform;
		// Colours are byte values over 255: 112/255 is about 0.44.
		c.UIGrayscaleMaterial = new Material(Shader.Find("UI/Grayscale")) { name = "UIGrayscale" };
		c.DisabledLevelBtnTextColor = new Color(112f / 255f, 108f / 255f, 40f / 255f, 1);
		c.buttonLightYellowTextColor = new Color(245f / 255f, 219f / 255f, 98f / 255f, 1);
		c.BtnBgEasyForest = Sprite.Blank("BtnBgEasyForest");
		c.BtnBgHardForest = Sprite.Blank("BtnBgHardForest");
		c.BtnBgEasyDungeon = Sprite.Blank("BtnBgEasyDungeon");
		c.BtnBgHardDungeon = Sprite.Blank("BtnBgHardDungeon");

		// Start
		Transform start = Make("StartView", root).transform;
		c.StartView = start.gameObject;
		c.BackgroundRT = Make<RectTransform>("Background", start, typeof(Image));
		c.ArcadeRT = Make<RectTransform>("Arcade", start, typeof(Image));
		c.TitleRT = Make<RectTransform>("Title", start, typeof(Image));
		// The play button is a child of the title and the run animator a child of the character's
		// rect, so each moves with its parent.
		c.PlayButton = Btn("PlayButton", c.TitleRT, c.Start_OnPlayClick);
		c.ChainImage = Make<Image>("Chain", start);
		c.CharacterRT = Make<RectTransform>("Character", start);
		c.CharacterAnimator = Make<Animator>("CharacterRun", c.CharacterRT, typeof(Image));
		c.CharacterSquashedGO = Make("CharacterSquashed", start, typeof(Image));
		c.SettingsCompRT = Make<RectTransform>("SettingsComp", start);
		c.SettingsButton = Btn("SettingsButton", c.SettingsCompRT, c.Start_OnSettingsClick);
		c.ShopButton = Btn("ShopButton", start, c.Start_OnShopClick);
		c.ShopButtonRT = c.ShopButton.GetComponent<RectTransform>();

		// World Select: the worlds' pages, the characters' pages, arrows, labels and titles.
		Transform ws = Make("WorldSelectView", root).transform;
		c.WorldSelectView = ws.gameObject;
		// The world titles sit outside the view: they are gathered while the view is hidden.
		c.WorldTitle = Make("WorldTitle", root);
		foreach (string title in new[] { "ForestTitle", "DungeonTitle", "BonusTitle" }) {
			Make(title, c.WorldTitle.transform, typeof(Image));
		}
		c.TotalCurrencyLabel = Make<Text>("CoinsLabel", ws);
		c.TotalShieldsLabel = Make<Text>("ShieldsLabel", ws);
		c.WorldStarsLabel = Make<Text>("StarsLabel", ws);
		c.WorldKeysLabel = Make<Text>("KeysLabel", ws);
		c.AdCountdownLabelWS = Make<Text>("AdCountdownWorldSelect", ws);
		c.HardOverlayGameObjects = new[] { Make("HardOverlay", ws, typeof(Image)) };
		// The world and character arrows pass -1 or 1 to one shared handler per pair; only their
		// objects are kept.
		c.PrevWorldBtn = Btn("PrevWorldButton", ws, () => c.WorldSelect_OnWorldPrevNextClick(-1)).gameObject;
		c.NextWorldBtn = Btn("NextWorldButton", ws, () => c.WorldSelect_OnWorldPrevNextClick(1)).gameObject;
		c.PrevCharBtn = Btn("PrevCharacterButton", ws, () => c.WorldSelect_OnCharacterPrevNextClick(-1)).gameObject;
		c.NextCharBtn = Btn("NextCharacterButton", ws, () => c.WorldSelect_OnCharacterPrevNextClick(1)).gameObject;
		c.PurchaseCharBtn = Btn("PurchaseButton", ws, c.WorldSelect_OnPurchaseClick).gameObject;
		// The world pager is 1080 wide, the UI root's width, so one page spans the canvas; the
		// character pager is 300.
		c.WorldScrollRect = Scroller("WorldScroll", ws, 1080, c.OnLeveSelectPanelDragEnded);
		c.PlayerScrollRect = Scroller("PlayerScroll", ws, 300, c.OnPlayerSelectPanelDragEnded);

		// Two worlds of three levels (a key on the first and last, a star on the last two), each level
		// unlocking the next; the last world holds four bonus levels per world.
		string[] worldNames = { "Forest", "Dungeon" };
		Color[] textColors = { new Color(0.6f, 0.9f, 0.4f, 1), new Color(0.8f, 0.8f, 0.9f, 1) };
		config.GameWorlds = new List<WorldInfo>();
		LevelInfo[] bonus = new LevelInfo[8];
		for (int w = 0; w < 2; w++) {
			LevelInfo[] levels = new LevelInfo[3];
			// Each world's page is a child of the pager's content, so pages follow world order,
			// with Bonus added last.
			Transform panel = Make(worldNames[w], c.WorldScrollRect.Content).transform;
			for (int l = 0; l < 3; l++) {
				// Level numbers run on across worlds: w 1, l 2 gives n 6. Each level unlocks the
				// next one's hard scene name, so Level3 unlocks Level4Hard across the world break,
				// and Level6 unlocks none.
				int n = w * 3 + l + 1;
				levels[l] = Level("Level" + n, (WorldArtType)w, n < 6 ? "Level" + (n + 1) + "Hard" : null);
				// Keys go on a world's levels 1 and 3, stars on 2 and 3.
				levels[l].key = l != 1 ? LevelConsumable.Available : LevelConsumable.Unavailable;
				levels[l].star = l != 0 ? LevelConsumable.Available : LevelConsumable.Unavailable;
				// Buttons are named like "Level 1-2" and labelled "2", with no click listener, and
				// carry five badge images in a fixed order.
				Button b = Btn("Level " + (w + 1) + "-" + (l + 1), panel, null, (l + 1) + "");
				foreach (string badge in new[] { "KeySlot", "Key", "Star", "HardOverlay", "HardBadge" }) {
					Make(badge, b.transform, typeof(Image));
				}
			}
			// Only each world's third level shows a message: Forest's the unlock message,
			// Dungeon's the hard one.
			levels[2].showUnlockMessage = w == 0;
			levels[2].showUnlockHard = w == 1;
			for (int i = 0; i < 4; i++) {
				// Eight bonus slots, four per world: w 1, i 3 lands at index 7 as Bonus8.
				bonus[w * 4 + i] = Level("Bonus" + (w * 4 + i + 1), (WorldArtType)w, null);
			}
			config.GameWorlds.Add(new WorldInfo {
				WorldName = worldNames[w], WorldLevels = levels, WorldPanel = panel, LevelButtonTextColor = textColors[w]
			});
		}
		// The bonus page: child 0 the bonus level buttons, child 1 a lock per world with an image per star.
		Transform bonusPage = Make("Bonus", c.WorldScrollRect.Content).transform;
		Transform bonusLevels = Make("BonusLevels", bonusPage).transform, locks = Make("BonusLocks", bonusPage).transform;
		// Bonus buttons are numbered as world 3, "Level 3-1" to "Level 3-8", with three badges
		// each.
		for (int i = 0; i < bonus.Length; i++) {
			Button b = Btn("Level 3-" + (i + 1), bonusLevels, null, (i + 1) + "");
			foreach (string badge in new[] { "Star", "HardOverlay", "HardBadge" }) {
				Make(badge, b.transform, typeof(Image));
			}
		}
		// One lock per world, each with two star images.
		for (int w = 0; w < 2; w++) {
			Button b = Btn("Bonus Lock " + (w + 1), locks, null);
			for (int s = 0; s < 2; s++) {
				Make("Star " + (s + 1), b.transform, typeof(Image));
			}
		}
		config.GameWorlds.Add(new WorldInfo {
			WorldName = "Bonus", WorldLevels = bonus, WorldPanel = bonusPage, LevelButtonTextColor = new Color(1, 0.85f, 0.3f, 1)
		});
		LevelInfo tutorial = Level("Tutorial1", WorldArtType.Forest, null);
		// Level gives every level a hard scene name; the tutorial's is pointed back at its own
		// scene, so both names load Tutorial1.
		tutorial.sceneName = "Tutorial1";
		config.TutorialLevels = new[] { tutorial };

		// Three characters, the first free and unlocked.
		characters.Characters = new CharacterInfo[3];
		// Prices run 0, 50 and 100, and only Id 0 starts unlocked; each CharacterInfo sits on its
		// own button in the character pager, all sharing one click handler.
		for (int i = 0; i < 3; i++) {
			Button b = Btn("Character " + (i + 1), c.PlayerScrollRect.Content, c.WorldSelect_OnPlayerClick);
			characters.Characters[i] = b.gameObject.AddComponent<CharacterInfo>();
			characters.Characters[i].CharacterInfoSerialisable = new CharacterInfoSerialisable {
				Name = "Character " + (i + 1), Id = i, IsUnlocked = i == 0, PurchacePrice = i * 50
			};
			characters.Characters[i].CharacterAvatarAnimation = new RuntimeAnimatorController { name = "Character " + (i + 1) };
		}

		// Play
		Transform play = Make("PlayView", root).transform;
		c.PlayView = play.gameObject;
		c.PauseButton = Btn("PauseButton", play, c.Play_OnPauseDown);
		c.ShieldButton = Btn("ShieldCoinButton", play, c.Play_OnShidleCoinButtonDown);
		// GetChild(0) is the Text label Btn makes, the button's only child at that point.
		c.CoinsPerShieldText = c.ShieldButton.transform.GetChild(0).GetComponent<Text>();
		c.ShieldButtonShields = Btn("ShieldStockButton", play, c.Play_OnShidleShieldsButtonDown);
		c.FreeShieldLeftText = c.ShieldButtonShields.transform.GetChild(0).GetComponent<Text>();
		c.TouchDetechButton = Btn("TouchDetectButton", play, c.Play_OnTouchDetectButtonDown);

		// Retry: the continue button stays outside the view, whose Enter labels it while the view is
		// still hidden; the coin and ad buttons hold their label, then their icon.
		Transform retry = Make("RetryView", root, typeof(Image)).transform;
		c.RetryView = retry.gameObject;
		c.TotalCurrencyText = Make<Text>("RetryCoins", Make("RetryCoinCounter", retry).transform);
		c.UseCoinButton = Btn("UseCoinButton", root, c.Retry_OnUseCoinClick, "CONTINUE", typeof(Animator));
		c.CoinButtonIco = Make<Image>("CoinIcon", c.UseCoinButton.transform);
		c.UseAdButton = Btn("UseAdButton", retry, c.Retry_OnUseAdClick, "GET", typeof(Animator));
		c.AdButtonIco = Make<Image>("AdIcon", c.UseAdButton.transform);
		// The retry and back-to-menu buttons aren't stored; they act only through their listeners.
		Btn("RetryButton", retry, c.Retry_OnRetryClick);
		Btn("RetryMenuButton", retry, c.Retry_OnBackToMenuClick);
		c.AdCountdownLabelRetry = Make<Text>("AdCountdownRetry", retry);

		// Pause
		Transform pause = Make("PauseView", root, typeof(Image)).transform;
		c.PauseView = pause.gameObject;
		Btn("ResumeButton", pause, c.Pause_OnResumeClick);
		Btn("PauseMenuButton", pause, c.Pause_OnBackToMenuClick);
		Btn("PauseRetryButton", pause, c.Pause_OnRetryClick);
		Btn("PauseHighscoresButton", pause, c.Pause_OnHighscoresClick);
		c.FinishLevelBtn = Btn("FinishLevelButton", pause, c.Pause_OnFinishLevelClick).gameObject;
		// Volume controls are Scrollbars; see Slider for how a change reaches the handler.
		c.PauseSoundSB = Slider("PauseSound", pause, c.Pause_OnSoundVolumeChanged);
		c.PauseMusicSB = Slider("PauseMusic", pause, c.Pause_OnMusicVolumeChanged);
		c.AdCountdownLabelPause = Make<Text>("AdCountdownPause", pause);

		// Finish
		Transform finish = Make("FinishView", root, typeof(Image)).transform;
		c.FinishView = finish.gameObject;
		c.CoinBar = Make<RectTransform>("CoinBar", finish);
		c.CoinBarBG = Make<Image>("CoinBarFill", c.CoinBar);
		c.MaxCoinsField = Make<Text>("MaxCoins", finish);
		c.CurrentScoreField = Make<Text>("CurrentScore", finish);
		c.BestScoreField = Make<Text>("BestScore", finish);
		c.TotalScoreField = Make<Text>("TotalScore", finish);
		c.FinishBonusField = Make<Text>("FinishBonus", finish);
		c.CoinBonusField = Make<Text>("CoinBonus", finish);
		c.AdCountdownLabelFinish = Make<Text>("AdCountdownFinish", finish);
		c.HighscoresBtn = Btn("HighscoresButton", finish, c.Finish_OnHighscoresClick);
		Btn("NextButton", finish, c.Finish_OnNextClick);
		Btn("FinishMenuButton", finish, c.Finish_OnMenuClick);
		Btn("FinishRetryButton", finish, c.Finish_OnRetryClick);
		// The unlock messages show over World Select.
		c.UnlockedDungeonView = Make("UnlockedDungeonView", root, typeof(Image));
		Btn("DungeonOkButton", c.UnlockedDungeonView.transform, c.Finish_UnlockedDungeonOkClick);
		c.UnlockedHardView = Make("UnlockedHardView", root, typeof(Image));
		Btn("HardOkButton", c.UnlockedHardView.transform, c.Finish_UnlockedHardOkClick);

		// Settings
		Transform settings = Make("SettingsView", root, typeof(Image)).transform;
		c.SettingsWiew = settings.gameObject;
		c.SettingsSoundSB = Slider("SettingsSound", settings, c.Settings_OnSoundVolumeChanged);
		c.SettingsMusicSB = Slider("SettingsMusic", settings, c.Settings_OnMusicVolumeChanged);
		// The debug buttons share one parent that the controller holds as a single object.
		c.DebugButtons = Make("DebugButtons", settings);
		Btn("GetCoinsButton", c.DebugButtons.transform, c.Settings_OnGetCoinClick);
		Btn("DebugUnlockAllButton", c.DebugButtons.transform, c.Settings_OnUnlockAllLevelsClick);
		Btn("FPSButton", c.DebugButtons.transform, c.Settings_OnFPSClick);
		c.RestorePurchaseButton = Btn("RestorePurchaseButton", settings, c.Settings_OnRestorePurchaseClick).gameObject;
		c.QuitButton = Btn("QuitButton", settings, c.Settings_OnQuitClick).gameObject;
		c.DifficultyEasyButton = Btn("EasyButton", settings, c.Settings_OnEasyClick).gameObject;
		c.DifficultyHardButton = Btn("HardButton", settings, c.Settings_OnHardClick).gameObject;
		Btn("SettingsHighscoresButton", settings, c.Settings_OnHighscoresClick);
		Btn("ResetProgressButton", settings, c.Settings_OnResetProgressClick);
		Btn("SettingsBackButton", settings, c.Settings_OnBackClick);

		// Shop
		Transform shop = Make("ShopView", root, typeof(Image)).transform;
		c.ShopView = shop.gameObject;
		c.TotalCurrencyShop = Make<Text>("ShopCoins", Make("ShopCoinCounter", shop).transform);
		c.UnlockAll = Make("UnlockedAll", shop, typeof(Image));
		c.ShopGetEpicTextGO = Make("ShopGetEpicText", shop, typeof(Text));
		c.ShopUnlocksAllTextGO = Make("ShopUnlocksAllText", shop, typeof(Text));
		c.ShopUnlockAllBtn = Btn("EpicButton", shop, c.Shop_OnEpicClick);
		Btn("SmallBundleButton", shop, c.Shop_OnSmallBundleClick);
		Btn("MediumBundleButton", shop, c.Shop_OnMediumBundleClick);
		Btn("LargeBundleButton", shop, c.Shop_OnLargeBundleClick);
		Btn("ShopBackButton", shop, c.Shop_OnBackClick);

		// Preloader and transitions
		Transform preloader = Make("PreloaderView", root, typeof(Image)).transform;
		c.PreloaderView = preloader.gameObject;
		c.PreloaderCharacterRT = Make<RectTransform>("PreloaderCharacter", preloader, typeof(Image));
		c.DeactivatePreloaderButton = Btn("HidePreloaderButton", preloader, c.PreloaderHideButtonPressed);
		c.TransitionMask = Make("TransitionMask", root);
		c.DeathMask = Make("DeathMask", root);
		// Six spikes each for the level-load and death transitions; the level text sits under the
		// transition mask with them.
		c.LoadLevelTransitionSpikes = new RectTransform[6];
		c.DeathTransitionSpikes = new RectTransform[6];
		for (int i = 0; i < 6; i++) {
			c.LoadLevelTransitionSpikes[i] = Make<RectTransform>("Spike " + (i + 1), c.TransitionMask.transform, typeof(Image));
			c.DeathTransitionSpikes[i] = Make<RectTransform>("DeathSpike " + (i + 1), c.DeathMask.transform, typeof(Image));
		}
		c.LevelText = Make<Text>("LevelText", c.TransitionMask.transform);

		// Views other than Start and World Select wait hidden until their state shows them.
		GameObject[] views = {
			c.PlayView, c.RetryView, c.PauseView, c.FinishView, c.UnlockedDungeonView, c.UnlockedHardView, c.SettingsWiew, c.ShopView,
			c.PreloaderView, c.DeathMask
		};
		// TransitionMask and the world titles aren't in the list and stay active.
		foreach (GameObject view in views) {
			view.SetActive(false);
		}
		// Roots activate in this order, so Grid's components wake before those of the sound
		// controller, the event system and the UI.
		foreach (GameObject r in new[] { grid, sound, events, ui }) {
			r.SetActive(true);
		}
	}

	/// <summary>
	/// Sets the object inactive before any component is added; Build's last loop activates it.
	/// </summary>
	static GameObject Root(string name, params Type[] components) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		foreach (Type t in components) {
			go.AddComponent(t);
		}
		return go;
	}

	/// <summary>
	/// Every UI object gets a RectTransform at creation, and SetParent without keeping world
	/// position keeps its local layout values.
	/// </summary>
	static GameObject Make(string name, Transform parent, params Type[] components) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		foreach (Type t in components) {
			go.AddComponent(t);
		}
		return go;
	}

	/// <summary>
	/// Returns the component if the object already has it, as with RectTransform always or Image
	/// when passed in more, and adds it otherwise.
	/// </summary>
	static T Make<T>(string name, Transform parent, params Type[] more) where T : Component {
		GameObject go = Make(name, parent, more);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// A button with its background image and a label child; click is what the scene's listener calls.
	static Button Btn(string name, Transform parent, UnityAction click, string label = null, params Type[] more) {
		// The Image is added first so it can be the target graphic; extra types such as Animator
		// go on the button object, the label defaults to the name, and a null click leaves no
		// listener.
		Button b = Make<Button>(name, parent, typeof(Image));
		foreach (Type t in more) {
			b.gameObject.AddComponent(t);
		}
		b.targetGraphic = b.GetComponent<Image>();
		Make<Text>("Text", b.transform).text = label ?? name;
		if (click != null) {
			b.onClick.AddListener(click);
		}
		return b;
	}

	static Scrollbar Slider(string name, Transform parent, UnityAction changed) {
		Scrollbar s = Make<Scrollbar>(name, parent, typeof(Image));
		// The new value is dropped; the handler is only called.
		s.onValueChanged.AddListener(v => changed());
		return s;
	}

	// A pager of `width` whose Content holds one page per child.
	static ScrollRectSnapHelper Scroller(string name, Transform parent, float width, UnityAction<int> dragEnded) {
		ScrollRectSnapHelper s = Make<ScrollRectSnapHelper>(name, parent);
		// The pager is square, width by width; its Content child is where callers put the pages.
		s.GetComponent<RectTransform>().sizeDelta = new Vector2(width, width);
		s.Content = Make<RectTransform>("Content", s.transform);
		s.OnDragEnded.AddListener(dragEnded);
		return s;
	}

	static LevelInfo Level(string scene, WorldArtType art, string unlocks) {
		// The easy scene is the given name and the hard one that name plus "Hard"; unlocks is one
		// scene name or none, and every level gets 10 max coins and 60 max time.
		LevelInfo l = ScriptableObject.CreateInstance<LevelInfo>();
		l.name = scene;
		l.sceneNameEasy = scene;
		l.sceneName = scene + "Hard";
		l.UnlocksLevels = unlocks != null ? new[] { unlocks } : new string[0];
		l.UnlockPaths = new string[0];
		l.worldType = art;
		l.maxCoins = 10;
		l.maxTime = 60;
		return l;
	}

	// Blank placeholder clips in every clip field (arrays get two).
	static T Clips<T>(T holder) {
		// Only public fields count; each clip is named after its field, array entries with " 1"
		// and " 2" added.
		foreach (FieldInfo f in holder.GetType().GetFields()) {
			if (f.FieldType == typeof(AudioClip)) {
				f.SetValue(holder, AudioClip.Create(f.Name, 1f));
			} else if (f.FieldType == typeof(AudioClip[])) {
				f.SetValue(holder, new[] { AudioClip.Create(f.Name + " 1", 1f), AudioClip.Create(f.Name + " 2", 1f) });
			}
		}
		return holder;
	}
}
