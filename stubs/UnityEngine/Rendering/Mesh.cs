// Stand-in for the Unity engine: Mesh (vertex, triangle and uv data)
namespace UnityEngine {
	public sealed class Mesh : Object {
		internal MeshFilter m_Owner;
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Vector2[] m_Uv = new Vector2[0];

		public Mesh() {
		}

		internal Mesh(Mesh source) {
			name = source.name + " Instance";
			m_Vertices = source.vertices;
			m_Triangles = source.triangles;
			m_Uv = source.uv;
		}

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		/// <summary>
		/// No checks here; Unity refuses triangle lists not a multiple of three or indexing past
		/// the vertices.
		/// </summary>
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }

		public Bounds bounds {
			get {
				if (m_Vertices.Length == 0) {
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
				foreach (Vector3 v in m_Vertices) {
					b.Encapsulate(v);
				}
				return b;
			}
		}
	}
}
