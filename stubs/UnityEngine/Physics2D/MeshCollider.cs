// Stand-in for the Unity engine: MeshCollider, the 3D collider GameObject.CreatePrimitive adds (no 3D physics runs).
namespace UnityEngine {
	public class MeshCollider : Component {
	}
}
