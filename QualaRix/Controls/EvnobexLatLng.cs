namespace Evnobex.Components.Controls;

/// <summary>
/// A point on the map in degrees; a record, so two points with the same coordinates are equal.
/// </summary>
public record EvnobexLatLng(double Lat, double Lng);
