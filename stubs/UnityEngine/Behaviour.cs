// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled
namespace UnityEngine {
	public class Behaviour : Component {
		bool enabledValue = true;

		public bool enabled {
			get { return enabledValue; }
			set {
				if (enabledValue == value) {
					return;
				}
				enabledValue = value;
				if (this is MonoBehaviour mb) {
					Engine.Refresh(mb);
				}
			}
		}
	}
}
