using BoneLib.BoneMenu;
using UnityEngine;

namespace BlackHole;

/// <summary>
/// The BoneMenu page "Black Hole". Each element's callback stores its value, which Mod reads on its next
/// frame or physics step. Nothing is saved between sessions.
/// </summary>
internal sealed class Settings
{
    internal Settings(Action spawn, Action remove)
    {
        Page page = Page.Root.CreatePage("Black Hole", Color.white);
        page.CreateFunction("Spawn", Color.white, spawn);
        page.CreateFunction("Remove", Color.white, remove);
        // The diameter's bounds are those that Dimensions.ClampDiameter allows.
        page.CreateFloat("Diameter", Color.white, Diameter, .02f, .1f, 10f, value => Diameter = value);
        page.CreateFloat("Strength", Color.white, Strength, .1f, 0f, 10f, value => Strength = value);
        page.CreateFloat("Range", Color.white, Range, 1f, 1f, 50f, value => Range = value);
        page.CreateFloat("Brightness", Color.white, Brightness, .1f, 0f, 5f, value => Brightness = value);
        page.CreateInt("Steps", Color.white, Steps, 8, 16, 256, value => Steps = value);
        page.CreateBool("Distortion", Color.white, Distortion, value => Distortion = value);
        page.CreateBool("Pull", Color.white, Pull, value => Pull = value);
        page.CreateBool("Pointer Drag", Color.white, PointerDrag, value => PointerDrag = value);
    }

    internal float Diameter { get; private set; } = Dimensions.DefaultDiameter;
    internal float Strength { get; private set; } = 1f;
    internal float Range { get; private set; } = 10f;
    internal float Brightness { get; private set; } = 1f;
    internal int Steps { get; private set; } = 64;
    internal bool Distortion { get; private set; } = true;
    internal bool Pull { get; private set; } = true;
    internal bool PointerDrag { get; private set; } = true;
    /// <summary>The size factor that Gravity.ScaledAcceleration and Gravity.Damping are written for, 1 at the default diameter.</summary>
    internal float GravityScale => Dimensions.Scale(Diameter);
    /// <summary>Where the scaled pull ends.</summary>
    internal float PullRange => Range * GravityScale;
}
