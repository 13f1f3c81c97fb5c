// Stand-in for the Unity engine: Screen and Resolution (a portrait phone screen)
namespace UnityEngine {
	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString() {
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed size and 60 Hz, whereas Unity reports the real window and display.
		/// </summary>
		static int screenWidth = 1080;
		static int screenHeight = 1920;

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }

		public static Resolution currentResolution {
			get { return new Resolution { width = screenWidth, height = screenHeight, refreshRate = 60 }; }
		}
	}
}
