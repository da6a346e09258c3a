namespace Evnobex.Components.Charts;

#pragma warning disable 1591

/// <summary>
/// One sample for <see cref="EvnobexChartPolarArea"/>: a category label and its value.
/// <see cref="DataItem"/> is an optional reference back to the domain object the
/// sample was drawn from.
/// </summary>
public record EvnobexChartPolarPoint(string Label, double Value, object? DataItem = null);
