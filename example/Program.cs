using System;
using System.Linq;
using DalsaLia;
using HarmonyLib;
using UnityEngine;

const float dt = 1f / 30f;
Host.Start();
Console.WriteLine("Patched: " + string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}")));
