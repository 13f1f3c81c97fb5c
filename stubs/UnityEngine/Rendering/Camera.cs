// Stand-in for the Unity engine: Camera (projection settings and viewport/screen/world conversions)
namespace UnityEngine {
	public class Camera : Behaviour {
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;
		[SerializeField] float m_Aspect = -1f;

		// Width over height of the screen unless set.
		public float aspect {
			get { return m_Aspect > 0f ? m_Aspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f); }
			set { m_Aspect = value; }
		}

		// Half the view's height at the given distance in front of the camera.
		float HalfHeight(float distance) {
			return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		// Whether the bounds overlap the view: the camera's position ± the half height up and down, ± that × aspect sideways.
		internal bool Sees(Bounds bounds) {
			Vector3 p = transform.position;
			float h = HalfHeight(bounds.center.z - p.z);
			return bounds.max.x >= p.x - h * aspect && bounds.min.x <= p.x + h * aspect && bounds.max.y >= p.y - h && bounds.min.y <= p.y + h;
		}

		// Viewport x, y in 0..1 from bottom left; z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float h = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * local;
		}
	}
}
