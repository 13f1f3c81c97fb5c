// Stand-in for the Unity engine: UnityEngine.Rendering settings of a renderer
namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off, On}
	public enum LightProbeUsage { Off, BlendProbes}
	public enum ReflectionProbeUsage { Off, BlendProbes}
}
