// Stand-in for the Unity engine: MeshFilter
namespace UnityEngine {
	public class MeshFilter : Component {
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		// The filter's own mesh: a copy of the shared one (or a new empty one), made on first use.
		public Mesh mesh {
			get {
				if (m_Mesh == null) {
					m_Mesh = new Mesh();
					m_Mesh.m_Owner = this;
				} else if (m_Mesh.m_Owner != this) {
					m_Mesh = new Mesh(m_Mesh);
					m_Mesh.m_Owner = this;
				}
				return m_Mesh;
			}
			set {
				m_Mesh = value;
			}
		}
	}
}
