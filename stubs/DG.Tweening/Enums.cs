// Stand-in for the DOTween library: the enums and callback types the game uses.
namespace DG.Tweening {
	public enum Ease {
		Linear,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InBack,
		OutBack,
		InOutBack,
		OutFlash
	}

	public enum LoopType {
		Restart,
		Yoyo
	}

	public enum RotateMode {
		Fast,
		WorldAxisAdd
	}

	public enum ScrambleMode {
		None,
		Numerals
	}

	public delegate void TweenCallback();

	public delegate void TweenCallback<in T>(T value);
}
