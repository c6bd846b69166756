// The host's part, done on the stand-ins in stubs/: what MelonLoader does to start the mod and call it each
// frame, and what the game does to lay out a level with the player's rig and raise BoneLib's hooks. The
// example runs it, and the tests drive the mod through it.
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace BlackHole.Example;

internal sealed class Host
{
    internal readonly UniversalAdditionalCameraData CameraData;
    internal readonly GameObject Wall;
    internal readonly Rigidbody Free, Kinematic, Far;
    internal readonly RigManager Rig;
    internal readonly Transform Head;
    internal readonly BaseController Controller;
    internal readonly Hand Hand;
    internal MelonMod Mod = null!;

    internal Host()
    {
        // A new session: nothing of an earlier one is left in the scene, the menu or the hooks.
        foreach (GameObject old in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(old);
        Page.Root.Elements.Clear();
        Hooking.OnLevelLoading = Hooking.OnLevelLoaded = null;
        Hooking.OnLevelUnloaded = null;
        Player.RigManager = null;

        CameraData = new GameObject("Main Camera").AddComponent<UniversalAdditionalCameraData>();
        CameraData.gameObject.AddComponent<Camera>();
        // Its near side stands 1 m ahead of the head.
        Wall = Place("Wall", new(0f, 1.6f, 6f));
        Wall.AddComponent<Collider>().radius = 5f;
        Free = Body("Free", new(1f, 1.6f, 3f));
        Kinematic = Body("Kinematic", new(-1f, 1.6f, 3f));
        Kinematic.isKinematic = true;
        Far = Body("Far", new(0f, 1.6f, 20f));

        Rig = Place("Rig", Vector3.zero).AddComponent<RigManager>();
        OpenControllerRig controllers = Child("ControllerRig", Vector3.zero).AddComponent<OpenControllerRig>();
        GameObject head = Child("Head", new(0f, 1.6f, 0f));
        head.AddComponent<Collider>().radius = .25f;
        Head = controllers.m_head = head.transform;
        Controller = controllers.rightController = Child("RightController", new(.2f, 1.3f, .3f)).AddComponent<BaseController>();
        Hand = Child("RightHand", new(.2f, 1.3f, .3f)).AddComponent<Hand>();
        Rig.ControllerRig = controllers;
        Rig.physicsRig = Child("PhysicsRig", Vector3.zero).AddComponent<PhysicsRig>();
        Rig.physicsRig.rightHand = Hand;
    }

    internal Page Menu => Page.Root.Find<Page>("Black Hole");
    internal static GameObject? Hole => GameObject.Find("BlackHole");

    /// <summary>MelonLoader creates the mod that the assembly's MelonInfo attribute names.</summary>
    internal MelonInfoAttribute Start()
    {
        MelonInfoAttribute info = Assembly.Load(new AssemblyName("BlackHole")).GetCustomAttribute<MelonInfoAttribute>()!;
        Mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        Mod.OnInitializeMelon();
        return info;
    }

    internal void Load()
    {
        Player.RigManager = Rig;
        Hooking.OnLevelLoading?.Invoke(new LevelInfo());
        Hooking.OnLevelLoaded?.Invoke(new LevelInfo());
    }

    /// <summary>One frame of one fixed step: physics first, as in the engine, then the frame's update.</summary>
    internal void Frame(params KeyCode[] keys)
    {
        Time.time += Time.fixedDeltaTime;
        Time.unscaledTime += Time.fixedDeltaTime;
        Mod.OnFixedUpdate();
        Physics.Simulate(Time.fixedDeltaTime);
        Input.keysDown.UnionWith(keys);
        Mod.OnUpdate();
        Input.keysDown.Clear();
    }

    internal void AimAtHole() => Controller.transform.rotation = Quaternion.LookRotation(Hole!.transform.position - Controller.transform.position);

    private static GameObject Place(string name, Vector3 position)
    {
        GameObject item = new(name);
        item.transform.position = position;
        return item;
    }

    private static Rigidbody Body(string name, Vector3 position)
    {
        GameObject body = Place(name, position);
        body.AddComponent<Collider>();
        return body.AddComponent<Rigidbody>();
    }

    private GameObject Child(string name, Vector3 position)
    {
        GameObject child = Place(name, position);
        child.transform.parent = Rig.transform;
        return child;
    }
}
