/*
 * Pairs a marker id with its position, which default to an empty string and (0, 0).
 */
namespace  Evnobex.Components.Controls;


public class EvnobexMapMarkerEventArgs
{
    public string MarkerId { get; set; } = "";
    public EvnobexLatLng LatLng { get; set; } = new(0, 0);
}
