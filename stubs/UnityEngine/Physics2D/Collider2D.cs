// Stand-in for the Unity engine: Collider2D, the base of the 2D colliders.
namespace UnityEngine {
	public abstract class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody2D body = t.GetComponent<Rigidbody2D>();
					if (body != null) {
						return body;
					}
				}
				return null;
			}
		}

		public Bounds bounds {
			get {
				Vector2 min, max;
				WorldShape().GetAabb(out min, out max);
				return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z),
					new Vector3(max.x - min.x, max.y - min.y, 0f));
			}
		}

		internal abstract Shape2D WorldShape();

		internal Vector2 World(Vector2 local) {
			return transform.TransformPoint(new Vector3(local.x, local.y, 0f));
		}

		internal Shape2D WorldBox(Vector2 centre, Vector2 size) {
			Vector2 h = size * 0.5f;
			return Shape2D.Polygon(new Vector2[] {
				World(centre + new Vector2(-h.x, -h.y)), World(centre + new Vector2(h.x, -h.y)),
				World(centre + new Vector2(h.x, h.y)), World(centre + new Vector2(-h.x, h.y))
			});
		}

		// Fills results with the colliders overlapping this one that pass the filter; returns how many.
		public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) {
			int count = 0;
			if (!Physics2D.TakesPart(this)) {
				return 0;
			}
			Shape2D mine = WorldShape();
			foreach (Collider2D other in Physics2D.ActiveColliders()) {
				if (count >= results.Length) {
					break;
				}
				if (other == this || !contactFilter.Accepts(other)) {
					continue;
				}
				Vector2 n, p;
				if (Shape2D.Separation(mine, other.WorldShape(), out n, out p) < 0f) {
					results[count++] = other;
				}
			}
			return count;
		}
	}
}
