// Stand-in for the Unity engine: SpriteRenderer
namespace UnityEngine {
	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;

		// A new sprite renderer draws with the engine's default sprite material.
		static readonly Material defaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

		public SpriteRenderer() {
			sharedMaterial = defaultMaterial;
		}

		internal override Bounds localBounds { get { return sprite != null ? sprite.bounds : base.localBounds; } }
	}
}
