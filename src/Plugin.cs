using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace DalsaLia;

/// <summary>
/// The start: BepInEx adds this component, and its Awake binds the settings and applies every
/// Harmony patch of the assembly.
/// </summary>
[BepInPlugin(Guid, "DalsaLia", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Guid = "dalsalia.camera";

    internal static ManualLogSource Log;

    private void Awake()
    {
        Log = Logger;
        ModConfig.Bind(Config);
        // A changed switch starts the engine over, so nothing glides from a stale distance.
        ModConfig.SmoothZoomEnabled.SettingChanged += (_, _) => ZoomEngine.Reset();
        ModConfig.CollisionAutoZoomEnabled.SettingChanged += (_, _) => CollisionAutoZoomEngine.Reset();
        // The running lens effect takes a changed setting at once.
        EventHandler refreshLens = (_, _) => LensEffect.Instance?.Refresh();
        ModConfig.DofEnabled.SettingChanged += refreshLens;
        ModConfig.DofQuality.SettingChanged += refreshLens;
        ModConfig.WideLensEnabled.SettingChanged += refreshLens;
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo("Loaded.");
    }
}
