/*
 * Ties the black hole into the game loop: the settings callbacks or F8 spawn a cube with the
 * black-hole material in front of the head, and F9 or any failure removes it. Each frame it
 * refreshes the shader's center, size and time, rescans cameras once a second and ticks pointer
 * dragging. Each physics step it pulls nearby non-kinematic rigidbodies toward the center. Base
 * game cameras are forced to produce color and depth textures while it exists, and their earlier
 * options are restored on removal. Level loading and unloading block spawning and gravity and tear
 * everything down.
 */
using System.Reflection;
using BoneLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Il2CppSLZ.Marrow;

[assembly: MelonInfo(typeof(BlackHole.Mod), "Black Hole", "1.0.0", "BlackHole developers")]

namespace BlackHole;

public sealed class Mod : MelonMod
{
    /// <summary>
    /// Created in OnInitializeMelon and dereferenced with ! elsewhere, so other methods rely on
    /// initialization having run.
    /// </summary>
    private Settings? settings;
    /// <summary>
    /// The bundle outlives Remove and is unloaded only on deinitialization; the material, volume
    /// and drag are rebuilt on the next spawn.
    /// </summary>
    private AssetBundle? bundle;
    private Material? material;
    private GameObject? volume;
    private PointerDrag? drag;
    /// <summary>
    /// Reused overlap buffer; a result count equal to its 8192 length means the query may have been
    /// cut short.
    /// </summary>
    private readonly Il2CppReferenceArray<Collider> colliders = new(8192);
    /// <summary>
    /// Instance IDs of rigidbodies already pushed this step, so a body with several colliders gets
    /// one force.
    /// </summary>
    private readonly HashSet<int> bodies = new(8192);
    /// <summary>
    /// Cameras whose options were overridden, paired with their original values for Remove to
    /// restore.
    /// </summary>
    private readonly List<CameraState> cameras = [];
    private float cameraCheck;
    /// <summary>
    /// Set from level loading until loaded, and after unloading; while set it blocks Spawn and
    /// gravity.
    /// </summary>
    private bool loading;
    private bool warnedCapacity;

    public override void OnInitializeMelon()
    {
        settings = new Settings(Spawn, Remove);
        Hooking.OnLevelLoading += OnLoading;
        Hooking.OnLevelLoaded += OnLoaded;
        Hooking.OnLevelUnloaded += OnUnloaded;
        LoggerInstance.Msg("Controls: BoneMenu > Black Hole. F8 spawns, F9 removes.");
    }

    public override void OnUpdate()
    {
        // Remove runs before Spawn, so pressing both keys in one frame leaves a fresh black hole.
        if (Input.GetKeyDown(KeyCode.F9)) Remove();
        if (Input.GetKeyDown(KeyCode.F8)) Spawn();
        if (!volume || !material) return;

        try
        {
            // Rescanning once a second also gives color and depth textures to cameras created
            // after spawning.
            if (Time.unscaledTime >= cameraCheck)
            {
                ConfigureCameras();
                cameraCheck = Time.unscaledTime + 1f;
            }
            // drag is created together with the volume, so it exists here unless the pointer setup
            // failed.
            drag?.Tick(settings!.PointerDrag, settings.Diameter);
            ApplyAppearance();
        }
        catch (Exception error) { Fail(error); }
    }

    public override void OnFixedUpdate()
    {
        if (loading || !volume || !settings!.Pull) return;

        try
        {
            Vector3 center = volume.transform.position;
            float scale = settings.GravityScale;
            // Candidates come from PullRange, while the acceleration itself fades to zero at Range
            // in scaled distance.
            int count = Physics.OverlapSphereNonAlloc(center, settings.PullRange, colliders);
            bodies.Clear();
            if (count == colliders.Length && !warnedCapacity)
            {
                warnedCapacity = true;
                LoggerInstance.Warning("Gravity reached its collider limit. Some objects may not be affected in this scene.");
            }

            for (int i = 0; i < count; i++)
            {
                Collider collider = colliders[i];
                // Clears the slot so the reused buffer keeps no reference to this collider
                // afterwards.
                colliders[i] = null!;
                if (!collider) continue;
                Rigidbody? body = collider.attachedRigidbody;
                // Kinematic bodies ignore forces; the set Add fails for a body already handled
                // through another of its colliders.
                if (!body || body.isKinematic || !bodies.Add(body.GetInstanceID())) continue;

                Vector3 offset = center - body.worldCenterOfMass;
                float distance = offset.magnitude;
                if (!float.IsFinite(distance)) continue;

                float acceleration = Gravity.ScaledAcceleration(distance, settings.Range, settings.Strength, scale);
                // Unit direction times acceleration; within 1 mm the direction is unreliable, so
                // only damping applies.
                Vector3 force = distance > 0.001f ? offset * (acceleration / distance) : Vector3.zero;
                // Damping opposes velocity near the center, using the same scaled distance as the
                // acceleration.
                force -= body.velocity * Gravity.Damping(distance / scale);
                // Acceleration mode ignores mass, so light and heavy bodies move alike; the clamp
                // caps the combined vector at 200.
                body.AddForce(Vector3.ClampMagnitude(force, 200f), ForceMode.Acceleration);
            }
        }
        catch (Exception error) { Fail(error); }
    }

    private void Spawn()
    {
        if (loading) return;
        try
        {
            RigManager? player = Player.RigManager;
            if (!player || !player.ControllerRig || !player.ControllerRig.m_head)
            {
                LoggerInstance.Warning("Load a level before spawning the black hole.");
                return;
            }

            Transform head = player.ControllerRig.m_head;
            Vector3 forward = head.forward;
            float distance = Dimensions.SpawnDistance(settings!.Diameter);
            float radius = Dimensions.Volume(settings.Diameter) * 0.5f + 0.15f;
            Vector3 position = head.position + forward * distance;
            // If geometry is closer than the spawn point, the center backs off by half the cube
            // plus 0.15. At the default diameter the distance is 2.5 and the radius about 0.295,
            // so a wall at 1.0 puts the center 0.705 ahead.
            if (Physics.Raycast(head.position, forward, out RaycastHit hit, distance + radius, -1,
                QueryTriggerInteraction.Ignore))
                position = head.position + forward * Math.Max(radius, hit.distance - radius);

            EnsureMaterial();
            // Cancels any grab in progress so a respawn does not continue dragging from the old
            // position.
            drag?.Cancel();
            if (!volume)
            {
                volume = GameObject.CreatePrimitive(PrimitiveType.Cube);
                volume.name = "BlackHole";
                Collider collider = volume.GetComponent<Collider>();
                // Destroy is deferred to the end of the frame, so disabling first keeps the
                // collider out of physics and raycasts meanwhile.
                collider.enabled = false;
                UnityEngine.Object.Destroy(collider);
                MeshRenderer renderer = volume.GetComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                // The pointer shader comes from the same bundle, which EnsureMaterial has loaded
                // above.
                Shader pointer = bundle!.LoadAsset<Shader>("assets/shaders/pointer.shader");
                if (!pointer || !pointer.isSupported) throw new InvalidOperationException("The pointer shader could not be loaded.");
                drag = new PointerDrag(volume, pointer);
            }

            volume.transform.position = position;
            // The disk normal is world up tilted 12 degrees about the head's right axis and is set
            // only at spawn time.
            Vector3 axis = Quaternion.AngleAxis(12f, head.right) * Vector3.up;
            material!.SetVector("_DiskNormal", new Vector4(axis.x, axis.y, axis.z, 0f));
            ApplyAppearance();
            ConfigureCameras();
            // Lets the capacity warning log again for the new spawn.
            warnedCapacity = false;
        }
        catch (Exception error) { Fail(error); }
    }

    private void ApplyAppearance()
    {
        float horizon = Dimensions.Horizon(settings!.Diameter);
        volume!.transform.localScale = Vector3.one * Dimensions.Volume(settings.Diameter);
        Vector3 position = volume.transform.position;
        // Center goes in xyz and horizon radius in w; both are refreshed every frame, so dragging
        // and size changes follow.
        material!.SetVector("_CenterRadius", new Vector4(position.x, position.y, position.z, horizon));
        material.SetFloat("_Exposure", settings.Brightness);
        material.SetFloat("_Steps", settings.Steps);
        material.SetFloat("_AnimationTime", Time.time);
    }

    private void EnsureMaterial()
    {
        // The bundle stays loaded across removals, so after Remove only the material copy is
        // rebuilt.
        if (material) return;
        if (!bundle)
        {
            using Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("BlackHole.assets") ??
                throw new InvalidOperationException("The shader bundle is missing.");
            using MemoryStream memory = new MemoryStream();
            resource.CopyTo(memory);
            bundle = AssetBundle.LoadFromMemory(memory.ToArray());
            if (!bundle) throw new InvalidOperationException("The shader bundle could not be loaded.");
        }

        Material shared = bundle!.LoadAsset<Material>("assets/generated/blackhole.mat");
        if (!shared || !shared.shader || !shared.shader.isSupported)
            throw new InvalidOperationException("The black hole shader is unsupported by this renderer.");
        // A copy, so property changes never touch the bundle's shared material and Remove can
        // destroy it.
        material = new Material(shared) { enableInstancing = true };
    }

    private void ConfigureCameras()
    {
        foreach (Camera? camera in Camera.allCameras)
        {
            if (!camera || camera!.cameraType != CameraType.Game) continue;
            UniversalAdditionalCameraData data = camera.GetComponent<UniversalAdditionalCameraData>();
            if (!data || data.renderType != CameraRenderType.Base) continue;
            // Original options are recorded only on first sight; recording again would store the
            // forced On values.
            if (!cameras.Exists(state => state.Data == data))
            {
                cameras.Add(new CameraState(data, data.requiresColorOption, data.requiresDepthOption));
                data.requiresColorOption = CameraOverrideOption.On;
                data.requiresDepthOption = CameraOverrideOption.On;
            }
        }

        // Destroyed camera data tests false, so this checks whether any recorded camera still
        // exists and passes 1 to _SceneTextures if one does.
        bool captured = cameras.Exists(state => state.Data);
        material!.SetFloat("_SceneTextures", captured ? 1f : 0f);
        material.SetFloat("_Distortion", settings!.Distortion ? 1f : 0f);
    }

    private void Remove()
    {
        // The pointer is disposed before its target cube is destroyed.
        drag?.Dispose();
        drag = null;
        if (volume) UnityEngine.Object.Destroy(volume);
        volume = null;
        foreach (CameraState state in cameras)
        {
            if (!state.Data) continue;
            // Restores only values still On, leaving any option that other code has changed since.
            if (state.Data.requiresColorOption == CameraOverrideOption.On) state.Data.requiresColorOption = state.Color;
            if (state.Data.requiresDepthOption == CameraOverrideOption.On) state.Data.requiresDepthOption = state.Depth;
        }
        cameras.Clear();
        bodies.Clear();
        // Empties the collider buffer so it holds no references across scenes.
        for (int i = 0; i < colliders.Length; i++) colliders[i] = null!;
        if (material) UnityEngine.Object.Destroy(material);
        material = null;
    }

    /// <summary>
    /// Loading tears everything down before the scene changes; OnLoaded only reopens spawning and
    /// does not respawn.
    /// </summary>
    private void OnLoading(LevelInfo level) { loading = true; Remove(); }
    private void OnLoaded(LevelInfo level) { loading = false; }
    private void OnUnloaded() { loading = true; Remove(); }
    /// <summary>
    /// Because Remove nulls the volume, a failing update, physics step or spawn is not retried
    /// every frame.
    /// </summary>
    private void Fail(Exception error) { Remove(); LoggerInstance.Error("Black hole stopped: " + error.Message); }

    public override void OnDeinitializeMelon()
    {
        Hooking.OnLevelLoading -= OnLoading;
        Hooking.OnLevelLoaded -= OnLoaded;
        Hooking.OnLevelUnloaded -= OnUnloaded;
        Remove();
        // Unload(true) also destroys the assets that were loaded from the bundle.
        if (bundle) bundle!.Unload(true);
        bundle = null;
    }

    private sealed record CameraState(UniversalAdditionalCameraData Data, CameraOverrideOption Color, CameraOverrideOption Depth);
}
