using UnityEngine;

/// <summary>
/// Picks up the player's taps for the avatar: a new press sets switchDirection, which the avatar
/// takes as a jump. It also keeps the avatar's running direction; a tap does not turn it.
/// </summary>
public class TouchPickerUper : MonoBehaviour {

	public int startDirection = 1;

	[HideInInspector]
	public int currentDirection = 1;

	[HideInInspector]
	public bool switchDirection;

	private float ignoreUntil;
	private int lastPressFrame = -1;

	void Update() {
		detectTouch();
	}

	public void ResetStartDirection() {
		currentDirection = startDirection;
	}

	public void IgnoreForTime(float seconds) {
		ignoreUntil = Time.time + seconds;
	}

	/// <summary>
	/// Each press counts once, whether Update or the avatar's tick reads it first. A press read
	/// while disabled or inside an ignore window is used up without a jump.
	/// </summary>
	public void detectTouch() {
		// Touches reach GetMouseButtonDown too (Unity simulates the mouse with touches).
		if (!Input.GetMouseButtonDown(0) || lastPressFrame == Time.frameCount) {
			return;
		}
		lastPressFrame = Time.frameCount;
		if (enabled && Time.time >= ignoreUntil) {
			switchDirection = true;
		}
	}
}
