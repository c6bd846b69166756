/*
 * Drives a right-hand pointer line that can grab and move the target object. Each Tick checks the
 * rig and controller and updates the trigger through DragState. It then either moves the target
 * rigidly with the controller, or finds the nearest obstruction and tests the ray against a sphere
 * around the target. The line shows the ray and is highlighted while on the target or dragging.
 * Unity vectors are converted to System.Numerics for DragState and back.
 */
using BoneLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Il2CppSLZ.Marrow;

namespace BlackHole;

internal sealed class PointerDrag : IDisposable
{
    /// <summary>
    /// Farthest distance for both obstruction raycasts and picking.
    /// </summary>
    private const float Reach = 50f;
    private readonly GameObject target;
    private readonly GameObject pointer;
    private readonly LineRenderer line;
    private readonly Material material;
    private readonly DragState state = new();
    /// <summary>
    /// Reused raycast buffer; when 64 results fill it, Obstruction treats the ray as blocked.
    /// </summary>
    private readonly Il2CppStructArray<RaycastHit> hits = new(64);
    private RigManager? rig;
    /// <summary>
    /// Remembered rig and controller; a change to either cancels any grab in progress.
    /// </summary>
    private BaseController? controller;

    internal PointerDrag(GameObject target, Shader shader)
    {
        this.target = target;
        material = new Material(shader) { enableInstancing = true };
        pointer = new GameObject("BlackHolePointer");
        line = pointer.AddComponent<LineRenderer>();
        line.sharedMaterial = material;
        line.useWorldSpace = true;
        line.positionCount = 2;
        line.startWidth = 0.003f;
        line.endWidth = 0.0015f;
        line.numCapVertices = 4;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        line.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        line.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        // Hidden until the first Draw.
        line.enabled = false;
    }

    internal void Tick(bool enabled, float diameter)
    {
        RigManager? player = Player.RigManager;
        // A drag ends when pointing is disabled, the game is paused, or the right hand holds
        // something, so grabbing an item does not also move the target.
        if (!enabled || !target || !player || !player!.ControllerRig || player.ControllerRig.IsPaused ||
            !player.physicsRig || !player.physicsRig.rightHand || player.physicsRig.rightHand.m_CurrentAttachedGO)
        { Cancel(); return; }
        BaseController controller = player.ControllerRig.rightController;
        if (!controller || !controller.isActiveAndEnabled) { Cancel(); return; }
        OpenControllerRig? open = player.ControllerRig.TryCast<OpenControllerRig>();
        // A right controller out of tracking range cancels the grab instead of following a frozen
        // pose.
        if (open && open._contRtState == OpenControllerRig.TrackedState.OutOfRange) { Cancel(); return; }

        if (rig != player || controller != this.controller)
        {
            Cancel();
            rig = player;
            this.controller = controller;
        }

        Transform source = controller.transform;
        Vector3 origin = source.position;
        Vector3 direction = source.forward;
        Quaternion rotation = source.rotation;
        // The trigger is read before the active check, so a release to 0.2 or below ends the drag
        // in this same tick.
        bool pressed = state.UpdateTrigger(controller.GetPrimaryInteractionButtonAxis());
        if (state.Active)
        {
            // While dragging, the stored local offset keeps the target fixed relative to the
            // controller.
            target.transform.position = From(state.Position(To(origin), To(rotation)));
            Draw(origin, From(state.Anchor(To(origin), To(rotation))), true);
            return;
        }

        float boundary = Obstruction(origin, direction, player);
        bool hit = DragState.Hit(To(origin), To(direction), To(target.transform.position),
            Math.Max(diameter * 0.5f, 0.06f), Math.Min(Reach, boundary), out float distance);
        // A grab starts only on a fresh press while the ray touches the sphere.
        if (hit && pressed) state.Begin(To(origin), To(rotation), To(target.transform.position), To(origin + direction * distance));
        // A miss draws a short ray, at most 5 units long or up to the obstruction.
        Draw(origin, hit ? origin + direction * distance : origin + direction * Math.Min(5f, boundary), hit);
    }

    private float Obstruction(Vector3 origin, Vector3 direction, RigManager player)
    {
        int count = Physics.RaycastNonAlloc(origin, direction, hits, Reach, -1,
            QueryTriggerInteraction.Ignore);
        float nearest = Reach;
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = hits[i];
            // Hits on the player's own rig are skipped so the body does not block its own pointer.
            if (!hit.collider || hit.collider!.GetComponentInParent<RigManager>() == player) continue;
            if (hit.distance < nearest) nearest = hit.distance;
        }

        // A full buffer may have dropped hits, so the boundary becomes 0 and Hit can then succeed
        // only from inside the sphere.
        return count == hits.Length ? 0f : nearest;
    }

    private void Draw(Vector3 start, Vector3 end, bool highlighted)
    {
        // Nearly opaque orange on target, faint blue otherwise.
        Color color = highlighted ? new(1f, .65f, .15f, .95f) : new(.3f, .75f, 1f, .3f);
        line.startColor = color;
        line.endColor = color;
        line.SetPosition(0, start);
        line.SetPosition(1, end);
        line.enabled = true;
    }

    internal void Cancel()
    {
        state.Reset();
        if (line) line.enabled = false;
    }

    public void Dispose()
    {
        Cancel();
        if (pointer) UnityEngine.Object.Destroy(pointer);
        // Destroys the line object and this material copy; the target belongs to Mod and is left
        // alone.
        if (material) UnityEngine.Object.Destroy(material);
    }

    private static System.Numerics.Vector3 To(Vector3 value) => new(value.x, value.y, value.z);
    private static System.Numerics.Quaternion To(Quaternion value) => new(value.x, value.y, value.z, value.w);
    private static Vector3 From(System.Numerics.Vector3 value) => new(value.X, value.Y, value.Z);
}
