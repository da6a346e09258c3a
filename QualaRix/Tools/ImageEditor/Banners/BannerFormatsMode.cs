namespace Evnobex.Components.Tools;

/// <summary>
/// Whether the host's banner formats come after the built-in presets or replace them.
/// </summary>
public enum BannerFormatsMode
{
    Append,
    ReplaceDefaults
}
