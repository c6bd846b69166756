// Stand-in for the Unity engine's scripting API (UnityEngine), which no registry serves: a scene of live
// objects held in memory, with the members that the mod, the example and the tests call. Colliders are
// spheres, bodies move only by their velocity, and nothing is rendered.
using System.Text;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using N = System.Numerics;

namespace UnityEngine;

public enum KeyCode { F8 = 289, F9 = 290 }
public enum PrimitiveType { Cube = 3 }
/// <summary>Only the mode the mod uses: the force is an acceleration, whatever the mass.</summary>
public enum ForceMode { Acceleration = 5 }
public enum QueryTriggerInteraction { Ignore = 1 }
public enum CameraType { Game = 1 }

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 up => new(0f, 1f, 0f);
    public static Vector3 right => new(1f, 0f, 0f);
    public static Vector3 forward => new(0f, 0f, 1f);
    public readonly float magnitude => Numerics.Length();
    internal readonly N.Vector3 Numerics => new(x, y, z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.Numerics + b.Numerics);
    public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.Numerics - b.Numerics);
    public static Vector3 operator *(Vector3 a, float d) => From(a.Numerics * d);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) =>
        vector.magnitude > maxLength ? vector * (maxLength / vector.magnitude) : vector;
    internal static Vector3 From(N.Vector3 value) => new(value.X, value.Y, value.Z);
    public override readonly string ToString() => $"({x:F3}, {y:F3}, {z:F3})";
}

public struct Vector4(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;
    public static Color white => new(1f, 1f, 1f, 1f);
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
    public static Quaternion identity => new(0f, 0f, 0f, 1f);
    private readonly N.Quaternion Numerics => new(x, y, z, w);

    public static Quaternion AngleAxis(float angle, Vector3 axis) =>
        From(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.Numerics), angle * MathF.PI / 180f));
    /// <summary>Yaw about world up, then pitch, so that forward points along the given direction.</summary>
    public static Quaternion LookRotation(Vector3 forward)
    {
        N.Vector3 direction = N.Vector3.Normalize(forward.Numerics);
        return AngleAxis(MathF.Atan2(direction.X, direction.Z) * 180f / MathF.PI, Vector3.up) *
            AngleAxis(-MathF.Asin(direction.Y) * 180f / MathF.PI, Vector3.right);
    }
    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.Numerics * b.Numerics);
    public static Vector3 operator *(Quaternion rotation, Vector3 point) =>
        Vector3.From(N.Vector3.Transform(point.Numerics, rotation.Numerics));
    private static Quaternion From(N.Quaternion value) => new(value.X, value.Y, value.Z, value.W);
}

public class Object : Il2CppObjectBase
{
    /// <summary>Every object not yet destroyed: the scene that finds and physics queries search.</summary>
    internal static readonly List<Object> Live = [];
    private static int lastId;
    private readonly int id = ++lastId;

    public Object() => Live.Add(this);
    public string name { get; set; } = "";
    public int GetInstanceID() => id;
    /// <summary>As in the engine, a destroyed object tests false.</summary>
    public static implicit operator bool(Object value) => value is not null && Live.Contains(value);
    /// <summary>Takes effect at once rather than at the end of the frame.</summary>
    public static void Destroy(Object value) => value.Release();
    public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();
    internal virtual void Release() => Live.Remove(this);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = [];

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }
    /// <summary>
    /// Matches the exact name only, where Unity also reads a slash in the name as a path through
    /// the hierarchy.
    /// </summary>
    public static GameObject Find(string name) => Live.OfType<GameObject>().FirstOrDefault(item => item.name == name);
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject primitive = new(type.ToString());
        primitive.AddComponent<Collider>();
        primitive.AddComponent<MeshRenderer>();
        return primitive;
    }
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new() { gameObject = this };
        components.Add(component);
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    internal override void Release()
    {
        foreach (Component component in components.ToArray()) component.Release();
        base.Release();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() where T : class
    {
        for (Transform level = transform; level is not null; level = level.parent)
            if (level.GetComponent<T>() is T found) return found;
        return null;
    }
    internal override void Release()
    {
        gameObject.components.Remove(this);
        base.Release();
    }
}

/// <summary>Positions are world positions. A parent only links the hierarchy; it does not carry its children.</summary>
public sealed class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    public Transform parent;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
}

public class Behaviour : Component
{
    public bool enabled = true;
    /// <summary>
    /// With no active state on objects here, this checks only the flag and that the behaviour is
    /// not destroyed, where Unity also requires its GameObject to be active in the hierarchy.
    /// </summary>
    public bool isActiveAndEnabled => enabled && this;
}

public class MonoBehaviour : Behaviour;

/// <summary>A sphere at its transform's position, of the radius that the host sets.</summary>
public sealed class Collider : Component
{
    public bool enabled = true;
    public float radius = .5f;
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
}

public sealed class Rigidbody : Component
{
    public bool isKinematic;
    public Vector3 velocity;
    public Vector3 worldCenterOfMass => transform.position;
    /// <summary>
    /// The mode is ignored and the velocity changes at once, where Unity applies accumulated forces
    /// during the next physics step.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force * Time.fixedDeltaTime;
}

public struct RaycastHit
{
    public Collider collider;
    public float distance;
}

public static class Physics
{
    private static IEnumerable<Collider> Colliders => Object.Live.OfType<Collider>().Where(collider => collider.enabled);

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Il2CppReferenceArray<Collider> results) =>
        Fill(Colliders.Where(collider => Vector3.Distance(collider.transform.position, position) <= radius + collider.radius), results);
    /// <summary>
    /// The layer mask and trigger setting are ignored, so every enabled collider can be hit, where
    /// Unity filters by both; the same holds for RaycastNonAlloc below.
    /// </summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction)
    {
        hitInfo = Hits(origin, direction, maxDistance).OrderBy(hit => hit.distance).FirstOrDefault();
        return hitInfo.collider is not null;
    }
    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, Il2CppStructArray<RaycastHit> results, float maxDistance,
        int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Fill(Hits(origin, direction, maxDistance), results);
    public static void Simulate(float step)
    {
        foreach (Rigidbody body in Object.Live.OfType<Rigidbody>().Where(body => !body.isKinematic))
            body.transform.position += body.velocity * step;
    }

    private static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance)
    {
        N.Vector3 unit = N.Vector3.Normalize(direction.Numerics);
        foreach (Collider collider in Colliders.ToArray())
        {
            N.Vector3 toCenter = collider.transform.position.Numerics - origin.Numerics;
            float along = N.Vector3.Dot(toCenter, unit);
            float inside = collider.radius * collider.radius - (toCenter.LengthSquared() - along * along);
            float distance = along - MathF.Sqrt(inside);
            // As in the engine, a ray that starts inside a collider does not hit it.
            if (inside >= 0f && distance >= 0f && distance <= maxDistance)
                yield return new RaycastHit { collider = collider, distance = distance };
        }
    }
    /// <summary>Fills no more than the buffer holds, as the engine's non-allocating queries do.</summary>
    private static int Fill<T>(IEnumerable<T> found, Il2CppArrayBase<T> results)
    {
        int count = 0;
        foreach (T item in found.Take(results.Length)) results[count++] = item;
        return count;
    }
}

public class Renderer : Component
{
    public bool enabled = true;
    public Material sharedMaterial;
    public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    public bool receiveShadows = true;
    public Rendering.LightProbeUsage lightProbeUsage = Rendering.LightProbeUsage.BlendProbes;
    public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;
}

public sealed class MeshRenderer : Renderer;

public sealed class LineRenderer : Renderer
{
    private Vector3[] positions = [];
    public bool useWorldSpace = true;
    public float startWidth, endWidth;
    public int numCapVertices;
    public Color startColor, endColor;
    public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
    public void SetPosition(int index, Vector3 position) => positions[index] = position;
}

public sealed class Camera : Behaviour
{
    public CameraType cameraType = CameraType.Game;
    public static Camera[] allCameras => Live.OfType<Camera>().Where(camera => camera.isActiveAndEnabled).ToArray();
}

public sealed class Shader : Object
{
    public bool isSupported { get; internal set; }
}

public sealed class Material : Object
{
    private readonly Dictionary<string, float> floats = [];
    private readonly Dictionary<string, Vector4> vectors = [];

    public Material(Shader shader) => this.shader = shader;
    public Material(Material source) : this(source.shader)
    {
        floats = new(source.floats);
        vectors = new(source.vectors);
    }

    public Shader shader { get; set; }
    public bool enableInstancing { get; set; }
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.GetValueOrDefault(name);
    public void SetVector(string name, Vector4 value) => vectors[name] = value;
    public Vector4 GetVector(string name) => vectors.GetValueOrDefault(name);
}

/// <summary>
/// Reads the placeholder bundle: a first line that says what it is, then one asset path a line. Each load
/// of a listed path makes a new asset of its kind; an unlisted path, or one of another kind, gives null.
/// </summary>
public sealed class AssetBundle : Object
{
    private readonly string[] paths;
    private readonly List<Object> loaded = [];

    private AssetBundle(string[] paths) => this.paths = paths;
    public static AssetBundle LoadFromMemory(byte[] binary) =>
        new(Encoding.UTF8.GetString(binary).Split('\n', StringSplitOptions.TrimEntries).Skip(1).ToArray());
    public T LoadAsset<T>(string name) where T : Object
    {
        if (!paths.Contains(name)) return null;
        Object asset = typeof(T) == typeof(Material) && name.EndsWith(".mat") ? new Material(new Shader { isSupported = true })
            : typeof(T) == typeof(Shader) && name.EndsWith(".shader") ? new Shader { isSupported = true } : null;
        if (asset is not null) loaded.Add(asset);
        return (T)asset;
    }
    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) loaded.ForEach(Destroy);
        Destroy(this);
    }
}

/// <summary>The keys that went down this frame, set by the host.</summary>
public static class Input
{
    public static readonly HashSet<KeyCode> keysDown = [];
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}

/// <summary>Advanced by the host each frame.</summary>
public static class Time
{
    public static float time, unscaledTime, fixedDeltaTime = .02f;
}
