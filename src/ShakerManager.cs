using DG.Tweening;
using UnityEngine;

/// <summary>
/// On the "ScreenShake" object, the camera's holder: shakes it by the strength of the hit.
/// </summary>
public class ShakerManager : MonoBehaviour {

	private Vector3 restPosition;
	private Tween shakeTween;

	void Awake() {
		GlobalVars.ShakeManager = this;
	}

	void Start() {
		restPosition = transform.localPosition;
	}

	public void ShakeHeadBump() {
		shake(0.15f, 0.1f, 20);
	}

	public void ShakeShield() {
		shake(0.25f, 0.2f, 20);
	}

	public void ShakeRumble() {
		shake(0.4f, 0.15f, 15);
	}

	public void ShakeDeath() {
		shake(0.5f, 0.4f, 30);
	}

	void shake(float duration, float strength, int vibrato) {
		// A new shake replaces a running one from the rest position, so shakes never add up to a
		// drift of the camera.
		if (shakeTween != null) {
			shakeTween.Kill();
		}
		transform.localPosition = restPosition;
		shakeTween = transform.DOShakePosition(duration, strength, vibrato);
	}
}
