/*
 * Describes a click on a GeoJSON feature, giving its layer and feature ids, the click position and
 * any feature properties. The ids default to empty strings and Properties stays null unless set.
 */
namespace  Evnobex.Components.Controls;


public class EvnobexGeoJsonFeatureClickEventArgs
{
    public string LayerId { get; set; } = "";
    public string FeatureId { get; set; } = "";
    public EvnobexLatLng LatLng { get; set; } = new(0, 0);
    public Dictionary<string, object>? Properties { get; set; }
}
