// Stand-in for the Unity engine: Physics2D, the fixed physics step (move, push out, contact messages) and the queries.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public static class Physics2D {
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector2 gravity = new Vector2(0f, -9.81f);
		// The game's project setting: casts and overlaps leave triggers (coins, checkpoints) out.
		public static bool queriesHitTriggers = true;

		// Shapes closer than this count as touching (collision messages keep coming while a body rests on a floor).
		internal const float ContactOffset = 0.01f;
		// Penetration left after the push-out, as Box2D's linear slop, so resting contacts keep overlapping.
		internal const float LinearSlop = 0.005f;
		internal const float OverlapEpsilon = 1e-4f;

		static HashSet<Pair> ignored = new HashSet<Pair>();
		static HashSet<Pair> touching = new HashSet<Pair>();

		static Physics2D() {
			Engine.OnReset += () => {
				ignored.Clear();
				touching.Clear();
			};
		}

		public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true) {
			if (ignore) {
				ignored.Add(new Pair(a, b));
			} else {
				ignored.Remove(new Pair(a, b));
			}
		}

		internal static bool TakesPart(Collider2D c) {
			if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) {
				return false;
			}
			Rigidbody2D body = c.attachedRigidbody;
			return body == null || body.simulated;
		}

		internal static List<Collider2D> ActiveColliders() {
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) {
				if (TakesPart(c)) {
					list.Add(c);
				}
			}
			return list;
		}

		public static void Simulate(float dt) {
			List<Rigidbody2D> bodies = new List<Rigidbody2D>();
			foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>()) {
				if (b.simulated) {
					bodies.Add(b);
				}
			}
			AnchoredJoint2D[] joints = Object.FindObjectsOfType<AnchoredJoint2D>();
			ApplyJoints(joints, true, dt);
			foreach (Rigidbody2D b in bodies) {
				if (b.Awake) {
					b.Integrate(dt);
				}
			}
			ApplyJoints(joints, false, dt);
			List<Collider2D> colliders = ActiveColliders();
			Rigidbody2D[] owners = new Rigidbody2D[colliders.Count];
			Shape2D[] fixedShapes = new Shape2D[colliders.Count];
			for (int i = 0; i < owners.Length; i++) {
				owners[i] = colliders[i].attachedRigidbody;
				if (owners[i] == null || !owners[i].IsDynamic || !owners[i].Awake) {
					fixedShapes[i] = colliders[i].WorldShape();
				}
			}
			// Four position-only passes push bodies apart and cut their velocity into each other,
			// whereas Unity's Box2D solver also applies bounce, friction and rotation from
			// contacts.
			for (int iteration = 0; iteration < 4; iteration++) {
				foreach (Rigidbody2D b in bodies) {
					if (b.IsDynamic && b.Awake) {
						PushOut(b, colliders, owners, fixedShapes);
					}
				}
			}
			SendContacts(colliders, owners);
		}

		static void ApplyJoints(AnchoredJoint2D[] joints, bool springs, float dt) {
			foreach (AnchoredJoint2D joint in joints) {
				Rigidbody2D body = joint.attachedRigidbody;
				if (joint.enabled && (joint is SpringJoint2D) == springs && body != null && body.simulated && body.IsDynamic && body.Awake) {
					joint.Apply(body, dt);
				}
			}
		}

		static bool Solid(Collider2D a, Collider2D b, Rigidbody2D bodyA, Rigidbody2D bodyB) {
			return a != b && (bodyA == null || bodyA != bodyB) && !ignored.Contains(new Pair(a, b));
		}

		static bool NearAabb(Shape2D a, Shape2D b, float margin) {
			Vector2 minA, maxA, minB, maxB;
			a.GetAabb(out minA, out maxA);
			b.GetAabb(out minB, out maxB);
			return minA.x <= maxB.x + margin && minB.x <= maxA.x + margin && minA.y <= maxB.y + margin && minB.y <= maxA.y + margin;
		}

		// Moves the body out of the solid colliders it overlaps (shared by mass with another dynamic body) and drops its velocity into them.
		static void PushOut(Rigidbody2D body, List<Collider2D> colliders, Rigidbody2D[] owners, Shape2D[] fixedShapes) {
			for (int i = 0; i < colliders.Count; i++) {
				if (colliders[i].isTrigger || owners[i] != body) {
					continue;
				}
				for (int j = 0; j < colliders.Count; j++) {
					Rigidbody2D other = owners[j];
					if (colliders[j].isTrigger || !Solid(colliders[i], colliders[j], body, other)) {
						continue;
					}
					Shape2D a = colliders[i].WorldShape(), b = fixedShapes[j] ?? colliders[j].WorldShape();
					Vector2 n, p;
					float sep;
					if (!NearAabb(a, b, 0f) || (sep = Shape2D.Separation(a, b, out n, out p)) >= 0f) {
						continue;
					}
					bool shared = other != null && other.IsDynamic && other.Awake;
					float share = shared ? other.mass / Mathf.Max(body.mass + other.mass, 0.0001f) : 1f;
					float depth = Mathf.Max(-sep - LinearSlop, 0f);
					body.Translate(n * (depth * share));
					RemoveInto(body, n);
					if (shared) {
						other.Translate(n * (-depth * (1f - share)));
						RemoveInto(other, -n);
					}
				}
			}
		}

		static void RemoveInto(Rigidbody2D body, Vector2 n) {
			float into = Vector2.Dot(body.velocity, n);
			if (into < 0f) {
				body.velocity -= n * into;
			}
		}

		// Trigger and collision messages to both objects for every pair with a rigidbody that overlaps (triggers) or touches (solids).
		static void SendContacts(List<Collider2D> colliders, Rigidbody2D[] bodies) {
			HashSet<Pair> now = new HashSet<Pair>();
			List<Action> messages = new List<Action>();
			Shape2D[] shapes = new Shape2D[colliders.Count];
			for (int i = 0; i < colliders.Count; i++) {
				shapes[i] = colliders[i].WorldShape();
			}
			for (int i = 0; i < colliders.Count; i++) {
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider2D a = colliders[i], b = colliders[j];
					Rigidbody2D ba = bodies[i], bb = bodies[j];
					if ((ba == null && bb == null) || !Solid(a, b, ba, bb) || !NearAabb(shapes[i], shapes[j], ContactOffset)) {
						continue;
					}
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !((ba != null && ba.IsDynamic) || (bb != null && bb.IsDynamic))) {
						continue;
					}
					Vector2 n, p;
					float sep = Shape2D.Separation(shapes[i], shapes[j], out n, out p);
					if (trigger ? sep >= 0f : sep > ContactOffset) {
						continue;
					}
					Pair pair = new Pair(a, b);
					now.Add(pair);
					bool entered = !touching.Contains(pair);
					// A trigger pair that keeps overlapping gets nothing more, whereas Unity sends
					// OnTriggerStay2D every step.
					if (trigger) {
						if (entered) {
							messages.Add(() => Send(a, "OnTriggerEnter2D", b));
							messages.Add(() => Send(b, "OnTriggerEnter2D", a));
						}
						continue;
					}
					if (entered) {
						if (ba != null && ba.IsDynamic && !ba.Awake && bb != null && bb.Awake) {
							ba.WakeUp();
						}
						if (bb != null && bb.IsDynamic && !bb.Awake && ba != null && ba.Awake) {
							bb.WakeUp();
						}
					}
					string name = entered ? "OnCollisionEnter2D" : "OnCollisionStay2D";
					Collision2D toA = NewCollision(b, a, p, n, sep), toB = NewCollision(a, b, p, -n, sep);
					messages.Add(() => Send(a, name, toA));
					messages.Add(() => Send(b, name, toB));
				}
			}
			// Pairs missing from this step are simply dropped, so no OnCollisionExit2D or
			// OnTriggerExit2D is ever sent, unlike Unity.
			touching = now;
			foreach (Action message in messages) {
				message();
			}
		}

		static Collision2D NewCollision(Collider2D other, Collider2D own, Vector2 point, Vector2 normal, float sep) {
			ContactPoint2D contact = new ContactPoint2D { point = point, normal = normal, separation = sep, collider = other, otherCollider = own };
			// Always one contact point, whereas Unity can report two when polygons touch along an
			// edge.
			return new Collision2D { collider = other, otherCollider = own, contacts = new ContactPoint2D[] { contact } };
		}

		// To the collider's object, and to its rigidbody's object when that is another one.
		static void Send(Collider2D receiver, string method, object arg) {
			if (receiver == null) {
				return;
			}
			GameObject go = receiver.gameObject;
			go.SendMessageToBehaviours(method, arg);
			Rigidbody2D body = receiver.attachedRigidbody;
			if (body != null && body.gameObject != go) {
				body.gameObject.SendMessageToBehaviours(method, arg);
			}
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return CircleCast(origin, 0f, direction, distance, layerMask);
		}

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit2D[] hits = CircleCastAll(origin, radius, direction, distance, layerMask);
			return hits.Length > 0 ? hits[0] : new RaycastHit2D();
		}

		// Every collider the circle overlaps at the start (distance 0) or meets along the way, nearest first.
		// Normals point out of the hit surface; an overlap's point is the surface point nearest the circle's centre.
		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			Vector2 dir = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in ActiveColliders()) {
				if ((c.isTrigger && !queriesHitTriggers) || (layerMask & (1 << c.gameObject.layer)) == 0) {
					continue;
				}
				float t;
				Vector2 n, p;
				if (c.WorldShape().Cast(origin, radius, dir, distance, out t, out n, out p)) {
					hits.Add(new RaycastHit2D {
						point = p, normal = n, centroid = origin + dir * t, distance = t,
						fraction = distance > 0f && !float.IsInfinity(distance) ? t / distance : 0f, collider = c
					});
				}
			}
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		readonly struct Pair : IEquatable<Pair> {
			readonly Collider2D a, b;

			public Pair(Collider2D a, Collider2D b) {
				this.a = a;
				this.b = b;
			}

			public bool Equals(Pair o) {
				return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
			}

			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
		}
	}
}
