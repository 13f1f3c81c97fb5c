using DG.Tweening;
using SOPhys2D;
using UnityEngine;

/// <summary>
/// A portal (tag SecretLevel) into a secret level, or back out of one. It works once: using it
/// closes and hides it.
/// </summary>
public class SecretLevelPortal : MonoBehaviour {

	public LevelInfo LevelInfo;

	public bool IsUsed { get; private set; }

	// The avatar takes this long to shrink into the portal.
	private const float closeDuration = 0.5f;

	public bool CheckPortal() {
		if (IsUsed) {
			return false;
		}
		// The wait between secret levels only keeps the way in shut; the way back is always open.
		return Grid.Instance.LevelLoadingManager.isPlayinSecretLevel || SecretLevelScheduler.CanOpenSecretLevel();
	}

	/// <summary>
	/// Restoring marks a portal used before the trip without any effect; otherwise it closes behind
	/// the avatar.
	/// </summary>
	public void UsePortal(bool restoring) {
		IsUsed = true;
		GetComponent<Collider2D>().enabled = false;
		if (restoring) {
			gameObject.SetActive(false);
			return;
		}
		transform.DOScale(Vector3.zero, closeDuration).SetEase(Ease.InBack).OnComplete(() => {
			gameObject.SetActive(false);
		});
	}
}
