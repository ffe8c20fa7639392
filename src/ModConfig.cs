/*
 * Holds the plug-in's settings as static config entries, one per setting, which other code reads
 * through Value. Bind creates each entry from the config file with a section, a key and a default.
 * Bind has to run before any entry is used, because until then every field is null.
 */
using BepInEx.Configuration;

namespace DalsaLia;

/// <summary>
/// The plug-in's settings, bound to the BepInEx config file by Plugin.
/// </summary>
internal static class ModConfig
{
    /// <summary>
    /// Selects which depth of field renders; the default bound below is LensBlur.
    /// </summary>
    internal enum DofMode
    {
        /// <summary>The game's own depth of field.</summary>
        Game,
        /// <summary>The shader lens blur of LensEffect.</summary>
        LensBlur,
    }

    internal static ConfigEntry<bool> SmoothZoomEnabled;
    internal static ConfigEntry<float> ZoomResponse;
    internal static ConfigEntry<bool> CollisionAutoZoomEnabled;
    internal static ConfigEntry<float> CollisionAutoZoomResponse;
    internal static ConfigEntry<bool> DofEnabled;
    /// <summary>
    /// Focus timing depends on direction: moving nearer takes DofBlurInTime (0.5 s by default) and
    /// moving farther takes DofClearTime (1 s). By default, focusing nearer is therefore twice as
    /// fast as focusing farther.
    /// </summary>
    internal static ConfigEntry<float> DofBlurInTime;
    internal static ConfigEntry<float> DofClearTime;
    internal static ConfigEntry<DofMode> DofQuality;
    internal static ConfigEntry<bool> DofNearBlur;
    internal static ConfigEntry<float> DofAperture;
    internal static ConfigEntry<bool> WideLensEnabled;
    internal static ConfigEntry<float> WideLensBarrel;

    /// <summary>
    /// A section and key that were bound before hand back the same entry, so calling Bind a second
    /// time keeps values already changed instead of resetting them.
    /// </summary>
    internal static void Bind(ConfigFile config)
    {
        SmoothZoomEnabled = config.Bind("Zoom", "SmoothZoom", true, "Ease the camera toward the zoom distance instead of jumping.");
        ZoomResponse = config.Bind("Zoom", "Response", 10f, "How fast the smooth zoom follows; higher is faster.");
        CollisionAutoZoomEnabled = config.Bind("Zoom", "CollisionAutoZoom", true, "Ease the camera back out after an obstacle pulled it in.");
        CollisionAutoZoomResponse = config.Bind("Zoom", "CollisionResponse", 10f, "How fast the camera eases back out; higher is faster.");
        DofEnabled = config.Bind("DepthOfField", "Enabled", true, "Smooth the depth-of-field focus.");
        DofBlurInTime = config.Bind("DepthOfField", "BlurInTime", 0.5f, "Seconds to focus on a nearer target.");
        DofClearTime = config.Bind("DepthOfField", "ClearTime", 1f, "Seconds to focus on a farther target.");
        DofQuality = config.Bind("DepthOfField", "Quality", DofMode.LensBlur, "LensBlur renders the shader lens blur; Game keeps the game's depth of field.");
        DofNearBlur = config.Bind("DepthOfField", "NearBlur", true, "Blur what stands nearer than the focus too.");
        DofAperture = config.Bind("DepthOfField", "Aperture", 50f, "Lens blur strength.");
        // The wide lens starts off, unlike the other on/off settings here, which all default to
        // true.
        WideLensEnabled = config.Bind("WideLens", "Enabled", false, "Render the wide-lens barrel pass.");
        WideLensBarrel = config.Bind("WideLens", "Barrel", 0.1f, "Barrel distortion strength of the wide lens.");
    }
}
