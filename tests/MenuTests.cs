/*
 * Drives the menus with typed commands (click, wait, key, set, call) through Play. It then checks
 * the UI, the saved preferences and the analytics events those commands leave. The helpers find
 * objects by their scene names, so the assertions depend on those names. The tests cover world and
 * character select, character purchases, settings and debug buttons, the shop and its purchase
 * callback, and the back key. Several tests restart with Play.Start(data: Play.Data) on the same
 * folder to check what was written to disk.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests {
	/// <summary>
	/// GameObject.Find returns null when no active object has the name, and the Null assertions
	/// rely on that. Btn and Images would throw on such a name.
	/// </summary>
	static GameObject Go(string name) { return GameObject.Find(name); }
	static Button Btn(string name) { return Go(name).GetComponent<Button>(); }
	/// <summary>
	/// GetComponentsInChildren includes the button's own Image, so index 0 is that Image when the
	/// button has one, and the child images follow.
	/// </summary>
	static Image[] Images(string button) { return Go(button).GetComponentsInChildren<Image>(); }
	static CharacterInfoSerialisable Character(int i) { return CharacterPersistenceHelper.instance.Characters[i].CharacterInfoSerialisable; }

	[Fact]
	public void WorldSelectScrollsWorldsWithTheirLevelsBadgesAndBonusLocks() {
		// This is a fresh save after the tutorial: the first world, two coins, level 1-2 open and
		// level 1-3 locked.
		Play.ToWorldSelect();
		GameUIController ui = Play.UI;
		Assert.False(ui.PrevWorldBtn.activeSelf);
		Assert.True(ui.NextWorldBtn.activeSelf);
		Assert.Equal("2", ui.TotalCurrencyLabel.text);
		Assert.Equal("0/2", ui.WorldKeysLabel.text);
		Assert.True(Btn("Level 1-2").interactable);
		Assert.False(Btn("Level 1-3").interactable);
		Image[] first = Images("Level 1-1"), third = Images("Level 1-3");
		// Finished level 1-1 shows child image 1 only, out of images 1 to 3. Locked level 1-3
		// shows image 3 with the grayscale material.
		Assert.True(first[1].enabled && !first[2].enabled && !first[3].enabled);
		Assert.True(third[3].enabled);
		Assert.Equal(ui.UIGrayscaleMaterial, third[3].material);
		Assert.Equal(0f, Go("ForestTitle").transform.localPosition.y);
		// Opening and leaving settings must not scroll the world titles, so Forest stays at y 0.
		Play.Do("click SettingsButton", "click SettingsBackButton", "wait 1");
		Assert.Equal(0f, Go("ForestTitle").transform.localPosition.y);

		// Each NextWorldButton click moves one world right and saves the index. The titles shift
		// so that the new world's title sits at y 0 and the old one moves off it.
		Play.Do("click NextWorldButton", "wait 1");
		Assert.Equal(1, PlayerPrefsHelper.WorldIndex);
		Assert.True(ui.PrevWorldBtn.activeSelf && ui.NextWorldBtn.activeSelf);
		Assert.Equal(0f, Go("DungeonTitle").transform.localPosition.y);
		Assert.NotEqual(0f, Go("ForestTitle").transform.localPosition.y);
		Assert.False(Btn("Level 2-1").interactable);
		Assert.Equal(ui.UIGrayscaleMaterial, Images("Level 2-1")[0].material);

		// At the last world the next button hides and both counters read 0/0. A bonus lock is
		// shown and there is no level 3-1 button.
		Play.Do("click NextWorldButton", "wait 1");
		Assert.Equal(2, PlayerPrefsHelper.WorldIndex);
		Assert.False(ui.NextWorldBtn.activeSelf);
		Assert.Equal(("0/0", "0/0"), (ui.WorldKeysLabel.text, ui.WorldStarsLabel.text));
		Assert.NotNull(Go("Bonus Lock 1"));
		Assert.Null(Go("Level 3-1"));
		Assert.True(Program.Run("click UseCoinButton"));
		Assert.IsType<System.NullReferenceException>(Assert.Single(Engine.Errors));
	}

	[Fact]
	public void ALockedCharacterIsBoughtSavedAndPlayedAsTheAvatar() {
		Play.ToWorldSelect();
		Assert.False(Play.UI.PrevCharBtn.activeSelf);
		// A balance of 60 meets the second character's price of 50, which the purchase button
		// shows. Buying leaves 10, makes id 1 the avatar and hides the button.
		Play.Prefs.TotalCurrency = 60;
		Play.Do("click NextCharacterButton", "wait 1");
		Assert.Equal("50", Go("PurchaseButton").GetComponentInChildren<Text>().text);
		Play.Do("click PurchaseButton");
		Assert.Equal(10, Play.Prefs.TotalCurrency);
		Assert.Equal(1, PlayerPrefsHelper.AvatarId);
		Assert.False(Play.UI.PurchaseCharBtn.activeSelf);
		Assert.True(Btn("Character 2").interactable);

		// Quitting writes CharacterInfo.dat as JSON that holds the unlocked flag for id 1. The
		// restart on the same folder reads it back.
		Play.Do("quit");
		Assert.Contains("\"Id\":1,\"IsUnlocked\":true", File.ReadAllText(Path.Combine(Play.Data, "CharacterInfo.dat")));
		Play.Start(data: Play.Data);
		Assert.Equal(1, PlayerPrefsHelper.AvatarId);
		Assert.True(Character(1).IsUnlocked);
		Assert.False(Character(2).IsUnlocked);
		// Clicking Character 1 sets avatar id 0, so button names count from 1 while ids count from
		// 0. Character 2 then gives the level avatar a controller of that name.
		Play.Do("wait 4", "click PlayButton", "wait 2", "click Character 1");
		Assert.Equal(0, PlayerPrefsHelper.AvatarId);
		Play.Do("click Character 2", "click Level 1-1", "wait 3");
		Assert.Equal("Character 2", Play.Avatar.GetComponentInChildren<Animator>().runtimeAnimatorController.name);
	}

	[Fact]
	public void ACharacterIsNotBoughtWhileTheBalanceFallsShortOfItsPrice() {
		Play.ToWorldSelect();
		// 49 is one short of the price of 50, so the purchase button is disabled.
		Play.Prefs.TotalCurrency = 49;
		Play.Do("click NextCharacterButton", "wait 1");
		Assert.False(Btn("PurchaseButton").interactable);
		// Calling the handler directly gets round the disabled button, so the handler itself must
		// refuse, leaving the balance, the lock and the avatar unchanged.
		Play.Do("call WorldSelect_OnPurchaseClick");
		Assert.Equal(49, Play.Prefs.TotalCurrency);
		Assert.False(Character(1).IsUnlocked);
		Assert.Equal(0, PlayerPrefsHelper.AvatarId);
	}

	[Fact]
	public void SettingsSaveVolumesGiveDebugAidsAndGoBack() {
		Play.Start();
		Play.Do("wait 4", "click SettingsButton");
		Assert.Equal(UIStates.Settings, Play.UI.publicCurrentState);
		Assert.True(Play.UI.SettingsWiew.activeSelf);
		// While difficulty switching is not allowed, EasyButton is disabled and HardButton does
		// not exist.
		Assert.False(Btn("EasyButton").interactable);
		Assert.Null(Go("HardButton"));
		// The slider values go straight into the volume preferences.
		Play.Do("set SettingsMusic 0.25", "set SettingsSound 0.5");
		Assert.Equal(0.25f, PlayerPrefsHelper.MusicVolume);
		Assert.Equal(0.5f, PlayerPrefsHelper.SoundVolume);
		// GetCoins raises the balance from 0 to 10, unlock-all reaches level index 7 of world
		// index 2, and FPS turns on HUDFPS.
		Play.Do("click GetCoinsButton", "click DebugUnlockAllButton", "click FPSButton");
		Assert.Equal(10, Play.Prefs.TotalCurrency);
		Assert.True(Play.Level(1, 2).IsUnlocked && Play.Level(2, 7).IsUnlocked);
		Assert.True(Play.UI.GetComponent<HUDFPS>().enabled);

		// Allowing difficulty switching before the quit makes both difficulty buttons available
		// after the restart on the same data.
		Play.Prefs.AllowUserToSwitchDifficulty = true;
		Assert.False(Program.Run("click QuitButton"));

		Play.Start(data: Play.Data);
		Play.Do("wait 4", "click SettingsButton");
		Assert.Equal(0.25f, Play.UI.SettingsMusicSB.value);
		Play.Do("click EasyButton");
		Assert.False(PlayerPrefsHelper.DifficultyIsEasy);
		Play.Do("click HardButton");
		Assert.True(PlayerPrefsHelper.DifficultyIsEasy);
		Play.Do("click SettingsBackButton");
		Assert.Equal(UIStates.Start, Play.UI.publicCurrentState);
		Assert.False(Play.UI.SettingsWiew.activeSelf);
	}

	[Fact]
	public void TheShopTriesAPurchaseAndTheUnpaidAnswerHidesThePreloader() {
		Play.Start();
		Play.Do("wait 4", "click ShopButton");
		Assert.Equal(UIStates.Shop, Play.UI.publicCurrentState);
		Assert.True(Btn("EpicButton").interactable);
		// The small bundle shows the preloader while the store answers. After 1.5 s the purchase
		// has failed, the preloader is hidden and an On Purchase Failed event is logged.
		Play.Do("click SmallBundleButton");
		Assert.True(Play.UI.PreloaderView.activeSelf);
		Play.Do("wait 1.5", "call set_TotalCurrency 999", "call set_PurchasedRemoveAds True");
		Assert.False(Play.UI.PreloaderView.activeSelf);
		Assert.Equal(0, Play.Prefs.TotalCurrency);
		Assert.False(Play.Prefs.PurchasedRemoveAds);
		Assert.Contains(Analytics.Events, e => e.data.ContainsValue("On Purchase Failed"));
		Play.Do("click ShopBackButton");
		Assert.Equal(UIStates.Start, Play.UI.publicCurrentState);
	}

	[Fact]
	public void APaidPurchaseAddsItsCoinsOrRemovesAdsAndAnUnknownOneChangesNothing() {
		Play.Start();
		Play.Do("wait 4", "click ShopButton");
		IAPController iap = Grid.Instance.IAPCcntroller;
		// The coins add up: 50, then +120 to 170, then +200 to 370. The unknown id still returns
		// Complete, but it adds nothing and logs Failed Purchase.
		string[] ids = { IAPController.kProductIDCoinsSmall, IAPController.kProductIDCoinsMedium, IAPController.kProductIDCoinsLarge, "com.example.unknown" };
		int[] coins = { 50, 170, 370, 370 };
		for (int i = 0; i < ids.Length; i++) {
			Assert.Equal(PurchaseProcessingResult.Complete, iap.ProcessPurchase(new PurchaseEventArgs(new Product(ids[i], ProductType.Consumable))));
			Assert.Equal(coins[i], Play.Prefs.TotalCurrency);
		}
		Assert.False(Play.Prefs.PurchasedRemoveAds);
		Assert.Equal(new object[] { "Coin Small", "Coin Medium", "Coin Large", "Failed Purchase" },
			Analytics.Events.Where(e => e.name == "Finished Rewarded").Select(e => e.data["Result"]).ToArray());

		// The unlock-all product sets the remove-ads flag, shows UnlockAll and disables
		// EpicButton. The shop's coin label shows 370 after 1.5 s.
		iap.ProcessPurchase(new PurchaseEventArgs(new Product(IAPController.kProductIDUnlockAll, ProductType.NonConsumable)));
		Assert.True(Play.Prefs.PurchasedRemoveAds);
		Assert.True(Play.UI.UnlockAll.activeSelf);
		Assert.False(Btn("EpicButton").interactable);
		Play.Do("wait 1.5");
		Assert.Equal("370", Play.UI.TotalCurrencyShop.text);
	}

	[Fact]
	public void TheBackKeyOpensSettingsOnMenusAndLeavesSettingsAndTheShop() {
		Play.Start();
		// Escape on the start menu opens settings, and escape in settings or in the shop returns
		// to the start menu.
		Play.Do("wait 4", "key escape");
		Assert.Equal(UIStates.Settings, Play.UI.publicCurrentState);
		Play.Do("wait 1", "key escape");
		Assert.Equal(UIStates.Start, Play.UI.publicCurrentState);
		Play.Do("click ShopButton", "wait 1", "key escape");
		Assert.Equal(UIStates.Start, Play.UI.publicCurrentState);
		Assert.False(Play.UI.ShopView.activeSelf);
	}

	[Fact]
	public void TheBackKeyPausesPlayAndLeavesPauseAndFinishForTheMenu() {
		Play.ToWorldSelect();
		// In a level, escape pauses. Escape again from the pause returns to world select and
		// unloads Level2.
		Play.Do("click Level 1-2", "wait 3", "key escape");
		Assert.Equal(UIStates.Pause, Play.UI.publicCurrentState);
		Play.Do("wait 1", "key escape", "wait 3");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.False(Play.Loaded("Level2"));

		// Escape from the finish screen also returns to world select, and level index 1 of the
		// first world is marked finished.
		Play.Do("click Level 1-2", "wait 3", "call Play_OnPauseDown", "click FinishLevelButton", "wait 1", "key escape", "wait 3");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.True(Play.Level(0, 1).isFinished);
	}
}
