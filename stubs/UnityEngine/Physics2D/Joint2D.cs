// Stand-in for the Unity engine: the 2D joints. Hinge and fixed joints pin their anchor to the connected one; a spring joint pulls toward it.
namespace UnityEngine {
	public class Joint2D : Behaviour {
		public Rigidbody2D connectedBody;

		public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }
	}

	public class AnchoredJoint2D : Joint2D {
		public Vector2 anchor;
		public Vector2 connectedAnchor;
		public bool autoConfigureConnectedAnchor = true;
		bool configured;

		internal Vector2 AnchorWorld() {
			return transform.TransformPoint(new Vector3(anchor.x, anchor.y, 0f));
		}

		// The connected anchor in world space (connectedAnchor is world space when there is no connected body).
		internal Vector2 ConnectedWorld() {
			if (autoConfigureConnectedAnchor && !configured) {
				configured = true;
				Vector2 a = AnchorWorld();
				connectedAnchor = connectedBody != null ? (Vector2)connectedBody.transform.InverseTransformPoint(new Vector3(a.x, a.y, 0f)) : a;
			}
			return connectedBody != null ? (Vector2)connectedBody.transform.TransformPoint(new Vector3(connectedAnchor.x, connectedAnchor.y, 0f)) : connectedAnchor;
		}

		internal Vector2 ConnectedVelocity() {
			return connectedBody != null ? connectedBody.velocity : Vector2.zero;
		}

		// Runs each physics step on an enabled joint whose own body is dynamic and awake.
		internal virtual void Apply(Rigidbody2D body, float dt) {
			body.Translate(ConnectedWorld() - AnchorWorld());
			body.velocity = ConnectedVelocity();
		}
	}

	public class HingeJoint2D : AnchoredJoint2D {
	}

	public class FixedJoint2D : AnchoredJoint2D {
	}

	public class SpringJoint2D : AnchoredJoint2D {
		public float distance = 1f;
		public float frequency = 1f;
		public float dampingRatio;

		internal override void Apply(Rigidbody2D body, float dt) {
			Vector2 d = ConnectedWorld() - AnchorWorld();
			float length = d.magnitude;
			if (length < 1e-6f) {
				return;
			}
			Vector2 axis = d / length;
			float stretch = length - distance;
			if (frequency <= 0f) {
				body.Translate(axis * stretch);
				return;
			}
			// Per unit mass: stiffness ω² and damping 2ζω on the speed along the axis.
			float omega = 2f * Mathf.PI * frequency;
			float closing = Vector2.Dot(ConnectedVelocity() - body.velocity, axis);
			body.velocity += axis * (omega * omega * stretch + 2f * dampingRatio * omega * closing) * dt;
		}
	}
}
