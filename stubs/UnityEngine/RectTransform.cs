// Stand-in for the Unity engine: RectTransform, a Transform with a 2D anchored position and a size
namespace UnityEngine {
	public class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }

		public Vector2 anchoredPosition {
			get { return new Vector2(localPositionValue.x, localPositionValue.y); }
			set { localPositionValue = new Vector3(value.x, value.y, localPositionValue.z); }
		}

		// The pivot sits in the middle, so the rectangle is centred on the local origin.
		public Rect rect {
			get {
				Vector2 size = sizeDelta;
				return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
			}
		}
	}
}
