// Stand-in for the Unity engine: Collision2D and ContactPoint2D, what OnCollisionEnter2D/Stay2D receive.
namespace UnityEngine {
	public struct ContactPoint2D {
		public Vector2 point;
		// Points from the other collider toward the receiving one.
		public Vector2 normal;
		public float separation;
		public Collider2D collider;
		public Collider2D otherCollider;
	}

	public class Collision2D {
		// The other collider; otherCollider is the receiver's own.
		public Collider2D collider;
		public Collider2D otherCollider;
		public ContactPoint2D[] contacts;
	}
}
