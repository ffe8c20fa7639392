using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace DalsaLia;

/// <summary>
/// Eases the camera's distance toward the point the game assigned it.
/// </summary>
internal static class ZoomEngine
{
    private static readonly AccessTools.FieldRef<GameCamera, float> Distance =
        AccessTools.FieldRefAccess<GameCamera, float>("m_distance");

    /// <summary>
    /// Keyed weakly by camera, so a collected camera drops its state. Reset swaps in an empty
    /// table, and every camera then starts again from its real distance.
    /// </summary>
    private static ConditionalWeakTable<GameCamera, State> States = new();

    private sealed class State
    {
        public bool Initialized;
        public float Visual;
    }

    internal struct Capture
    {
        public bool Active;
        public float Target;
    }

    /// <summary>
    /// Swaps in the eased distance while the game computes the camera position. The requested
    /// distance is committed back afterward so the stored value stays the game's own.
    /// </summary>
    internal static Capture Begin(GameCamera camera, float dt)
    {
        var capture = new Capture();
        if (camera == null || ModConfig.SmoothZoomEnabled == null || !ModConfig.SmoothZoomEnabled.Value)
            return capture;

        // Intro runs its own zoom and must receive its position untouched
        if (Player.m_localPlayer == null || Player.m_localPlayer.InIntro())
            return capture;

        var real = Distance(camera);
        var state = States.GetOrCreateValue(camera);
        // On the first call for a camera, the eased value starts at the real distance so the view
        // does not jump from zero.
        if (!state.Initialized)
        {
            state.Initialized = true;
            state.Visual = real;
        }
        state.Visual = EaseToward(state.Visual, real, dt, ModConfig.ZoomResponse.Value);

        capture.Active = true;
        capture.Target = real;
        // The game computes the position from the eased distance. End must put capture.Target
        // back, or the easing would feed on its own output.
        Distance(camera) = state.Visual;
        return capture;
    }

    internal static void End(GameCamera camera, Capture capture)
    {
        if (capture.Active && camera != null)
            Distance(camera) = capture.Target;
    }

    /// <summary>
    /// Moves the current value toward the target by a sine-shaped fraction of the remaining
    /// difference, scaled by frame time and response. Snaps to the target within 2mm.
    /// </summary>
    internal static float EaseToward(float current, float target, float dt, float response)
    {
        // Example: dt 0.016 and response 10 give 0.16, and sin(0.16·π/2) ≈ 0.25 of the gap. When
        // dt·response reaches 1 or more the step lands on the target. Response is floored at 0.01.
        var progress = Mathf.Sin(Mathf.Clamp01(Mathf.Max(0f, dt) * Mathf.Max(0.01f, response)) * Mathf.PI * 0.5f);
        var next = Mathf.Lerp(current, target, progress);
        if (Mathf.Abs(next - target) < 0.002f)
            next = target;
        return next;
    }

    internal static void Reset()
    {
        States = new();
    }
}
