// Stand-in for the Unity engine: Input, with keys and mouse buttons the host presses for one frame
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		Escape = 27
	}

	public static class Input {
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<int> buttons = new HashSet<int>();

		// Host: the key counts as pressed (down and held) during the next frame.
		public static void PressKey(KeyCode key) {
			keys.Add(key);
		}

		// Host: the mouse button (0 left) counts as pressed during the next frame.
		public static void PressMouse(int button) {
			buttons.Add(button);
		}

		public static bool GetKeyDown(KeyCode key) {
			return keys.Contains(key);
		}

		public static bool GetMouseButtonDown(int button) {
			return buttons.Contains(button);
		}

		internal static void Clear() {
			keys.Clear();
			buttons.Clear();
		}
	}
}
