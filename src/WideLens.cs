namespace DalsaLia;

/// <summary>
/// The wide-lens barrel pass, run by LensEffect while the setting is on.
/// </summary>
internal static class WideLens
{
    internal static bool On => ModConfig.WideLensEnabled.Value;
}
