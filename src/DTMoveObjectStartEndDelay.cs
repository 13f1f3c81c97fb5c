/*
 * Moves an object back and forth in an endless cycle of two DOTween legs: from a start offset to
 * an end offset and back again. Each leg waits for its delay, fires a begin event when it starts
 * moving and a finish event when it arrives, and its completion starts the other leg. With
 * moveOnlyOnCamera, the first leg waits until the sprite becomes visible.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;


public class DTMoveObjectStartEndDelay : MonoBehaviour {

	public Ease easeType = Ease.Linear;
	public Vector3 motionStartCoordinates;
	public Vector3 motionEndCoordinates;
	public bool moveOnlyOnCamera;
	public float moveToEndDuration = 0f;
	
	public float moveToStartDuration = 0f;
	
	public float endDelay = 1f;
	//for moveOnlyOnCamera
	public float startDelay = 0f;
	
	public bool reverseParticleEfects = false;
	
	//particle system reference
	public UnityEvent StartBegin;
	public UnityEvent StartFinish;
	
	public UnityEvent EndBegin;
	public UnityEvent EndFinish;	
	
	private Vector3 startPosition;
	private Vector3 initPosition;
	private SpriteRenderer cachedRenderer;
	private bool didStartMoving;
	private Tween reusableTween;
	
	void Start () {
		cachedRenderer = GetComponent<SpriteRenderer>();
		if (cachedRenderer == null) {
			cachedRenderer = GetComponentInChildren<SpriteRenderer>();
		}
		
		// Both offsets are measured from the placed position, and the object is snapped to the
		// start point before any tween runs.
		initPosition = transform.position;
		startPosition = transform.position + motionStartCoordinates;
		transform.position = startPosition;
		
		// Swapping the events makes the handlers set for the forward leg fire on the return leg,
		// and the reverse.
		if (reverseParticleEfects) {
			UnityEvent swap = StartBegin;
			StartBegin = EndBegin;
			EndBegin = swap;
			swap = StartFinish;
			StartFinish = EndFinish;
			EndFinish = swap;
		}
		
		if (!moveOnlyOnCamera) {
			moveFromStartToEnd();
		}
	}
	
	/// <summary>
	/// A killed tween does not complete, so OnComplete never starts the next leg and the cycle
	/// ends.
	/// </summary>
	public void StopMoving() {
		reusableTween.Kill();
	}
	
	
	void moveFromStartToEnd() {
		// startDelay applies before every forward leg, not only the first, and OnStart fires after
		// that delay.
		reusableTween = transform.DOMove(initPosition + motionEndCoordinates, moveToEndDuration).SetEase(easeType).SetDelay(startDelay).OnStart(onStartToEndStart).OnComplete(onStartToEndComplete);
		reusableTween.SetRecyclable();
	}
	
	
	void moveFromEndToStart() {
		reusableTween = transform.DOMove(startPosition, moveToStartDuration).SetEase(easeType).SetDelay(endDelay).OnStart(onEndToStartStart).OnComplete(onEndToStartComplete);
		reusableTween.SetRecyclable();
	}
	
	void onStartToEndStart() {
		StartBegin.Invoke();
	}
	
	void onStartToEndComplete() {
		StartFinish.Invoke();
		moveFromEndToStart();
	}
	
	void Update() {
		// This needs a SpriteRenderer on the object or a child; without one, a camera-only mover
		// never starts. didStartMoving keeps the trigger to one time.
		if (cachedRenderer != null && cachedRenderer.isVisible && moveOnlyOnCamera && !didStartMoving) {
			didStartMoving = true;
			moveFromStartToEnd();
		}
	}
	
	
	
	void onEndToStartStart() {
		EndBegin.Invoke();
	}
	
	void onEndToStartComplete() {
		EndFinish.Invoke();
		
		moveFromStartToEnd();
	}
	
	void drawBounds(Vector3 point, Color col) {
		Gizmos.color = col;
		SpriteRenderer rend = transform.GetComponent<SpriteRenderer>();
		if (rend == null) {
			rend = transform.GetComponentInChildren<SpriteRenderer>();
		}
		Gizmos.DrawWireCube(point, rend.bounds.size);
	}
}
