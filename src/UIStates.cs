/// <summary>
/// GameUIController's screens; each value maps by name to its &lt;State&gt;_Enter/_Tick/_Exit methods.
/// </summary>
public enum UIStates {
	Start,
	WorldSelect,
	Play,
	Pause,
	Retry,
	Finish,
	Settings,
	Shop,
	ShowingAd
}
