// Stand-in for the Unity engine: RaycastHit2D, a cast's result (converts to false when nothing was hit).
namespace UnityEngine {
	public struct RaycastHit2D {
		public Vector2 point;
		public Vector2 normal;
		public Vector2 centroid;
		public float distance;
		public float fraction;
		public Collider2D collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

		public static implicit operator bool(RaycastHit2D hit) {
			return hit.collider != null;
		}
	}
}
