namespace Evnobex.Components.Controls;

/// <summary>The cultures that the components offer, one per flag in <see cref="SvgFlags"/>.</summary>
public static class EvnobexCulture
{
    public static readonly string[] Supported = ["en-US", "en-GB", "nb-NO", "sv-SE", "de-DE", "fr-FR", "es-ES", "zh-CN"];

    public static bool IsSupported(string cultureCode) =>
        Supported.Contains(cultureCode, StringComparer.OrdinalIgnoreCase);
}
