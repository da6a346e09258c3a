namespace Evnobex.Components.Charts;

using System;

/// <summary>
/// A data point for a <see cref="EvnobexBarChart"/>.
/// Bar height = <paramref name="Value"/>.
/// Optional Low/High draw an error whisker. Set both to 0 to omit.
/// </summary>
public record EvnobexChartBarPoint(
    string    Label,
    double    Value,
    double    Low       = 0,
    double    High      = 0,
    DateTime? Timestamp = null,
    object?   DataItem  = null);
