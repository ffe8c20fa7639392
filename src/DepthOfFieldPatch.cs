using HarmonyLib;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DalsaLia;

/// <summary>
/// Replaces the game's depth-of-field focus update: the focal target is found the same way,
/// but the focal length moves toward it with separate configurable times for blurring in and
/// clearing, interpolated in log space.
/// </summary>
[HarmonyPatch(typeof(CameraEffects), "UpdateDOF")]
internal static class DepthOfFieldPatch
{
    private static readonly AccessTools.FieldRef<CameraEffects, DepthOfField> DofRef =
        AccessTools.FieldRefAccess<CameraEffects, DepthOfField>("m_dof");

    /// <summary>
    /// Static, so all CameraEffects instances share one timer. -1 means the next update jumps
    /// straight to the target.
    /// </summary>
    private static float _lastTime = -1f;

    [HarmonyPrefix]
    private static bool Prefix(CameraEffects __instance)
    {
        if (!ModConfig.DofEnabled.Value)
        {
            _lastTime = -1f;
            // Returning true lets the game's own UpdateDOF run.
            return true;
        }
        var dof = DofRef(__instance);
        if (dof == null || !dof.enabled || !__instance.m_dofAutoFocus)
        {
            _lastTime = -1f;
            // Returning false skips the game's update entirely, leaving focal length as it is.
            return false;
        }

        // TargetDOF, recomputed as of this frame: the target is wherever the camera points now.
        var camera = __instance.transform;
        var focal = __instance.m_dofMaxDistance;
        if (Physics.Raycast(camera.position, camera.forward, out var hit, __instance.m_dofMaxDistance, __instance.m_dofRayMask))
            focal = hit.distance;
        var dofMin = __instance.m_dofMinDistance;
        var player = Player.m_localPlayer;
        if (player == null || player.GetControlledShip() != null)
            dofMin = Mathf.Max(dofMin, __instance.m_dofMinDistanceShip);
        // Floor of 0.1 keeps the logarithm below finite.
        var target = Mathf.Max(focal, dofMin, 0.1f);

        var now = Time.unscaledTime;
        var current = Mathf.Max(dof.focalLength, 0.1f);
        if (_lastTime < 0f || now - _lastTime > 0.5f)
        {
            // First frame or after a pause: jump straight to the target.
            _lastTime = now;
            dof.focalLength = target;
            return false;
        }
        var dt = now - _lastTime;
        _lastTime = now;
        // A target nearer than the current focus uses the blur-in time; a farther one uses the
        // clear time.
        var tau = target < current ? ModConfig.DofBlurInTime.Value : ModConfig.DofClearTime.Value;
        // Example: dt 0.016, tau 0.5 gives 1 − e^−0.096 ≈ 0.09. After tau seconds about 95% of the
        // gap is covered.
        var frac = 1f - Mathf.Exp(-3f * dt / Mathf.Max(tau, 0.01f));
        // In log space equal fractions cover equal ratios: halfway from 2 to 200 is 20, not 101.
        dof.focalLength = Mathf.Exp(Mathf.Lerp(Mathf.Log(current), Mathf.Log(target), frac));
        return false;
    }
}
