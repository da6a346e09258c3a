/*
 * Base class for map shapes that holds their shared stroke, opacity, border, dash and label
 * settings. Each subclass names its own kind through ShapeType.
 */
namespace  Evnobex.Components.Controls;


public abstract class EvnobexMapShape
{
    /// <summary>
    /// Each instance gets a new GUID written as 32 hex digits without hyphens, so ids differ unless
    /// one is overwritten.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string StrokeColor { get; set; } = "#3388ff";
    public double StrokeWeight { get; set; } = 3;
    public double StrokeOpacity { get; set; } = 1.0;
    public double Opacity { get; set; } = 1.0;
    public bool ShowBorder { get; set; } = true;
    public abstract string ShapeType { get; }
    public string? DashArray { get; set; }
    public string? Label { get; set; }
    public string? LabelHtml { get; set; }
    public EvnobexMapLabelShowMode LabelShowMode { get; set; }
}
