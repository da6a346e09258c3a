namespace Evnobex.Components.Charts;

/// <summary>A single point on a scatter chart.</summary>
public record EvnobexChartScatterPoint(
    double X,
    double Y,
    string? Label = null,
    DateTime? Timestamp = null,
    object? DataItem = null);
