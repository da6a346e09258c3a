namespace Evnobex.Components.Theming;

/// <summary>
/// The serialisation format for a theme export or import.
/// </summary>
public enum EvnobexThemeFormat
{
    Css,
    Json,
    ScssZip
}

/// <summary>
/// The result of exporting a theme.
/// </summary>
/// <param name="Format">The serialisation format.</param>
/// <param name="Filename">A suggested file name.</param>
/// <param name="Text">The serialised file content.</param>
/// <param name="Bytes">The serialised file content as bytes.</param>
/// <param name="Config">The theme configuration that was exported.</param>
public sealed record EvnobexThemeExport(EvnobexThemeFormat Format, string Filename, string Text, byte[] Bytes, EvnobexThemeConfig Config);
