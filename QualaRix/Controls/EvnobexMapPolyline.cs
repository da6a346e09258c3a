/*
 * A map shape drawn through an ordered list of points that reports its kind as "polyline".
 */
namespace  Evnobex.Components.Controls;


public class EvnobexMapPolyline : EvnobexMapShape
{
    public List<EvnobexLatLng> Points { get; set; } = new();
    public override string ShapeType => "polyline";
}
