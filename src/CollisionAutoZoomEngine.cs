using System.Runtime.CompilerServices;
using UnityEngine;

namespace DalsaLia;

/// <summary>
/// Limits camera distance around the game's collision result without trying to replace Valheim's collision ray.
/// It only gets closer than the requested distance when something is in the way; otherwise the vanilla request remains untouched.
/// </summary>
internal static class CollisionAutoZoomEngine
{
    internal struct Capture
    {
        public Vector3 OffsetEye;
        public Vector3 RequestedEnd;
    }

    /// <summary>
    /// A hit must be 1.5 cm short of the request to count, so tiny differences in the game's result
    /// do not toggle the limiter.
    /// </summary>
    private const float CollisionEpsilon = 0.015f;

    private static ConditionalWeakTable<GameCamera, State> States = new();

    internal static Capture Begin(Vector3 offsetEye, Vector3 requestedEnd)
    {
        return new Capture
        {
            OffsetEye = offsetEye,
            RequestedEnd = requestedEnd,
        };
    }

    internal static void End(GameCamera camera, ref Vector3 end, Capture capture)
    {
        if (camera == null || ModConfig.CollisionAutoZoomEnabled == null || !ModConfig.CollisionAutoZoomEnabled.Value)
            return;

        var requestedRay = capture.RequestedEnd - capture.OffsetEye;
        var requestedDistance = requestedRay.magnitude;
        // A near-zero request is left alone; the division on the final line would otherwise blow
        // up.
        if (requestedDistance <= 0.001f)
            return;

        // Clamped so the limit never reaches past the requested distance.
        var safeDistance = Mathf.Clamp(Vector3.Distance(capture.OffsetEye, end), 0f, requestedDistance);
        var collisionDetected = safeDistance < requestedDistance - CollisionEpsilon;
        var state = States.GetOrCreateValue(camera);

        // A gap of more than two frames since the last call counts as a camera reset.
        if (Time.frameCount - state.LastFrame > 2)
        {
            state.Active = false;
            state.VisualDistance = safeDistance;
        }
        state.LastFrame = Time.frameCount;

        if (!state.Active)
        {
            if (!collisionDetected)
                return;

            // Take over only once the game's collision result is closer than the request,
            // starting at that hit distance.
            state.Active = true;
            state.VisualDistance = safeDistance;
            return;
        }

        // Closing in is immediate so the camera never sits behind an obstacle; only moving back
        // out is eased.
        if (safeDistance < state.VisualDistance)
        {
            state.VisualDistance = safeDistance;
        }
        else
        {
            state.VisualDistance = ZoomEngine.EaseToward(
                state.VisualDistance,
                safeDistance,
                Time.unscaledDeltaTime,
                ModConfig.CollisionAutoZoomResponse.Value);
        }

        // Hand control back once nothing blocks and the eased distance has reached the request.
        if (!collisionDetected && Mathf.Abs(state.VisualDistance - requestedDistance) < 0.002f)
        {
            state.VisualDistance = requestedDistance;
            state.Active = false;
            return;
        }

        // Min keeps the camera from passing the game's hit point even while easing outward.
        end = capture.OffsetEye + requestedRay / requestedDistance * Mathf.Min(state.VisualDistance, safeDistance);
    }

    internal static void Reset()
    {
        States = new();
    }

    private sealed class State
    {
        public bool Active;
        public float VisualDistance;
        /// <summary>
        /// Starts far in the past so the first call always takes the reset branch.
        /// </summary>
        public int LastFrame = -1000;
    }
}
