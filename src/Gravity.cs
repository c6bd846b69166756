/*
 * Shapes the pull as a capped falloff from the center that fades smoothly to zero at the range
 * edge, plus velocity damping close in.
 */
namespace BlackHole;

internal static class Gravity
{
    internal static float Acceleration(float distance, float range, float strength)
    {
        if (!float.IsFinite(distance) || !float.IsFinite(range) || !float.IsFinite(strength) || distance < 0 ||
            range <= 0 || strength <= 0 || distance >= range) return 0f;
        float t = Math.Clamp((range - distance) / Math.Min(range, 1.5f), 0f, 1f);
        // This is smoothstep over the last 1.5 units; for example, range 3 and distance 2.25 give
        // t 0.5, still 0.5 after smoothing.
        t *= t * (3f - 2f * t);
        return Math.Min(45f, strength * 5f / (1f + distance * distance)) * t;
    }

    internal static float Damping(float distance) => Math.Clamp(1f - distance / .8f, 0f, 1f) * 5f;

    internal static float ScaledAcceleration(float distance, float range, float strength, float scale)
    {
        if (!float.IsFinite(scale) || scale <= 0) return 0f;
        // Distance is divided by scale, so the profile stretches with size; the result is
        // multiplied back and capped at 180.
        return Math.Min(180f, Acceleration(distance / scale, range, strength) * scale);
    }
}
