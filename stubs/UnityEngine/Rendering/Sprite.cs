// Stand-in for the Unity engine: Sprite (a rectangle of a texture, its pivot and size in world units)
namespace UnityEngine {
	public sealed class Sprite : Object {
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;

		Sprite() {
		}

		// pivot is normalized (0..1 over the rect), as in Unity.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			return s;
		}

		// A blank placeholder: a centred sprite over a whole blank texture of the given pixel size.
		public static Sprite Blank(string name, int width = 100, int height = 100, float pixelsPerUnit = 100f) {
			Sprite s = Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
			s.name = name;
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect textureRect { get { return m_Rect; } }

		// Local bounds around the pivot, in world units.
		public Bounds bounds {
			get {
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
