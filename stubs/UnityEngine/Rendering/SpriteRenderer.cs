// Stand-in for the Unity engine: SpriteRenderer
namespace UnityEngine {
	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
		public bool flipY;

		internal override Bounds localBounds { get { return sprite != null ? sprite.bounds : base.localBounds; } }
	}
}
