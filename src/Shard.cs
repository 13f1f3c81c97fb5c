using UnityEngine;

namespace Logic.Tools {

	/// <summary>
	/// One piece of the cut shield sprite, as ShieldMotionController builds and animates it.
	/// </summary>
	public class Shard {
		public Transform shardTransform;
		public MeshRenderer shardRenderer;
		// World position the fly-off curves are offsets from.
		public Vector3 explosionPosition;
		public Vector3 initialLocalPosition;
		public Quaternion initialLocalRotation;
		public bool isBroken;
		// Indices into the shield's x, y and rotation curve lists (-1 when a list is empty).
		public int xCurveIndex;
		public int yCurveIndex;
		public int rCurveIndex;
		public float sizeMultiplier;
	}
}
