/// <summary>
/// An enum of two art kinds for worlds: Forest and Dungeon.
/// </summary>
public enum WorldArtType {
	Forest,
	Dungeon
}
