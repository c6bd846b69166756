/*
 * Drives the whole mod through Host as the game would and checks what a player would see, one
 * behaviour per test. xUnit builds a new JobTests for each test, so every test gets its own
 * started host and its own log. Console output is redirected into that log before Start, and the
 * tests search it for the mod's messages. Most tests call Load and then press F8, because the mod
 * spawns nothing until a level has loaded.
 */
using BlackHole;
using BlackHole.Example;
using BoneLib;
using BoneLib.BoneMenu;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests;

/// <summary>One test a job, through the mod as the host starts and drives it.</summary>
public sealed class JobTests
{
    private readonly StringWriter log = new();
    private readonly Host host = new();

    public JobTests()
    {
        // Redirected before Start, so the mod's messages from startup on land in log for the
        // assertions to search.
        Console.SetOut(log);
        host.Start();
    }

    /// <summary>
    /// Valid only while a hole exists; with none, reading transform throws NullReferenceException.
    /// </summary>
    private static Vector3 HolePosition => Host.Hole!.transform.position;

    [Fact]
    public void SpawnsAheadOfTheHeadOrShortOfAWallAndOnlyWithARig()
    {
        host.Frame(KeyCode.F8);
        Assert.Contains("Load a level before spawning the black hole.", log.ToString());
        Assert.Null(Host.Hole);

        host.Load();
        host.Frame(KeyCode.F8);
        // With the host's wall in the way the hole stops short of it, 0.705 m from the head; once
        // the wall is gone it sits at the full 2.5 m.
        Assert.Equal(.705f, Vector3.Distance(host.Head.position, HolePosition), 3);
        // Destroy takes effect at once in the stubs, so the very next F8 no longer finds the wall.
        UnityEngine.Object.Destroy(host.Wall);
        host.Frame(KeyCode.F8);
        Assert.Equal(2.5f, Vector3.Distance(host.Head.position, HolePosition), 3);
    }

    [Fact]
    public void F9RemovesHolePointerAndMaterialAndRestoresTheCamera()
    {
        host.Load();
        host.Frame(KeyCode.F8);
        Material material = Host.Hole!.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(CameraOverrideOption.On, host.CameraData.requiresColorOption);

        host.Frame(KeyCode.F9);
        Assert.Null(Host.Hole);
        Assert.Null(GameObject.Find("BlackHolePointer"));
        // The cast goes through the implicit bool, so false here means the material was destroyed,
        // not merely dropped by the renderer.
        Assert.False((bool)material);
        Assert.Equal(CameraOverrideOption.UsePipelineSettings, host.CameraData.requiresColorOption);
        Assert.Equal(CameraOverrideOption.UsePipelineSettings, host.CameraData.requiresDepthOption);
    }

    [Fact]
    public void PullsFreeBodiesInRangeOncePerStepUntilPullIsOff()
    {
        host.Load();
        host.Frame(KeyCode.F8);
        // A second collider on the free body, in range as well.
        GameObject part = new("Part");
        part.transform.parent = host.Free.transform;
        part.transform.position = host.Free.transform.position;
        part.AddComponent<Collider>();
        // Measured before the frame, because the frame moves the body toward the hole.
        float distance = Vector3.Distance(HolePosition, host.Free.worldCenterOfMass);

        host.Frame();
        Vector3 velocity = host.Free.velocity;
        // One frame adds exactly one step of acceleration, acceleration times fixedDeltaTime, so
        // the second collider on the same body did not earn it a second pull.
        Assert.Equal(Gravity.ScaledAcceleration(distance, 10f, 1f, 1f) * Time.fixedDeltaTime, velocity.magnitude, 6);
        Assert.True(Vector3.Distance(HolePosition, host.Free.worldCenterOfMass) < distance);
        Assert.Equal(Vector3.zero, host.Kinematic.velocity);
        Assert.Equal(Vector3.zero, host.Far.velocity);

        host.Menu.Find<ValueElement<bool>>("Pull").Value = false;
        host.Frame();
        // With Pull off, a frame leaves the velocity exactly as it was: no force at all is added.
        Assert.Equal(velocity, host.Free.velocity);
    }

    [Fact]
    public void PageSettingsReachTheNextFrame()
    {
        host.Load();
        Page menu = host.Menu;
        // No frame has run since Spawn, so the single frame below must pick up all four settings
        // together.
        menu.Find<FunctionElement>("Spawn").Press();
        menu.Find<ValueElement<float>>("Diameter").Value = .48f;
        menu.Find<ValueElement<float>>("Brightness").Value = 2f;
        menu.Find<ValueElement<int>>("Steps").Value = 128;
        menu.Find<ValueElement<bool>>("Distortion").Value = false;

        host.Frame();
        Material material = Host.Hole!.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(Dimensions.Volume(.48f), Host.Hole.transform.localScale.x);
        Vector4 centerRadius = material.GetVector("_CenterRadius");
        // Only z and w are compared: z follows the hole's position, and w must equal the horizon
        // for the new diameter.
        Assert.Equal((HolePosition.z, Dimensions.Horizon(.48f)), (centerRadius.z, centerRadius.w));
        Assert.Equal(2f, material.GetFloat("_Exposure"));
        Assert.Equal(128f, material.GetFloat("_Steps"));
        Assert.Equal(0f, material.GetFloat("_Distortion"));
        Assert.Equal(1f, material.GetFloat("_SceneTextures"));
    }

    [Fact]
    public void TriggerOnTheHoleDragsItUntilTheHandHoldsSomething()
    {
        host.Load();
        host.Frame(KeyCode.F8);
        Vector3 start = HolePosition;
        host.AimAtHole();
        host.Controller.trigger = 1f;
        host.Frame();
        host.Controller.transform.position += Vector3.right;
        host.Frame();
        // The hole moves by the same offset as the controller, to within 1e-4.
        Assert.True(Vector3.Distance(start + Vector3.right, HolePosition) < 1e-4f);

        // Once the hand holds an object the drag stops, so the second move leaves the hole where
        // the first one put it.
        host.Hand.m_CurrentAttachedGO = new GameObject("Held");
        host.Controller.transform.position += Vector3.right;
        host.Frame();
        Assert.True(Vector3.Distance(start + Vector3.right, HolePosition) < 1e-4f);
    }

    [Fact]
    public void LoadingRemovesTheHoleAndBlocksF8UntilLoaded()
    {
        host.Load();
        host.Frame(KeyCode.F8);
        // Raised directly, as the game would on a new load: the hole goes at once, and F8 stays
        // blocked until OnLevelLoaded is raised.
        Hooking.OnLevelLoading!(new LevelInfo());
        Assert.Null(Host.Hole);
        host.Frame(KeyCode.F8);
        Assert.Null(Host.Hole);

        Hooking.OnLevelLoaded!(new LevelInfo());
        host.Frame(KeyCode.F8);
        Assert.NotNull(Host.Hole);
    }

    [Fact]
    public void DeinitializeRemovesTheHoleAndUnhooksTheLevelEvents()
    {
        host.Load();
        host.Frame(KeyCode.F8);
        host.Mod.OnDeinitializeMelon();
        Assert.Null(Host.Hole);
        Assert.Null(Hooking.OnLevelLoading);
        Assert.Null(Hooking.OnLevelLoaded);
        Assert.Null(Hooking.OnLevelUnloaded);
    }
}
