using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

/// <summary>
/// Moves a hinge's connected anchor back and forth along x forever.
/// </summary>
public class DTMoveJointHelper : MonoBehaviour {

	public Ease easeType = Ease.Linear;
    public HingeJoint2D joint;
	public float duration = 1f;
    public Vector2 motionEndCoordinates;

    private Vector2 initialAnchor;

	void Start () {
        initialAnchor = joint.connectedAnchor;
		// Infinite yoyo from 0 to motionEndCoordinates.x, added to the starting anchor, until this
		// object is destroyed; the end y is ignored.
		DOVirtual.Float(0, motionEndCoordinates.x, duration, updateAnchor).SetEase(easeType).SetLoops(-1, LoopType.Yoyo).SetLink(gameObject);
	}

    private void updateAnchor(float xValue) {
        joint.connectedAnchor = new Vector2(initialAnchor.x + xValue, initialAnchor.y);
    }
	
}
