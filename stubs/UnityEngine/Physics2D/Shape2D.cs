// Stand-in for the Unity engine: world-space shapes (circle or convex polygon) and their distance tests for the 2D physics.
using System;

namespace UnityEngine {
	internal class Shape2D {
		public bool isCircle;
		public Vector2 centre;
		public float radius;
		public Vector2[] verts; // counter-clockwise

		public static Shape2D Circle(Vector2 c, float r) {
			return new Shape2D { isCircle = true, centre = c, radius = r };
		}

		public static Shape2D Polygon(Vector2[] v) {
			float area = 0f;
			for (int i = 0; i < v.Length; i++) {
				Vector2 a = v[i], b = v[(i + 1) % v.Length];
				area += a.x * b.y - b.x * a.y;
			}
			if (area < 0f) {
				Array.Reverse(v);
			}
			return new Shape2D { verts = v };
		}

		public void GetAabb(out Vector2 min, out Vector2 max) {
			if (isCircle) {
				min = new Vector2(centre.x - radius, centre.y - radius);
				max = new Vector2(centre.x + radius, centre.y + radius);
				return;
			}
			min = max = verts[0];
			foreach (Vector2 v in verts) {
				min = Vector2.Min(min, v);
				max = Vector2.Max(max, v);
			}
		}

		static Vector2 EdgeNormal(Vector2 a, Vector2 b) {
			return new Vector2(b.y - a.y, a.x - b.x).normalized;
		}

		// Signed distance from a circle at p to this shape; normal points from the shape toward p, point lies on the shape's surface.
		public float CircleSeparation(Vector2 p, float r, out Vector2 normal, out Vector2 point) {
			if (isCircle) {
				Vector2 d = p - centre;
				float dist = d.magnitude;
				normal = dist > 1e-6f ? d / dist : Vector2.up;
				point = centre + normal * radius;
				return dist - radius - r;
			}
			float maxS = float.NegativeInfinity;
			normal = Vector2.up;
			for (int i = 0; i < verts.Length; i++) {
				Vector2 n = EdgeNormal(verts[i], verts[(i + 1) % verts.Length]);
				float s = Vector2.Dot(p - verts[i], n);
				if (s > maxS) {
					maxS = s;
					normal = n;
				}
			}
			if (maxS <= 0f) {
				point = p - normal * maxS;
				return maxS - r;
			}
			float best = float.PositiveInfinity;
			point = p;
			for (int i = 0; i < verts.Length; i++) {
				Vector2 a = verts[i], e = verts[(i + 1) % verts.Length] - a;
				float t = Mathf.Clamp01(Vector2.Dot(p - a, e) / Math.Max(e.sqrMagnitude, 1e-12f));
				Vector2 q = a + e * t;
				float dq = (p - q).sqrMagnitude;
				if (dq < best) {
					best = dq;
					point = q;
				}
			}
			float distance = (float)Math.Sqrt(best);
			if (distance > 1e-6f) {
				normal = (p - point) / distance;
			}
			return distance - r;
		}

		// Separation of a from b (negative when overlapping); normal points from b toward a.
		public static float Separation(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point) {
			if (a.isCircle) {
				return b.CircleSeparation(a.centre, a.radius, out normal, out point);
			}
			if (b.isCircle) {
				float s = a.CircleSeparation(b.centre, b.radius, out normal, out point);
				normal = -normal;
				return s;
			}
			float best = float.NegativeInfinity;
			normal = Vector2.up;
			Shape2D reference = b, incident = a;
			int refEdge = 0;
			for (int pass = 0; pass < 2; pass++) {
				Shape2D r = pass == 0 ? b : a, inc = pass == 0 ? a : b;
				for (int i = 0; i < r.verts.Length; i++) {
					Vector2 n = EdgeNormal(r.verts[i], r.verts[(i + 1) % r.verts.Length]);
					float s = float.PositiveInfinity;
					foreach (Vector2 v in inc.verts) {
						s = Math.Min(s, Vector2.Dot(v - r.verts[i], n));
					}
					if (s > best + (pass == 0 ? 0f : 1e-5f)) {
						best = s;
						normal = pass == 0 ? n : -n;
						reference = r;
						incident = inc;
						refEdge = i;
					}
				}
			}
			// Contact point: the incident polygon's deepest vertices, clamped to the reference edge and averaged.
			Vector2 ra = reference.verts[refEdge], rb = reference.verts[(refEdge + 1) % reference.verts.Length];
			Vector2 rn = reference == b ? normal : -normal, edge = rb - ra;
			float len2 = Math.Max(edge.sqrMagnitude, 1e-12f);
			Vector2 sum = Vector2.zero;
			int count = 0;
			foreach (Vector2 v in incident.verts) {
				float depth = Vector2.Dot(v - ra, rn);
				if (depth <= best + 0.005f) {
					float t = Mathf.Clamp01(Vector2.Dot(v - ra, edge) / len2);
					sum += ra + edge * t;
					count++;
				}
			}
			point = count > 0 ? sum / count : ra;
			return best;
		}

		// Conservative advancement of a circle along dir (unit or zero) up to maxDistance; t = 0 when it starts overlapping.
		public bool Cast(Vector2 origin, float r, Vector2 dir, float maxDistance, out float t, out Vector2 normal, out Vector2 point) {
			t = 0f;
			float s = CircleSeparation(origin, r, out normal, out point);
			if (s <= Physics2D.OverlapEpsilon) {
				return true;
			}
			if (dir == Vector2.zero || maxDistance <= 0f) {
				return false;
			}
			for (int i = 0; i < 64 && t <= maxDistance; i++) {
				t += s;
				if (t > maxDistance || t > 1e6f) {
					return false;
				}
				s = CircleSeparation(origin + dir * t, r, out normal, out point);
				if (s <= Physics2D.OverlapEpsilon) {
					return true;
				}
			}
			return s < 1e-3f && t <= maxDistance;
		}
	}
}
