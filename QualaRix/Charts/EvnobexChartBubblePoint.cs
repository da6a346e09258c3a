using System;

namespace Evnobex.Components.Charts;

/// <summary>
/// Immutable container for one scatter + size data point in the bubble chart, specified in data
/// units.
/// </summary>
/// <param name="X">X offset of the bubble (data units).</param>
/// <param name="Y">Y offset of the bubble (data units).</param>
/// <param name="Size">Size-encoding numeric value (data units, non-negative).</param>
/// <param name="Label">Optional caption shown by tooltips and the screen-reader table.</param>
/// <param name="Timestamp">Optional timestamp of the point.</param>
/// <param name="DataItem">Optional source object surfaced to click handlers.</param>
public record EvnobexChartBubblePoint(
    double X,
    double Y,
    double Size,
    string? Label = null,
    DateTime? Timestamp = null,
    object? DataItem = null);
