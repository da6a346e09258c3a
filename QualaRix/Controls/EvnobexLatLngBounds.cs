namespace Evnobex.Components.Controls;

/// <summary>
/// A map rectangle given by its south-west and north-east corners.
/// </summary>
public record EvnobexLatLngBounds(EvnobexLatLng SouthWest, EvnobexLatLng NorthEast)
{
    public double South => SouthWest.Lat;
    public double West => SouthWest.Lng;
    public double North => NorthEast.Lat;
    public double East => NorthEast.Lng;
}
