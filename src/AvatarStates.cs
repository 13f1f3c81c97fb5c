/// <summary>
/// The order matters: AvatarController reacts to hazards and the exit only in the first five
/// states, and the level camera snaps to the player in the states after FF_TILL_CHECKPOINT.
/// </summary>
public enum AvatarStates {
	Idle,
	Jumping,
	Sliding,
	ObliqueSliding,
	Running,
	Death,
	Finish,
	Pause,
	FF_TILL_CHECKPOINT,
	Inactive
}
