/// <summary>
/// State of a level's key or star.
/// </summary>
public enum LevelConsumable {
	Unavailable,
	Available,
	Collected
}
