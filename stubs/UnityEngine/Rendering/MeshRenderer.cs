// Stand-in for the Unity engine: MeshRenderer
namespace UnityEngine {
	public class MeshRenderer : Renderer {
		internal override Bounds localBounds {
			get {
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.localBounds;
			}
		}
	}
}
