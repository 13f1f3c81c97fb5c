// Stand-in for the Unity engine: PolygonCollider2D (its points' convex hull, so slopes keep their slant).
using System.Collections.Generic;

namespace UnityEngine {
	public class PolygonCollider2D : Collider2D {
		public Vector2[] points = {
			new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
		};

		/// <summary>
		/// Concave outlines are filled to their hull here, while Unity keeps concave shapes by
		/// splitting them into convex pieces.
		/// </summary>
		internal override Shape2D WorldShape() {
			List<Vector2> sorted = new List<Vector2>(points);
			sorted.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
			// Monotone chain hull, counter-clockwise.
			List<Vector2> hull = new List<Vector2>();
			for (int pass = 0; pass < 2; pass++) {
				int start = hull.Count;
				foreach (Vector2 p in sorted) {
					while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0f) {
						hull.RemoveAt(hull.Count - 1);
					}
					hull.Add(p);
				}
				hull.RemoveAt(hull.Count - 1);
				sorted.Reverse();
			}
			if (hull.Count < 3) {
				Vector2 min = sorted.Count > 0 ? sorted[0] : Vector2.zero, max = min;
				foreach (Vector2 p in sorted) {
					min = Vector2.Min(min, p);
					max = Vector2.Max(max, p);
				}
				return WorldBox(offset + (min + max) * 0.5f, max - min);
			}
			Vector2[] world = new Vector2[hull.Count];
			for (int i = 0; i < world.Length; i++) {
				world[i] = World(hull[i] + offset);
			}
			return Shape2D.Polygon(world);
		}

		static float Cross(Vector2 o, Vector2 a, Vector2 b) {
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}
	}
}
