// Stand-in for the Unity engine: BoxCollider2D (an oriented box following the transform's rotation and scale).
namespace UnityEngine {
	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;

		internal override Shape2D WorldShape() {
			return WorldBox(offset, size);
		}
	}
}
