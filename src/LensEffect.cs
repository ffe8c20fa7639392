/*
 * Adds a per-camera image effect that is attached and initialised from the CameraEffects Awake
 * postfix. Init and the SetDof postfix feed Refresh, which chooses between the vanilla
 * DepthOfField and this lens blur and enables the component to match. When the lens blur is on,
 * OnRenderImage updates a persistent focus value with pass 0, builds a half-resolution blur with
 * passes 1 to 3, and composites with pass 4, pass 5 (barrel) or both. If the material never
 * loaded, frames are copied through unchanged.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DalsaLia;

/// <summary>
/// Depth-of-field and wide-lens effect rendered with a shader loaded from an embedded asset
/// bundle. The focus distance is tracked in a pair of 1x1 textures that are swapped each frame,
/// the blur is built at half resolution, and the result is composited with an optional barrel
/// distortion.
/// </summary>
internal sealed class LensEffect : MonoBehaviour
{
    // Shader bundle embedded in the assembly; without it the game's own depth of field is used.
    private const string BundleResource = "welreno.bundle";
    /// <summary>
    /// Caps the blur radius. At 1080 rows, 1080*0.05=54, min(26,54)=26, and half of that gives a
    /// radius of 13. At 360 rows, min(26,18)=18, giving 9.
    /// </summary>
    private const float MaxBlurPixels = 26f;
    /// <summary>
    /// Added to the camera-to-player distance to get the exclusion depth, and subtracted from it to
    /// get the near limit.
    /// </summary>
    private const float PlayerRadius = 0.49f;

    /// <summary>
    /// Property IDs are looked up once here, so the per-frame SetFloat calls avoid string lookups.
    /// </summary>
    private static readonly int FocusId = Shader.PropertyToID("_WireFocus");
    private static readonly int BlurId = Shader.PropertyToID("_WireBlur");
    private static readonly int ExcludeId = Shader.PropertyToID("_WireExclude");
    private static readonly int KInId = Shader.PropertyToID("_WireKIn");
    private static readonly int KOutId = Shader.PropertyToID("_WireKOut");
    private static readonly int NearLimitId = Shader.PropertyToID("_WireNearLimit");
    private static readonly int NearOnId = Shader.PropertyToID("_WireNearOn");
    private static readonly int FarCapId = Shader.PropertyToID("_WireFarCap");
    private static readonly int CocScaleId = Shader.PropertyToID("_WireCocScale");
    private static readonly int MaxRadiusId = Shader.PropertyToID("_WireMaxRadius");
    private static readonly int BarrelId = Shader.PropertyToID("_WireBarrel");

    private static Material _material;
    /// <summary>
    /// Set before the first load attempt, so a missing or failed bundle is not retried. Ready then
    /// stays false for the rest of the session.
    /// </summary>
    private static bool _loadTried;

    internal static LensEffect Instance;
    internal static bool Ready => LoadMaterial() != null;

    private Camera _camera;
    private CameraEffects _effects;
    private DepthOfField _vanillaDof;
    private bool _vanillaWanted;
    private bool _dofOn;
    /// <summary>
    /// Two 1x1 focus textures used in ping-pong: one is read as the previous focus while the other
    /// is written.
    /// </summary>
    private RenderTexture _focusA;
    private RenderTexture _focusB;
    /// <summary>
    /// A negative value means the next rendered frame counts as the first and snaps focus instead
    /// of easing.
    /// </summary>
    private float _lastTime = -1f;

    private static Material LoadMaterial()
    {
        if (_loadTried)
            return _material;
        _loadTried = true;
        using (var stream = typeof(LensEffect).Assembly.GetManifestResourceStream(BundleResource))
        {
            if (stream == null)
            {
                Plugin.Log.LogWarning("Lens shader bundle missing, using Valheim's depth of field.");
                return null;
            }
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bundle = AssetBundle.LoadFromMemory(buffer.ToArray());
            var shader = bundle != null ? bundle.LoadAsset<Shader>("Assets/Shaders/WireLens.shader") : null;
            // Also rejects a shader that loaded but cannot run on the current GPU.
            if (shader == null || !shader.isSupported)
            {
                Plugin.Log.LogWarning("Lens shader failed to load, using Valheim's depth of field.");
                return null;
            }
            _material = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }
        return _material;
    }

    internal void Init(CameraEffects effects, DepthOfField vanillaDof)
    {
        _effects = effects;
        _vanillaDof = vanillaDof;
        // Before SetDof reports anything, the vanilla component's current enabled state stands in
        // for the game's wish.
        _vanillaWanted = vanillaDof != null && vanillaDof.enabled;
        Refresh();
    }

    /// <summary>Records whether the game wants its depth of field on, as reported by SetDof.</summary>
    internal void SetVanillaWanted(bool wanted)
    {
        _vanillaWanted = wanted;
        Refresh();
    }

    internal void Refresh()
    {
        var ready = Ready;
        _dofOn = ready && _vanillaWanted && ModConfig.DofEnabled.Value
                 && ModConfig.DofQuality.Value == ModConfig.DofMode.LensBlur;
        if (_vanillaDof != null)
            _vanillaDof.enabled = _vanillaWanted && !_dofOn;
        // Forces the next frame to snap to the current focus with blend factors of 1.
        _lastTime = -1f;
        // The component also stays enabled for the wide-lens pass when the shader is ready.
        enabled = _dofOn || (ready && WideLens.On);
    }

    private void Awake()
    {
        Instance = this;
        _camera = GetComponent<Camera>();
    }

    // Request the depth texture whenever the effect is enabled.
    private void OnEnable()
    {
        // The camera must produce a depth texture for the shader passes to sample.
        if (_camera != null)
            _camera.depthTextureMode |= DepthTextureMode.Depth;
    }
    private void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer instance set in Awake is not
        // lost.
        if (Instance == this)
            Instance = null;
        Release(ref _focusA);
        Release(ref _focusB);
    }

    private static void Release(ref RenderTexture rt)
    {
        if (rt == null)
            return;
        rt.Release();
        Destroy(rt);
        rt = null;
    }

    private static RenderTexture Focus(ref RenderTexture rt)
    {
        // Recreates the texture when it is missing or when its GPU contents were lost. The result
        // is always a created 1x1 RGFloat target.
        if (rt == null || !rt.IsCreated())
        {
            Release(ref rt);
            rt = new RenderTexture(1, 1, 0, RenderTextureFormat.RGFloat)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            rt.Create();
        }
        return rt;
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        var m = _material;
        if (m == null)
        {
            Graphics.Blit(src, dst);
            return;
        }

        RenderTexture blur = null;
        if (_dofOn)
        {
            float now = Time.unscaledTime;
            // Treats a gap of more than 0.5 s since the last frame like the first frame, so focus
            // jumps instead of easing across the pause.
            var first = _lastTime < 0f || now - _lastTime > 0.5f;
            var dt = now - _lastTime;
            _lastTime = now;

            m.SetFloat(KInId, first ? 1f : Blend(dt, ModConfig.DofBlurInTime.Value));
            m.SetFloat(KOutId, first ? 1f : Blend(dt, ModConfig.DofClearTime.Value));

            var exclude = 0f;
            var nearLimit = 0f;
            var farCap = 1e6f;
            var player = Player.m_localPlayer;
            if (player != null)
            {
                // Example: with d=4, exclude=4.49 and nearLimit=1/3.51≈0.285. If d-0.49 is 0.05 or
                // less, nearLimit stays 0.
                var d = Vector3.Distance(transform.position, player.GetCenterPoint());
                exclude = d + PlayerRadius;
                if (d - PlayerRadius > 0.05f)
                    nearLimit = 1f / (d - PlayerRadius);
                if (player.GetControlledShip() != null)
                    farCap = 1f / Mathf.Max(_effects.m_dofMinDistanceShip, 1f);
            }

            // Scaled to the render height so the blur is resolution independent.
            var half = src.height * 0.5f;
            var tanHalfFov = Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            m.SetFloat(ExcludeId, exclude);
            m.SetFloat(NearLimitId, nearLimit);
            m.SetFloat(NearOnId, ModConfig.DofNearBlur.Value ? 1f : 0f);
            m.SetFloat(FarCapId, farCap);
            // Circle-of-confusion scale. Aperture 10 at a 60° FOV and 1080 rows gives
            // 0.01/(2*0.577)*540≈4.68.
            m.SetFloat(CocScaleId, ModConfig.DofAperture.Value * 0.001f / (2f * tanHalfFov) * half);
            m.SetFloat(MaxRadiusId, Mathf.Min(MaxBlurPixels, src.height * 0.05f) * 0.5f);

            var f0 = Focus(ref _focusA);
            var f1 = Focus(ref _focusB);
            // Pass 0 writes the new focus from the previous one, then the handles swap so the next
            // frame reads this result. f1 is the texture bound for later passes.
            Graphics.Blit(f0, f1, m, 0);
            _focusA = f1;
            _focusB = f0;
            m.SetTexture(FocusId, f1);

            // Half resolution, clamped to at least one pixel on each axis.
            var bw = Mathf.Max(1, src.width / 2);
            var bh = Mathf.Max(1, src.height / 2);
            var b0 = RenderTexture.GetTemporary(bw, bh, 0, RenderTextureFormat.ARGBHalf);
            var b1 = RenderTexture.GetTemporary(bw, bh, 0, RenderTextureFormat.ARGBHalf);
            blur = RenderTexture.GetTemporary(bw, bh, 0, RenderTextureFormat.ARGBHalf);
            // The intermediate targets b0 and b1 are freed right away, but blur stays allocated
            // until the composite pass has read it.
            Graphics.Blit(src, b0, m, 1);
            Graphics.Blit(b0, b1, m, 2);
            Graphics.Blit(b1, blur, m, 3);
            RenderTexture.ReleaseTemporary(b0);
            RenderTexture.ReleaseTemporary(b1);
            m.SetTexture(BlurId, blur);
        }

        var wide = WideLens.On;
        m.SetFloat(BarrelId, ModConfig.WideLensBarrel.Value);
        // With both effects on, the depth-of-field composite goes into a full-size temporary, and
        // the barrel pass then writes that to dst.
        if (_dofOn && wide)
        {
            var mid = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
            Graphics.Blit(src, mid, m, 4);
            Graphics.Blit(mid, dst, m, 5);
            RenderTexture.ReleaseTemporary(mid);
        }
        else if (_dofOn)
            Graphics.Blit(src, dst, m, 4);
        else
            Graphics.Blit(src, dst, m, 5);

        // Released only after compositing, because pass 4 samples the blur texture.
        if (blur != null)
            RenderTexture.ReleaseTemporary(blur);
    }

    private static float Blend(float dt, float settle)
    {
        // Exponential approach that covers about 95% of the gap (1-e^-3) after settle seconds.
        // dt=1/60 with settle=0.5 gives 1-e^-0.1≈0.095.
        return 1f - Mathf.Exp(-3f * dt / Mathf.Max(settle, 0.01f));
    }
}

[HarmonyPatch(typeof(CameraEffects), "Awake")]
internal static class CameraEffectsAwakePatch
{
    private static readonly AccessTools.FieldRef<CameraEffects, DepthOfField> DofRef =
        AccessTools.FieldRefAccess<CameraEffects, DepthOfField>("m_dof");

    [HarmonyPostfix]
    private static void Postfix(CameraEffects __instance)
    {
        // Only objects that carry a camera get the effect.
        if (__instance.GetComponent<Camera>() == null)
            return;
        // Reuses an existing component, so a repeated Awake re-initialises it instead of adding a
        // second one.
        var effect = __instance.gameObject.GetComponent<LensEffect>();
        if (effect == null)
            effect = __instance.gameObject.AddComponent<LensEffect>();
        effect.Init(__instance, DofRef(__instance));
    }
}

[HarmonyPatch(typeof(CameraEffects), "SetDof")]
internal static class CameraEffectsSetDofPatch
{
    [HarmonyPostfix]
    private static void Postfix(CameraEffects __instance, bool enabled)
    {
        var effect = __instance.GetComponent<LensEffect>();
        if (effect != null)
            effect.SetVanillaWanted(enabled || __instance.m_forceDof);
    }
}
