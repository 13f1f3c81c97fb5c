using UnityEngine;
using Xunit;

public class StartTests {
	[Fact]
	public void PlayGoesToTheTutorialFirstThenToWorldSelect() {
		Play.Start();
		Play.Do("wait 4");
		Assert.Equal(UIStates.Start, Play.UI.publicCurrentState);
		Play.Do("click PlayButton", "wait 3");
		Assert.True(Play.Loaded("Tutorial1"));
		Assert.Equal(UIStates.Play, Play.UI.publicCurrentState);
		Play.Do("tap", "wait 4", "click FinishMenuButton", "wait 3", "click PlayButton", "wait 2");
		Assert.Equal(UIStates.WorldSelect, Play.UI.publicCurrentState);
	}
}
