namespace Evnobex.Components.Charts;

/// <summary>One slice of a <see cref="EvnobexChartPie"/>: a label and its (non-negative) value.</summary>
public record EvnobexChartPiePoint(string Label, double Value, object? DataItem = null);
