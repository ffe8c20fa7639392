using System;
using System.Linq;
using DalsaLia;
using HarmonyLib;
using UnityEngine;

const float dt = 1f / 30f;
Host.Start();
Console.WriteLine("Patched: " + string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}")));

Console.WriteLine("\nSmooth zoom: the player scrolls from 4 m to 10 m.");
Host.Build();
for (var i = 0; i < 14; i++)
{
    Host.Game.m_distance = i < 2 ? 4f : 10f;
    Host.Frame(dt);
    Console.WriteLine($"frame {i,2}: requested {Host.Game.m_distance:F2} m, camera at {Host.Distance:F3} m");
}
