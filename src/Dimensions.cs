/*
 * Derives each black-hole size from one user diameter, clamped to 0.1–10, with non-finite input
 * falling back to 0.24.
 */
namespace BlackHole;

internal static class Dimensions
{
    internal const float DefaultDiameter = .24f;
    internal const float DiskRadius = 6.7f;
    internal const float VolumeRadius = 8f;

    internal static float ClampDiameter(float value) => !float.IsFinite(value) ? DefaultDiameter : Math.Clamp(value, .1f, 10f);
    /// <summary>
    /// The default 0.24 gives a horizon near 0.018 and a volume cube about 0.29 wide.
    /// </summary>
    internal static float Horizon(float diameter) => ClampDiameter(diameter) / 13.4f;
    internal static float Volume(float diameter) => Horizon(diameter) * 16.2f;
    internal static float Scale(float diameter) => ClampDiameter(diameter) / DefaultDiameter;
    internal static float SpawnDistance(float diameter) => Math.Max(2.5f, ClampDiameter(diameter) * 1.25f);
}
