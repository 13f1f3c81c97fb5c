// Stand-in for the Unity engine: UI Scrollbar (value 0..1; a change is sent to onValueChanged)
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Scrollbar : Selectable {
		[Serializable]
		public class ScrollEvent : UnityEvent<float> {
		}

		[SerializeField] float m_Value;
		public ScrollEvent onValueChanged = new ScrollEvent();

		public float value {
			get { return m_Value; }
			set {
				float old = m_Value;
				m_Value = Mathf.Clamp01(value);
				if (m_Value != old) {
					onValueChanged.Invoke(m_Value);
				}
			}
		}
	}
}
