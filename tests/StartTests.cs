/*
 * Walks the first-run flow: the intro ends on the chain image and the squashed character, and Play
 * loads Tutorial1. Leaving through the pause menu returns to Start, and finishing scores 60. A
 * restart after quitting then sends Play to world select.
 */
using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void TheIntroEndsInTheChainAndPlayGoesToTheTutorialAfreshThenToWorldSelect() {
		Play.Start();
		GameUIController ui = Play.UI;
		Play.Do("wait 1");
		Assert.False(ui.ChainImage.enabled);
		Assert.True(ui.CharacterAnimator.gameObject.activeSelf);
		Play.Do("wait 3");
		Assert.Equal(UIStates.Start, ui.publicCurrentState);
		Assert.True(ui.ChainImage.enabled && ui.CharacterSquashedGO.activeSelf);
		Assert.False(ui.CharacterAnimator.gameObject.activeSelf);
		Play.Do("click PlayButton", "wait 3");
		Assert.True(Play.Loaded("Tutorial1"));
		Assert.Equal(UIStates.Play, ui.publicCurrentState);
		Play.Do("tap", "wait 1.5", "click PauseButton", "click PauseMenuButton", "wait 3");
		Assert.Equal(UIStates.Start, ui.publicCurrentState);
		Play.Do("click PlayButton", "wait 3", "tap", "wait 4");
		Assert.Equal(60, Play.Prefs.TotalScore);
		Play.Do("click FinishMenuButton", "wait 3", "quit");
		// Play.Data reuses the first run's folder, so the finished tutorial is remembered.
		Play.Start(data: Play.Data);
		Play.Do("wait 4", "click PlayButton", "wait 2");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
		Assert.False(Play.Loaded("Tutorial1"));
	}
}
