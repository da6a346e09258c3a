namespace Evnobex.Components.Charts;

/// <summary>
/// One stage of a funnel / conversion chart.
/// When <see cref="Series"/> is supplied, the stage is rendered as stacked sub-segments
/// (one per series).
/// </summary>
public record EvnobexChartFunnelStage(string Label, double Value, IReadOnlyList<double>? Series = null, object? DataItem = null);
