// Stand-in for the Unity engine: Rigidbody2D, moved by its velocity each physics step (Physics2D.Simulate).
namespace UnityEngine {
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodySleepMode2D { StartAwake, StartAsleep }

	public class Rigidbody2D : Component {
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public bool simulated = true;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float gravityScale = 1f;
		public bool freezeRotation;
		public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
		Vector2 linearVelocity;
		float spin;
		Vector2 force;
		float torque;
		bool sleeping;

		public Vector2 velocity {
			get { return linearVelocity; }
			set { linearVelocity = value; WakeUp(); }
		}

		// Degrees per second, as in Unity.
		public float angularVelocity {
			get { return spin; }
			set { spin = value; WakeUp(); }
		}

		public bool isKinematic {
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; WakeUp(); }
		}

		public Vector2 position {
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public void Sleep() { sleeping = true; }
		public void WakeUp() { sleeping = false; }

		// Forces act on dynamic bodies only, as in Unity.
		public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) {
			if (!IsDynamic) {
				return;
			}
			if (mode == ForceMode2D.Impulse) {
				linearVelocity += f / Mass;
			} else {
				force += f;
			}
			WakeUp();
		}

		public void AddForceAtPosition(Vector2 f, Vector2 at, ForceMode2D mode = ForceMode2D.Force) {
			AddForce(f, mode);
			Vector2 r = at - position;
			AddTorque(r.x * f.y - r.y * f.x, mode);
		}

		public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force) {
			if (!IsDynamic) {
				return;
			}
			if (mode == ForceMode2D.Impulse) {
				spin += t / Inertia * Mathf.Rad2Deg;
			} else {
				torque += t;
			}
			WakeUp();
		}

		float Mass { get { return Mathf.Max(mass, 0.0001f); } }

		/// <summary>
		/// Inertia here is that of a solid box as big as the collider's bounds, or a unit box
		/// without a collider, whereas Unity works it out from the attached collider shapes
		/// themselves.
		/// </summary>
		float Inertia {
			get {
				Collider2D shape = GetComponent<Collider2D>();
				Vector3 size = shape != null ? shape.bounds.size : Vector3.one;
				return Mathf.Max(Mass * (size.x * size.x + size.y * size.y) / 12f, 0.0001f);
			}
		}

		internal bool IsDynamic { get { return bodyType == RigidbodyType2D.Dynamic; } }
		internal bool Awake { get { return simulated && !sleeping; } }

		internal void Translate(Vector2 d) {
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x + d.x, p.y + d.y, p.z);
		}

		// Forces and gravity (dynamic bodies), then the move by velocity; static bodies stay.
		internal void Integrate(float dt) {
			if (IsDynamic) {
				linearVelocity += (Physics2D.gravity * gravityScale + force / Mass) * dt;
				linearVelocity *= 1f / (1f + dt * drag);
				spin += torque / Inertia * Mathf.Rad2Deg * dt;
				spin *= 1f / (1f + dt * angularDrag);
			}
			force = Vector2.zero;
			torque = 0f;
			if (bodyType == RigidbodyType2D.Static) {
				return;
			}
			if (linearVelocity != Vector2.zero) {
				Translate(linearVelocity * dt);
			}
			if (freezeRotation) {
				spin = 0f;
			} else if (spin != 0f) {
				transform.Rotate(new Vector3(0f, 0f, spin * dt));
			}
		}
	}
}
