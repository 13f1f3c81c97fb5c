using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the frames per second, averaged over UpdateInterval, on the Text of its object.
/// </summary>
public class HUDFPS : MonoBehaviour {

	public float UpdateInterval = 0.5f;

	Text label;
	int frames;
	float elapsed;

	void Awake() {
		label = GetComponent<Text>();
	}

	void OnEnable() {
		frames = 0;
		elapsed = 0;
	}

	void OnDisable() {
		label.text = string.Empty;
	}

	void Update() {
		frames++;
		elapsed += Time.unscaledDeltaTime;
		if (elapsed < UpdateInterval) {
			return;
		}
		label.text = string.Format("{0:F2} FPS", frames / elapsed);
		frames = 0;
		elapsed = 0;
	}
}
