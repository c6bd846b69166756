/*
 * Holds a controller-driven grab. A ray-sphere test decides whether the pointer touches the
 * target. A fresh trigger press stores the target center and hit point in the controller's local
 * frame, so later controller poses carry both rigidly.
 */
using System.Numerics;

namespace BlackHole;

internal sealed class DragState
{
    /// <summary>
    /// Starts true so a trigger already held when tracking begins must drop to 0.2 before it can
    /// start a grab.
    /// </summary>
    private bool pressed = true;
    private Vector3 offset;
    private Vector3 anchor;

    internal bool Active { get; private set; }

    internal bool UpdateTrigger(float axis)
    {
        if (!float.IsFinite(axis)) { Reset(); return false; }
        if (axis <= 0.2f) { pressed = false; Active = false; return false; }
        // Only a rise past 0.75 after a release counts as a press; values between 0.2 and 0.75
        // change nothing.
        if (axis < 0.75f || pressed) return false;
        pressed = true;
        return true;
    }

    internal void Begin(Vector3 origin, Quaternion rotation, Vector3 center, Vector3 hit)
    {
        Quaternion inverse = Quaternion.Inverse(rotation);
        offset = Vector3.Transform(center - origin, inverse);
        anchor = Vector3.Transform(hit - origin, inverse);
        Active = true;
    }

    internal Vector3 Position(Vector3 origin, Quaternion rotation) => origin + Vector3.Transform(offset, rotation);
    internal Vector3 Anchor(Vector3 origin, Quaternion rotation) => origin + Vector3.Transform(anchor, rotation);
    internal void Reset()
    {
        Active = false;
        pressed = true;
    }

    internal static bool Hit(Vector3 origin, Vector3 direction, Vector3 center, float radius, float maxDistance,
        out float distance)
    {
        distance = 0f;
        float length = direction.Length();
        if (!float.IsFinite(length) || length < 0.0001f || !float.IsFinite(radius) || radius <= 0f) return false;
        direction /= length;
        Vector3 toCenter = center - origin;
        float p = Vector3.Dot(toCenter, direction);
        // For example, origin at 0, center 5 ahead and radius 1 give p 5, discriminant 1, root 1
        // and distance 4.
        float discriminant = radius * radius - (toCenter.LengthSquared() - p * p);
        if (!float.IsFinite(discriminant) || discriminant < 0f) return false;
        float root = MathF.Sqrt(discriminant);
        if (p + root < 0f) return false;
        // With the origin inside the sphere, p - root is negative, so distance clamps to 0.
        distance = Math.Max(0f, p - root);
        return distance <= maxDistance;
    }
}
