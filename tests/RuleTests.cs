/*
 * Checks the pure rules behind the mod on plain numbers, with no scene or host: how the pull falls
 * off and is capped, how damping fades, how the trigger detects a press, how a ray meets the hole
 * and where a dragged hole goes. The vectors here are System.Numerics types, not the engine's, so
 * each rule is tested apart from the stubs.
 */
using System.Numerics;
using BlackHole;
using Xunit;

namespace Tests;

public sealed class RuleTests
{
    [Fact]
    public void GravityFadesToZeroAtRangeAndIsCapped()
    {
        // Full strength until 1.5 before range, half way through the smoothstep, none at range.
        Assert.Equal(5f / (1f + 8.5f * 8.5f), Gravity.Acceleration(8.5f, 10f, 1f), 6);
        Assert.Equal(.5f * 5f / (1f + 9.25f * 9.25f), Gravity.Acceleration(9.25f, 10f, 1f), 6);
        Assert.Equal(0f, Gravity.Acceleration(10f, 10f, 1f));
        // At zero distance the results are capped, at 45 here and at 180 from ScaledAcceleration
        // with a scale of 10.
        Assert.Equal(45f, Gravity.Acceleration(0f, 10f, 10f));
        Assert.Equal(180f, Gravity.ScaledAcceleration(0f, 10f, 10f, 10f));
        // Scale stretches the curve: the same pull at twice the distance, doubled.
        Assert.Equal(2f * Gravity.Acceleration(1f, 10f, 1f), Gravity.ScaledAcceleration(2f, 10f, 1f, 2f), 6);
    }

    [Fact]
    public void GravityIsZeroForBadInput()
    {
        // NaN or negative distance, a zero or infinite range, a zero third argument, and a zero or
        // NaN scale all give zero rather than a non-finite pull.
        Assert.Equal(0f, Gravity.Acceleration(float.NaN, 10f, 1f));
        Assert.Equal(0f, Gravity.Acceleration(-1f, 10f, 1f));
        Assert.Equal(0f, Gravity.Acceleration(1f, 0f, 1f));
        Assert.Equal(0f, Gravity.Acceleration(1f, float.PositiveInfinity, 1f));
        Assert.Equal(0f, Gravity.Acceleration(1f, 10f, 0f));
        Assert.Equal(0f, Gravity.ScaledAcceleration(1f, 10f, 1f, 0f));
        Assert.Equal(0f, Gravity.ScaledAcceleration(1f, 10f, 1f, float.NaN));
    }

    [Fact]
    public void DampingFadesToZeroAtEightTenths()
    {
        // Five at zero, half of that at 0.4, and none from 0.8 on.
        Assert.Equal(5f, Gravity.Damping(0f));
        Assert.Equal(2.5f, Gravity.Damping(.4f), 5);
        Assert.Equal(0f, Gravity.Damping(.8f));
        Assert.Equal(0f, Gravity.Damping(3f));
    }

    [Fact]
    public void TriggerHasHysteresisAndStartsAsPressed()
    {
        DragState state = new();
        // Starting as pressed, a full pull does not count; only after a low reading (0.2 here)
        // does a rise to 0.75 count as a press, and 0.74 still falls short.
        Assert.False(state.UpdateTrigger(1f));
        Assert.False(state.UpdateTrigger(.5f));
        Assert.False(state.UpdateTrigger(.2f));
        Assert.False(state.UpdateTrigger(.74f));
        Assert.True(state.UpdateTrigger(.75f));
        // A press is reported once, on its rising edge; holding the trigger reports nothing more.
        Assert.False(state.UpdateTrigger(1f));
        Assert.False(state.UpdateTrigger(.5f));
        // Begin starts a drag, and the low reading after it ends the drag without reporting a
        // press.
        state.Begin(Vector3.Zero, Quaternion.Identity, Vector3.UnitZ, Vector3.UnitZ);
        Assert.False(state.UpdateTrigger(.1f));
        Assert.False(state.Active);
        // A reading that is not a number resets to pressed, so the trigger must be released again.
        Assert.False(state.UpdateTrigger(float.NaN));
        Assert.False(state.UpdateTrigger(1f));
    }

    [Fact]
    public void HitMissesBesideBehindAndBeyondReachAndStartsInside()
    {
        Vector3 center = new(0f, 0f, 5f);
        // The distance comes out in world units, 5 minus the radius 1 gives 4, even though the
        // direction has length 2.
        Assert.True(DragState.Hit(Vector3.Zero, new Vector3(0f, 0f, 2f), center, 1f, 50f, out float distance));
        Assert.Equal(4f, distance, 5);
        // Misses when the ray passes 2 to the side, starts past the sphere, has only 3.9 of reach
        // for a hit at 4, or has no direction.
        Assert.False(DragState.Hit(new Vector3(2f, 0f, 0f), Vector3.UnitZ, center, 1f, 50f, out _));
        Assert.False(DragState.Hit(new Vector3(0f, 0f, 7f), Vector3.UnitZ, center, 1f, 50f, out _));
        Assert.False(DragState.Hit(Vector3.Zero, Vector3.UnitZ, center, 1f, 3.9f, out _));
        Assert.False(DragState.Hit(Vector3.Zero, Vector3.Zero, center, 1f, 50f, out _));
        // A ray starting inside the sphere hits at distance 0, unlike the Physics stub, where such
        // a ray misses.
        Assert.True(DragState.Hit(new Vector3(0f, 0f, 5.5f), Vector3.UnitZ, center, 1f, 50f, out distance));
        Assert.Equal(0f, distance);
    }

    [Fact]
    public void DragKeepsThePoseWhenTheControllerTurns()
    {
        DragState state = new();
        // Turning 90 degrees about Y maps the offset (0, 0, 2) from the controller to (2, 0, 0),
        // so from (2, 1, 1) the hole lands at (4, 1, 1), and the anchor's offset (0, 0, 1.5) lands
        // it at (3.5, 1, 1).
        state.Begin(Vector3.One, Quaternion.Identity, new Vector3(1f, 1f, 3f), new Vector3(1f, 1f, 2.5f));
        Quaternion turn = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathF.PI / 2f);
        Vector3 origin = new(2f, 1f, 1f);
        Assert.True(Vector3.Distance(new Vector3(4f, 1f, 1f), state.Position(origin, turn)) < 1e-5f);
        Assert.True(Vector3.Distance(new Vector3(3.5f, 1f, 1f), state.Anchor(origin, turn)) < 1e-5f);
    }

    [Fact]
    public void DiameterIsClampedAndNonFiniteFallsBackToTheDefault()
    {
        // Diameters are held within 0.1 to 10, any non-finite value gives the default, and the
        // default diameter gives a scale of exactly 1.
        Assert.Equal(.1f, Dimensions.ClampDiameter(.01f));
        Assert.Equal(10f, Dimensions.ClampDiameter(100f));
        Assert.Equal(Dimensions.DefaultDiameter, Dimensions.ClampDiameter(float.NaN));
        Assert.Equal(Dimensions.DefaultDiameter, Dimensions.ClampDiameter(float.PositiveInfinity));
        Assert.Equal(1f, Dimensions.Scale(Dimensions.DefaultDiameter));
    }
}
