// Stand-in for the Unity engine: CircleCollider2D (radius scaled by the larger world scale axis).
namespace UnityEngine {
	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;

		internal override Shape2D WorldShape() {
			Vector2 c = World(offset);
			float rx = (World(offset + new Vector2(radius, 0f)) - c).magnitude;
			float ry = (World(offset + new Vector2(0f, radius)) - c).magnitude;
			return Shape2D.Circle(c, Mathf.Max(rx, ry));
		}
	}
}
