namespace Evnobex.Components.Controls;

/// <summary>
/// A filled circle of a radius in metres around a centre; without a FillColor it is filled in the stroke colour.
/// </summary>
public class EvnobexMapCircle : EvnobexMapShape
{
    public EvnobexLatLng Center { get; set; } = new(0, 0);
    public double RadiusMeters { get; set; }
    public string? FillColor { get; set; }
    public double FillOpacity { get; set; } = 0.2;
    public override string ShapeType => "circle";
}
