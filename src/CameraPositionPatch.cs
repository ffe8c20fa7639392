/*
 * Wraps two GameCamera methods with Harmony prefix and postfix pairs, so that ZoomEngine and
 * CollisionAutoZoomEngine can act around the game's own computation. Each prefix stores a capture
 * in __state, and Harmony hands that value to the postfix of the same call.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DalsaLia;

[HarmonyPatch]
internal static class CameraPositionPatch
{
    private static MethodBase TargetMethod()
    {
        // The exact parameter list, including the two by-ref types, picks the GetCameraPosition
        // overload with this signature.
        return AccessTools.DeclaredMethod(typeof(GameCamera), "GetCameraPosition",
            new[] { typeof(float), typeof(Vector3).MakeByRefType(), typeof(Quaternion).MakeByRefType() });
    }

    [HarmonyPrefix]
    private static void Prefix(GameCamera __instance, float dt, out ZoomEngine.Capture __state)
    {
        __state = ZoomEngine.Begin(__instance, dt);
    }

    [HarmonyPostfix]
    private static void Postfix(GameCamera __instance, ZoomEngine.Capture __state)
    {
        ZoomEngine.End(__instance, __state);
    }
}

[HarmonyPatch(typeof(GameCamera), "CollideRay2")]
internal static class CollisionAutoZoomPatch
{
    [HarmonyPrefix]
    private static void Prefix(Vector3 offsetedEyePos, Vector3 end, out CollisionAutoZoomEngine.Capture __state)
    {
        __state = CollisionAutoZoomEngine.Begin(offsetedEyePos, end);
    }

    [HarmonyPostfix]
    private static void Postfix(GameCamera __instance, ref Vector3 end, CollisionAutoZoomEngine.Capture __state)
    {
        CollisionAutoZoomEngine.End(__instance, ref end, __state);
    }
}
