// Stand-in for the Unity engine: Texture and Texture2D (size only; no pixels)
namespace UnityEngine {
	public class Texture : Object {
		[SerializeField] int m_Width;
		[SerializeField] int m_Height;

		protected Texture(int width, int height) {
			m_Width = width;
			m_Height = height;
		}

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) : base(width, height) {
		}
	}
}
