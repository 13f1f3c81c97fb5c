// Stand-in for the Unity engine: RaycastHit2D, a cast's result (converts to false when nothing was hit).
namespace UnityEngine {
	public struct RaycastHit2D {
		public Vector2 point;
		public Vector2 normal;
		public Vector2 centroid;
		public float distance;
		public float fraction;
		public Collider2D collider;
	}
}
