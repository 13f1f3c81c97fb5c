using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// Pages a horizontal scroller one screen at a time. The screens are the children of Content,
/// laid out one screen width apart from x 0; screen i shows when Content sits at x = -i * width,
/// the width being this object's own. A change by ChangeScreen ends with OnDragEnded, as a swipe
/// would; GoToScreen does not send it.
/// </summary>
public class ScrollRectSnapHelper : MonoBehaviour {

	[System.Serializable]
	public class ScreenEvent : UnityEvent<int> {
	}

	public RectTransform Content;
	public float SnapDuration = 0.3f;
	// Receives the index of the screen a swipe or an arrow ended on.
	public ScreenEvent OnDragEnded = new ScreenEvent();

	int currentScreen;
	Tween snapTween;

	public int NumberOfScreens {
		get { return Content.childCount; }
	}

	public void GoToScreen(int screenIndex, bool instant) {
		currentScreen = Mathf.Clamp(screenIndex, 0, Mathf.Max(NumberOfScreens - 1, 0));
		float x = -currentScreen * GetComponent<RectTransform>().rect.width;
		if (snapTween != null) {
			snapTween.Kill();
		}
		if (instant) {
			Content.anchoredPosition = new Vector2(x, Content.anchoredPosition.y);
		} else {
			snapTween = Content.DOAnchorPosX(x, SnapDuration).SetEase(Ease.OutQuad);
		}
	}

	/// <summary>
	/// Moves one screen back (-1) or on (1), staying within the screens.
	/// </summary>
	public void ChangeScreen(int direction) {
		GoToScreen(currentScreen + Mathf.Clamp(direction, -1, 1), false);
		OnDragEnded.Invoke(currentScreen);
	}
}
