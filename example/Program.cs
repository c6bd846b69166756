// Runs the mod as the game would, on the stand-ins in stubs/, and prints what a user would check.
using BlackHole.Example;
using BoneLib;
using BoneLib.BoneMenu;
using UnityEngine;

Host host = new();
var info = host.Start();
Console.WriteLine($"Started {info.Name} {info.Version} by {info.Author}");

Console.WriteLine("F8 before the level is loaded:");
// Pressed with no level loaded, F8 spawns nothing; the mod only logs a request to load a level
// first, so the hole is read only after the second press.
host.Frame(KeyCode.F8);
host.Load();
host.Frame(KeyCode.F8);
GameObject hole = Host.Hole!;
Console.WriteLine($"Spawned at {hole.transform.position}, {Vector3.Distance(host.Head.position, hole.transform.position):F3} m from the head, cube side {hole.transform.localScale.x:F3} m");
PrintCamera();

Rigidbody[] bodies = [host.Free, host.Kinematic, host.Far];
// Distances are taken now because Distance reads the live positions each time it is called, and
// the loop below moves the bodies.
float[] before = bodies.Select(Distance).ToArray();
// Fifty frames, which the printout calls a second: 50 times the stubs' fixed step of 0.02 s.
for (int frame = 0; frame < 50; frame++) host.Frame();
for (int i = 0; i < bodies.Length; i++)
    Console.WriteLine($"{bodies[i].gameObject.name} body: {before[i]:F3} m from the hole, {Distance(bodies[i]):F3} m after a second of pull");

host.AimAtHole();
host.Controller.trigger = 1f;
host.Frame();
host.Controller.transform.position += new Vector3(.5f, .2f, 0f);
host.Frame();
host.Controller.trigger = 0f;
host.Frame();
Console.WriteLine($"Dragged with the controller moved by (0.5, 0.2, 0) to {hole.transform.position}, cube side {hole.transform.localScale.x:F3} m");

// Page values reach the hole only on the next frame, so a frame runs before the cube side is read.
host.Menu.Find<ValueElement<float>>("Diameter").Value = .48f;
host.Frame();
Console.WriteLine($"Diameter 0.48 on the page: cube side {hole.transform.localScale.x:F3} m");
host.Menu.Find<FunctionElement>("Remove").Press();
// Tests through the implicit bool of UnityEngine.Object, which is false for null and for a
// destroyed object alike.
Console.WriteLine($"Remove on the page: the hole {(Host.Hole ? "is still there" : "is gone")}");
PrintCamera();

Hooking.OnLevelUnloaded?.Invoke();
host.Mod.OnDeinitializeMelon();
Console.WriteLine("Level unloaded and the mod deinitialized");

float Distance(Rigidbody body) => Vector3.Distance(body.worldCenterOfMass, hole.transform.position);
void PrintCamera() =>
    Console.WriteLine($"Camera options: colour {host.CameraData.requiresColorOption}, depth {host.CameraData.requiresDepthOption}");
