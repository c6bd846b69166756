// Stand-in for the Unity render pipeline's types (UnityEngine.Rendering and the Universal Render
// Pipeline): the settings the mod writes and reads. Nothing is rendered.
using UnityEngine;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base }
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType;
        public CameraOverrideOption requiresColorOption = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption = CameraOverrideOption.UsePipelineSettings;
    }
}
