// Stand-in for the Unity engine: ContactFilter2D, the layer and trigger filter of overlap queries.
namespace UnityEngine {
	public struct ContactFilter2D {
		public bool useTriggers;
		public bool useLayerMask;
		// As in Unity, setting the field alone does not turn on useLayerMask.
		public LayerMask layerMask;

		internal bool Accepts(Collider2D c) {
			return (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
		}
	}
}
