namespace Evnobex.Components.Controls;

/// <summary>
/// A closed, filled shape through the given points; without a FillColor it is filled in the stroke colour.
/// </summary>
public class EvnobexMapPolygon : EvnobexMapShape
{
    public List<EvnobexLatLng> Points { get; set; } = new();
    public string? FillColor { get; set; }
    public double FillOpacity { get; set; } = 0.2;
    public override string ShapeType => "polygon";
}
