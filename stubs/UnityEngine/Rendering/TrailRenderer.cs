// Stand-in for the Unity engine: TrailRenderer (draws nothing; Clear has no points to drop)
namespace UnityEngine {
	public class TrailRenderer : Renderer {
		public void Clear() {
		}
	}
}
