// Stand-in for the Unity engine: Selectable, the base of the interactive UI controls
namespace UnityEngine.UI {
	public class Selectable : EventSystems.UIBehaviour {
		public enum Transition { None, ColorTint, Animation }

		public bool interactable = true;
		public Transition transition = Transition.ColorTint;
		public Graphic targetGraphic;
	}
}
