namespace Evnobex.Components.Controls;

/// <summary>
/// How a GeoJSON layer is drawn; LayerId names the layer for RemoveGeoJson and in feature clicks.
/// </summary>
public class EvnobexGeoJsonOptions
{
    public string LayerId { get; set; } = Guid.NewGuid().ToString("N");
    public string FillColor { get; set; } = "#3388ff";
    public double FillOpacity { get; set; } = 0.2;
    public string StrokeColor { get; set; } = "#3388ff";
    public double StrokeWeight { get; set; } = 2;
    public double StrokeOpacity { get; set; } = 1.0;
    public double Opacity { get; set; } = 1.0;
    public bool ShowBorder { get; set; } = true;
    /// <summary>Name of the feature property whose value labels each feature.</summary>
    public string? LabelProperty { get; set; }
    public EvnobexMapLabelShowMode LabelShowMode { get; set; }
    /// <summary>Zoom the map to the layer once it is loaded.</summary>
    public bool FitBounds { get; set; }
}
