// Stand-in for the Unity engine: EventSystem (the current one and its selected object; the host clicks)
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

		[NonSerialized] GameObject m_Selected;

		static EventSystem() {
			Engine.OnReset += () => s_Enabled.Clear();
		}

		// The last one enabled that is still enabled.
		public static EventSystem current {
			get {
				s_Enabled.RemoveAll(e => e == null);
				return s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null;
			}
		}

		public GameObject currentSelectedGameObject { get { return m_Selected; } }

		public void SetSelectedGameObject(GameObject selected) {
			m_Selected = selected;
		}

		protected virtual void OnEnable() {
			s_Enabled.Remove(this);
			s_Enabled.Add(this);
		}

		protected virtual void OnDisable() {
			s_Enabled.Remove(this);
		}
	}
}
