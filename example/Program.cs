/*
 * Runs the plug-in outside the game in four scripted scenes at a fixed 30 frames a second,
 * printing one line per frame. Each scene calls Host.Build and then, at set frame numbers, changes
 * the test world or the settings before calling Host.Frame. The changes are the zoom request, the
 * spheres in Physics.Spheres, DofQuality and WideLensEnabled.
 */
using System;
using System.Linq;
using DalsaLia;
using HarmonyLib;
using UnityEngine;

const float dt = 1f / 30f;
Host.Start();
void PrintDistance(int i) =>
    Console.WriteLine($"frame {i,2}: requested {Host.Game.m_distance:F2} m, camera at {Host.Distance:F3} m");
// Lists every method that Harmony reports as patched once Host.Start has run.
Console.WriteLine("Patched: " + string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}")));

Console.WriteLine("\nSmooth zoom: the player scrolls from 4 m to 10 m.");
Host.Build();
for (var i = 0; i < 14; i++)
{
    // Frames 0 and 1 ask for 4 m and every later frame asks for 10 m, so the printed camera
    // distance shows how the camera follows the jump.
    Host.Game.m_distance = i < 2 ? 4f : 10f;
    Host.Frame(dt);
    PrintDistance(i);
}

Console.WriteLine("\nCollision auto-zoom: a rock stands 1.5 m behind the player for 3 frames.");
Host.Build();
// The centre is 2 m back along z with radius 0.5, so the surface nearest the origin is 1.5 m away;
// the stub's Raycast can hit only these spheres.
Physics.Spheres.Add((new Vector3(0f, 0f, -2f), 0.5f));
for (var i = 0; i < 14; i++)
{
    if (i == 3)
        Physics.Spheres.Clear();
    Host.Frame(dt);
    PrintDistance(i);
}

Console.WriteLine("\nDepth-of-field focus (game's depth of field): a wall 9 m ahead comes and goes.");
ModConfig.DofQuality.Value = ModConfig.DofMode.Game;
Host.Build();
for (var i = 0; i < 14; i++)
{
    if (i == 2)
        Physics.Spheres.Add((new Vector3(0f, 0f, 6f), 1f));
    if (i == 8)
        Physics.Spheres.Clear();
    Host.Frame(dt);
    // Once the wall is gone, the printed target is the game's m_dofMaxDistance instead of the
    // wall's distance.
    var target = Physics.Spheres.Count > 0 ? "9" : $"{Host.Effects.m_dofMaxDistance:F0}";
    Console.WriteLine($"frame {i,2}: focus target {target} m, focal length {Host.Dof.focalLength:F2} m");
}

Console.WriteLine("\nLens blur, then the game's depth of field, then the wide lens alone.");
ModConfig.DofQuality.Value = ModConfig.DofMode.LensBlur;
Host.Build();
for (var i = 0; i < 6; i++)
{
    if (i == 3)
        ModConfig.DofQuality.Value = ModConfig.DofMode.Game;
    if (i == 4)
        ModConfig.WideLensEnabled.Value = true;
    Host.Frame(dt);
    var blits = Graphics.Blits;
    // The blend values come from the material of the first recorded blit, and they are printed
    // only when some blit used pass 0.
    var blend = blits.Any(b => b.pass == 0)
        ? $", blend in {blits[0].material.GetFloat(Shader.PropertyToID("_WireKIn")):F3} out {blits[0].material.GetFloat(Shader.PropertyToID("_WireKOut")):F3}"
        : "";
    Console.WriteLine($"frame {i}: LensEffect {(Host.CameraObject.GetComponent<LensEffect>().enabled ? "on" : "off")}, " +
                      $"game DoF {(Host.Dof.enabled ? "on" : "off")}, passes [{string.Join(",", blits.Select(b => b.pass))}]{blend}");
}
