namespace Evnobex.Components.Tools;

/// <summary>
/// The formats the canvas can be exported as.
/// </summary>
public enum ExportFormat
{
    Png,
    Jpeg,
    WebP,
    Svg
}
