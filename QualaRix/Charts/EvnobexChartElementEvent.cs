namespace Evnobex.Components.Charts;

/// <summary>
/// Single-element chart interaction event arguments.
/// </summary>
public record EvnobexChartElementEvent(int ElementId, string SeriesName, string Label, double Value, object? DataItem = null);
